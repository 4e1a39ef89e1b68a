namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Layout used to arrange label surfaces in the editor view.
    /// </summary>
    public enum EditorSurfaceViewType
    {
        Single,
        Multiple,
        SingleRow
    }
}
