namespace PrintEngine.LabelEditor
{
    /// <summary>
    ///   Describes the position of the move handle of a line shape.
    /// </summary>
    public enum MoveHandlePosition
    {
        /// <summary>
        ///   Position the move handle at the start of the line.
        /// </summary>
        StartPosition,

        /// <summary>
        ///   Position the move handle at the end of the line.
        /// </summary>
        EndPosition
    }
}
