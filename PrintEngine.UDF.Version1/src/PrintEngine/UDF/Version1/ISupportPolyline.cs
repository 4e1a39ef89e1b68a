/*
 * Exposes fill, rounded-line, closed-path and line-thickness settings for polyline-like elements.
 */
namespace PrintEngine.UDF.Version1
{
    public interface ISupportPolyline
    {
        bool IsFilled { get; set; }
        bool IsLineRounded { get; set; }
        bool IsClosed { get; set; }
        double LineThickness { get; set; }
    }
}
