namespace PrintEngine.UDF.Version1
{
    /// <summary>
    /// This enum describes positions on the render surface.
    /// </summary>
    public enum PositionPoint
    {
        /// <summary>
        /// The none
        /// </summary>
        None = 0,

        /// <summary>
        /// Specified point
        /// </summary>
        TopLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        TopLeftInner,

        /// <summary>
        /// Specified point
        /// </summary>
        TopMiddle,

        /// <summary>
        /// Specified point
        /// </summary>
        TopRight,

        /// <summary>
        /// Specified point
        /// </summary>
        TopRightInner,

        /// <summary>
        /// Specified point
        /// </summary>
        MiddleLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        MiddleRight,

        /// <summary>
        /// Specified point
        /// </summary>
        BottomLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        BottomLeftInner,

        /// <summary>
        /// Specified point
        /// </summary>
        BottomMiddle,

        /// <summary>
        /// Specified point
        /// </summary>
        BottomRight,

        /// <summary>
        /// Specified point
        /// </summary>
        BottomRightInner,

        /// <summary>
        /// Specified point
        /// </summary>
        BaseLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        BaseLeftInner,

        /// <summary>
        /// Specified point
        /// </summary>
        BaseMiddle,

        /// <summary>
        /// Specified point
        /// </summary>
        BaseRight,

        /// <summary>
        /// Specified point
        /// </summary>
        BaseRightInner,

        /// <summary>
        /// Specified point
        /// </summary>
        TopOfCharLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        TopOfCharLeftInner,

        /// <summary>
        /// Specified point
        /// </summary>
        TopOfCharRight,

        /// <summary>
        /// Specified point
        /// </summary>
        TopOfCharRightInner,

        /// <summary>
        /// Specified point
        /// </summary>
        BottomOfDescenderLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        BottomOfDescenderLeftInner,

        /// <summary>
        /// Specified point
        /// </summary>
        BottomOfDescenderRight,

        /// <summary>
        /// Specified point
        /// </summary>
        BottomOfDescenderRightInner,

        /// <summary>
        /// Specified point
        /// </summary>
        TopOfNotchLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        TopOfNotchRight,

        /// <summary>
        /// Specified point
        /// </summary>
        HRTopLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        HRTopLeftInner,

        /// <summary>
        /// Specified point
        /// </summary>
        HRTopMiddle,

        /// <summary>
        /// Specified point
        /// </summary>
        HRTopRight,

        /// <summary>
        /// Specified point
        /// </summary>
        HRTopRightInner,

        /// <summary>
        /// Specified point
        /// </summary>
        HRMiddleLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        HRMiddleRight,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBottomLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBottomLeftInner,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBottomMiddle,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBottomRight,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBottomRightInner,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBaseLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBaseLeftInner,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBaseMiddle,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBaseRight,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBaseRightInner,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBottomOfDescenderLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBottomOfDescenderLeftInner,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBottomOfDescenderRight,

        /// <summary>
        /// Specified point
        /// </summary>
        HRBottomOfDescenderRightInner,

        /// <summary>
        /// Specified point
        /// </summary>
        HRTopOfNotchLeft,

        /// <summary>
        /// Specified point
        /// </summary>
        HRTopOfNotchRight,

        /// <summary>
        /// The center
        /// </summary>
        Center,

        /// <summary>
        /// Left for horizontal, top for vertical
        /// </summary>
        LAST,

        /// <summary>
        /// Column's middle
        /// </summary>
        BeginMiddle,

        /// <summary>
        /// Column's middle
        /// </summary>
        EndMiddle,

        /// <summary>
        /// For start/end chars
        /// </summary>
        BeginInnerMiddle,

        /// <summary>
        /// For start/end chars
        /// </summary>
        EndInnerMiddle,

        /// <summary>
        /// Descriptor for text's position inside a column
        /// </summary>
        BeginLeft,

        /// <summary>
        /// Descriptor for text's position inside a column
        /// </summary>
        BeginRight,

        /// <summary>
        /// Descriptor for text's position inside a column
        /// </summary>
        EndLeft,

        /// <summary>
        /// Descriptor for text's position inside a column
        /// </summary>
        EndRight
    }
}
