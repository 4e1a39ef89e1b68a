// SvgRuntime (missing product assembly), written from its callers: how SVG text is converted.
namespace SvgRuntime
{
    public enum TextRenderSetting
    {
        /// <summary>Text is converted to its glyph outlines (bezier paths), then flattened.</summary>
        Bezier
    }
}
