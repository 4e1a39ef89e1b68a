namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Describes the valid Frame types used on the Border.
    /// </summary>
    public enum FrameTypes
    {
        /// <summary>
        /// Plain rectangular border.
        /// </summary>
        RectangleFrame,

        /// <summary>
        /// Rectangular border with rounded corners.
        /// </summary>
        RoundedRectangleFrame
    }
}
