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

        Both,

        // The names the hosts and previews use for the same directions. Unset (nothing requested
        // yet) is None.
        Unset = None,
        DoNotZoomToFitWindow = None,
        Horizontal = Width,
        FitAcross = Width,
        Vertical = Height,
        FitDown = Height,
        BothVertAndHoriz = Both
    }
}
