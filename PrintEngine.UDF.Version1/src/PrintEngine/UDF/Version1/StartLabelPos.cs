namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Enumerates the possible positions of a vertically reduced height label on a duplicated start label
    /// </summary>
    public enum StartLabelPos
    {
        /// <summary>
        /// Top left
        /// </summary>
        TopLeft = 0,

        /// <summary>
        /// Top right
        /// </summary>
        TopRight,

        /// <summary>
        /// Bottom left
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Bottom right
        /// </summary>
        BottomRight
    }
}
