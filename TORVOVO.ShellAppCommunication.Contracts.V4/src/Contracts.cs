using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;

namespace TORVOVO.ShellAppCommunication.Contracts
{
    /// <summary>
    /// An application add-in as the shell drives it. Its UI crosses as a native handle contract;
    /// a service it offers crosses as the contract of that service (file or custom extension
    /// service), or null.
    /// </summary>
    [AddInContract]
    public interface IApplicationContract : IContract
    {
        void Initialize(IHostContract host);

        void Activate();

        INativeHandleContract GetApplicationUI();

        IContract GetService(string serviceName);

        bool CanClose();

        bool Close();
    }

    /// <summary>The shell as an application sees it.</summary>
    public interface IHostContract : IContract
    {
        IntPtr GetMainWindowHandle();

        IProductEnvironmentServiceContract GetProductEnvironmentService();

        IHostFileServiceContract GetHostFileService();

        IApplicationManagementServiceContract GetApplicationManagementService();

        /// <summary>Null when no user is signed in.</summary>
        IUserContract GetUserProfile();

        /// <summary>A service of another application, as that application's contract gave it.</summary>
        IContract GetApplicationService(string applicationName, string serviceName);
    }

    public interface IProductEnvironmentServiceContract : IContract
    {
        Dictionary<string, string> GetProductEnvironmentProperies();
    }

    public interface IHostFileServiceContract : IContract
    {
        void AddRecentFile(string applicationName, string filePath, string fileName);

        void RemoveRecentFile(string applicationName, string filePath);

        void UpdateRecentFile(string applicationName, string filePath, string fileName);
    }

    public interface IApplicationManagementServiceContract : IContract
    {
        /// <summary>Application id to its properties (serializable values only).</summary>
        Dictionary<string, Dictionary<string, object>> GetApplicationsProperties();

        void NavigateToApplication(string applicationName);

        void NavigateHome();
    }

    public interface IUserContract : IContract
    {
        string GetEmail();

        string GetFirstName();

        string GetLastName();

        string GetAccessToken();

        bool IsValidToken();

        /// <summary>Null when the user acts under no company.</summary>
        string GetCompanyId();

        string GetCompanyName();

        string[] GetCompanyRoles();
    }

    public interface IApplicationFileServiceContract : IContract
    {
        int GetOpenedFilesCount();

        bool IsFileOpened(string filePath);

        bool OpenFile(string filePath);

        bool OpenFile(System.IO.Stream fileStream);
    }

    public interface IApplicationCustomExtensionServiceContract : IContract
    {
        bool InitializeWithEditingContext(Dictionary<string, object> sourceEditingContext);
    }
}
