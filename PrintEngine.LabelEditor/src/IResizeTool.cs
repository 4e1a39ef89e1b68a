namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Defines all the resizeable tools.
    /// </summary>
    public interface IResizeTool : ITool
    {
        /// <summary>
        /// Handle that drives the resize, whose type sets the axes that change.
        /// </summary>
        HandleBase Handle { get; set; }
    }
}
