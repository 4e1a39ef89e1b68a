using System.ServiceModel;

namespace TORVOVO.Shell.Instances
{
    /// <summary>
    /// Defines the open windows service contract which can be used to open a file.
    /// </summary>
    [ServiceContract]
    public interface IShellAutomation
    {
        /// <summary>
        /// Activates the shell.
        /// </summary>
        [OperationContract]
        void Activate();

        /// <summary>
        /// Gets a value indicating whether [file is open] for the specified file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        [OperationContract]
        bool IsFileOpen(string filePath);

        /// <summary>
        /// Opens the provided file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        [OperationContract]
        bool OpenFile(string filePath);

        /// <summary>
        /// Installs application package from the specified file system path.
        /// </summary>
        /// <param name="applicationPackagePath">The application package path.</param>
        [OperationContract]
        void InstallPackageFromFileSystem(string applicationPackagePath);
    }

}
