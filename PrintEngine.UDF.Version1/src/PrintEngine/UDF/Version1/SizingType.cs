namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// Aspect ratio control
    /// </summary>
    public enum SizingType
    {
        /// <summary>
        /// Image will not be stretched
        /// </summary>
        KeepOriginalSize,

        /// <summary>
        /// Aspect ratio is kept in the resize operation
        /// </summary>
        AllowSizing,

        /// <summary>
        /// Aspect ratio does not have to remain during the resize operation
        /// </summary>
        AllowStretching
    }
}
