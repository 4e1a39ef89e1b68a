using System.Windows;

namespace PrintEngine.UDF
{
    /// <summary>
    /// The vertical alignments of text lines and zones, under the name the editor uses; the
    /// values are the System.Windows.VerticalAlignment that the entities hold.
    /// </summary>
    public static class VerticalTextAlignmentType
    {
        /// <summary>Lines start at the top of the zone (the default).</summary>
        public const VerticalAlignment Top = VerticalAlignment.Top;
    }
}
