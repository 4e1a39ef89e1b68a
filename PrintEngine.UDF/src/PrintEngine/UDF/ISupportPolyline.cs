/*
 * The fill, closing and line settings shared by polyline-like entities.
 */
namespace PrintEngine.UDF
{
    public interface ISupportPolyline
    {
        bool IsFilled { get; set; }
        bool IsLineRounded { get; set; }
        bool IsClosed { get; set; }
        double LineThickness { get; set; }
    }
}
