namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   Describes the valid cut-outline types used for generating Freeform labels.
    /// </summary>
    public enum CutOutlineType
    {
        /// <summary>
        /// Cut out label as a circle.
        /// </summary>
        CutOutlineCircle = 0,

        /// <summary>
        /// Cut out label as a rounded rectangle.
        /// </summary>
        CutOutlineRectangle = 1,

        /// <summary>
        /// Cut out the label as a rounded tri-angle.
        /// </summary>
        CutOutlineRoundedTriangle = 2,

        /// <summary>
        /// Cut out the Label as the outline of the text glyphs.
        /// </summary>
        CutOutline = 3
    }
}
