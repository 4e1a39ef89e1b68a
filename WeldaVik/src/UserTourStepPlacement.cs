namespace TORVOVO.Shell
{
    /// <summary>
    /// Positions that can be used for the display the tooltip help text.
    /// </summary>
    public enum UserTourStepPlacement
    {
        Top,
        Bottom,
        Left,
        Right,
        Center
    }
}
