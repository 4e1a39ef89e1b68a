namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Resize handle types
    /// </summary>
    public enum ResizeHandleType
    {
        /// <summary>
        /// Horizontal and vertical adjustment handles
        /// </summary>
        Both,

        /// <summary>
        /// Horizontal adjustment handles only
        /// </summary>
        HorizontalOnly,

        /// <summary>
        /// Vertical adjustment handles only
        /// </summary>
        VerticalOnly,

        /// <summary>
        /// None
        /// </summary>
        None
    }
}
