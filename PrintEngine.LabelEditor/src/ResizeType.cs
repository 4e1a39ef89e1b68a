namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Type of resizing being used on the resizing process.
    /// </summary>
    public enum ResizeType
    {
        /// <summary>
        /// This always resizes with respect to the horizontal factor. Vertical resizing being auto adjusted by the horizontal resize.
        /// </summary>
        UseHorizontal = 0,

        /// <summary>
        /// This always resizes with respect to the vertical factor. Horizontal resizing being auto adjusted by the vertical resize.
        /// </summary>
        UseVertical = 1
    }
}
