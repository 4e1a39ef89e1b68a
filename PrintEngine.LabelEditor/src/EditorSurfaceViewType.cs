namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Layout used to arrange label surfaces in the editor view.
    /// </summary>
    public enum EditorSurfaceViewType
    {
        Single,
        Multiple,
        SingleRow,

        /// <summary>Other names TORVOVO.Common.Components' editors use: the usual view of all labels, one label, the
        /// row of the selected label (die-cut parts) and one continuous strip label with its ruler.</summary>
        Normal = Multiple,
        LabelView = Single,
        Row = SingleRow,
        Strip = Single
    }
}
