namespace TORVOVO.Bootstrapper.UI
{
    /// <summary>
    /// What the wizard does, from comparing the installed workstation with the bundle.
    /// </summary>
    public enum InstallationType
    {
        Install,
        Update,
        Uninstall,
        Repair,
        /// <summary>A newer workstation is installed: nothing to do.</summary>
        NotNeeded
    }
}
