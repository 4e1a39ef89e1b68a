namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   When the user zooms to fit the label in the window, we must
    ///   know whether we are going to use the horizontal or vertical length.
    ///   defining both the height and width in an orientation (portrait or
    ///   landscape aligns horizontal wit the height and vertical wit the
    ///   width.
    /// </summary>
    public enum ZoomToFitWindowDirection
    {
        /// <summary>
        /// None means no fit; Both fits width and height together.
        /// </summary>
        None,

        Width,

        Height,

        Both
    }
}
