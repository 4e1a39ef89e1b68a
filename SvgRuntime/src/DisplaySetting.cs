// SvgRuntime (missing product assembly), written from its callers: how much of an SVG is kept.
namespace SvgRuntime
{
    public enum DisplaySetting
    {
        /// <summary>Every visual element is converted, curves flattened to short segments.</summary>
        Detailed
    }
}
