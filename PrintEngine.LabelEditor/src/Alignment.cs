namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   Defines the alignment rules for distributing or aligning selected objects.
    /// </summary>
    public enum Alignment
    {
        /// <summary>
        ///   Specifies that the object's left bounds shall be lined up with an indicated line.
        /// </summary>
        Left,

        /// <summary>
        ///   Specifies that the object's top bounds shall be lined up with an indicated line.
        /// </summary>
        Top,

        /// <summary>
        ///   Specifies that the object's right bounds shall be lined up with an indicated line.
        /// </summary>
        Right,

        /// <summary>
        ///   Specifies that the object's bottom bounds shall be lined up with an indicated line.
        /// </summary>
        Bottom,

        /// <summary>
        ///   Specifies that objects shall be distributed horizontally based on their center.
        /// </summary>
        HorizontalCenter,

        /// <summary>
        ///   Specifies that objects shall be distributed vertically based on their center.
        /// </summary>
        VerticalCenter,

        /// <summary>
        ///   Specifies that objects shall be distributed horizontally based on their middle edges.
        /// </summary>
        Center,

        /// <summary>
        ///   Specifies that objects shall be distributed vertically based on their middle edges.
        /// </summary>
        Middle
    }
}
