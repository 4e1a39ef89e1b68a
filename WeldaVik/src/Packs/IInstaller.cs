namespace TORVOVO.Shell.Packs
{
    /// <summary>
    /// One implementation handles both new installs and updates, selected by installationType.
    /// </summary>
    public interface IInstaller
    {
        /// <summary>
        /// Installs the package with the given parameters
        /// </summary>
        /// <param name="pack">The pack instance</param>
        /// <param name="name">Name of the package</param>
        /// <param name="entry">Name of the installation file / program</param>
        /// <param name="installationType">Type of installation - New or update</param>
        /// <returns>Success / Failed / Not Required etc</returns>
        InstallationResult Install(PackBase pack, string name, string entry, InstallationType installationType);
    }

    /// <summary>
    /// Callers should not assume success unless the result is Succeeded; PartiallySucceeded and
    /// NotRequired are separate outcomes.
    /// </summary>
    public enum InstallationResult
    {
        Succeeded,
        PartiallySucceeded,
        NotRequired,
        AccessDenied,
        Failed
    }

    public enum InstallationType
    {
        New,
        Update
    }

}
