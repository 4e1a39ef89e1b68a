namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   Defines the shape type of a selected item.  Each element has a specific
    ///   shape defined by the Selection element that is drawn.
    /// </summary>
    public enum SelectedShapeType
    {
        /// <summary>
        /// None means no selection outline is drawn.
        /// </summary>
        None,

        Rectangle,

        RoundedRectangle
    }
}
