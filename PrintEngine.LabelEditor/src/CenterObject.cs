namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   Defines the centering rule for an object on a label.
    /// </summary>
    public enum CenterObject
    {
        /// <summary>
        ///   Specifies that the object shall be centered horizontally on the Label.
        /// </summary>
        Horizontally,

        /// <summary>
        ///   Specifies that the object shall be centered vertically on the Label.
        /// </summary>
        Vertically
    }
}
