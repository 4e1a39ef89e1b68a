namespace TORVOVO.Shell.Host
{
    /// <summary>
    /// Currently implemented actions
    /// </summary>
    public enum FileAction
    {
        Added,
        Deleted,
        Updated
    }

}
