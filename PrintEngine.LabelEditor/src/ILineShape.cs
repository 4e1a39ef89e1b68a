using System.Windows;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   Shapes that derive from this Interface are
    ///   line shapes.
    /// </summary>
    public interface ILineShape : IShape
    {
        /// <summary>
        /// The two endpoints of the line; MoveHandlePosition refers to them as start and end.
        /// </summary>
        Point Point1 { get; set; }

        Point Point2 { get; set; }
    }
}
