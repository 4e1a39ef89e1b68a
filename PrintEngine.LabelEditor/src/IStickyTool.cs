namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   Defined for tools that want to have different modes of operation.   This is used
    ///   for example to draw multiple rectangles in the same mode, or for drawing multiple lines
    ///   in the same mode.
    /// </summary>
    public interface IStickyTool
    {
        /// <summary>
        /// A sticky tool stays active after finishing a shape, so several can be drawn in turn.
        /// </summary>
        bool IsSticky { get; set; }
    }
}
