using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using TORVOVO.ShellAppCommunication.Contracts;
using TORVOVO.ShellAppCommunication.HostView;

namespace TORVOVO.ShellAppCommunication.HostSideAdapters
{
    /// <summary>The shell's IHost, handed to an application as its contract.</summary>
    public class HostViewToContractHostAdapter : ContractBase, IHostContract
    {
        /// <summary>
        /// Unlike the contract-to-view adapters, this side holds no ContractHandle; it is itself
        /// the ContractBase whose lifetime the application manages.
        /// </summary>
        private readonly IHost _view;

        public HostViewToContractHostAdapter(IHost view)
        {
            _view = view;
        }

        public IntPtr GetMainWindowHandle()
        {
            return _view.MainWindowHandle;
        }

        public IProductEnvironmentServiceContract GetProductEnvironmentService()
        {
            var service = _view.GetProductEnvironmentService();
            // Each call builds a new adapter. A null service stays null.
            return service == null ? null : new ProductEnvironmentServiceViewToContractHostAdapter(service);
        }

        public IHostFileServiceContract GetHostFileService()
        {
            var service = _view.GetHostFileService();
            return service == null ? null : new HostFileServiceViewToContractHostAdapter(service);
        }

        public IApplicationManagementServiceContract GetApplicationManagementService()
        {
            var service = _view.GetIApplicationManagementService();
            return service == null ? null : new ApplicationManagementServiceViewToContractHostAdapter(service);
        }

        public IUserContract GetUserProfile()
        {
            var user = _view.UserProfile;
            return user == null ? null : new UserViewToContractHostAdapter(user);
        }

        /// <summary>
        /// Another application's service reaches the shell as an adapter over that application's
        /// contract; the same contract is handed on.
        /// </summary>
        public IContract GetApplicationService(string applicationName, string serviceName)
        {
            // Only a service that came from an application, as this adapter, is handed on, as its
            // original contract. Any other object, null included, gives null.
            return (_view.GetApplicationService(applicationName, serviceName) as ApplicationServiceContractToViewHostAdapter)?.Contract;
        }
    }

    public class ProductEnvironmentServiceViewToContractHostAdapter : ContractBase, IProductEnvironmentServiceContract
    {
        private readonly IProductEnvironmentService _view;

        public ProductEnvironmentServiceViewToContractHostAdapter(IProductEnvironmentService view)
        {
            _view = view;
        }

        public Dictionary<string, string> GetProductEnvironmentProperies()
        {
            return _view.GetProductEnvironmentProperies();
        }
    }

    public class HostFileServiceViewToContractHostAdapter : ContractBase, IHostFileServiceContract
    {
        private readonly IHostFileService _view;

        public HostFileServiceViewToContractHostAdapter(IHostFileService view)
        {
            _view = view;
        }

        public void AddRecentFile(string applicationName, string filePath, string fileName)
        {
            _view.AddRecentFile(applicationName, filePath, fileName);
        }

        public void RemoveRecentFile(string applicationName, string filePath)
        {
            _view.RemoveRecentFile(applicationName, filePath);
        }

        public void UpdateRecentFile(string applicationName, string filePath, string fileName)
        {
            _view.UpdateRecentFile(applicationName, filePath, fileName);
        }
    }

    public class ApplicationManagementServiceViewToContractHostAdapter : ContractBase, IApplicationManagementServiceContract
    {
        private readonly IApplicationManagementService _view;

        public ApplicationManagementServiceViewToContractHostAdapter(IApplicationManagementService view)
        {
            _view = view;
        }

        public Dictionary<string, Dictionary<string, object>> GetApplicationsProperties()
        {
            return _view.GetApplicationsProperties();
        }

        public void NavigateToApplication(string applicationName)
        {
            _view.NavigateToApplication(applicationName);
        }

        public void NavigateHome()
        {
            _view.NavigateHome();
        }
    }

    public class UserViewToContractHostAdapter : ContractBase, IUserContract
    {
        private readonly IUser _view;

        public UserViewToContractHostAdapter(IUser view)
        {
            _view = view;
        }

        public string GetEmail() => _view.Email;

        public string GetFirstName() => _view.FirstName;

        public string GetLastName() => _view.LastName;

        public string GetAccessToken() => _view.AccessToken;

        public bool IsValidToken() => _view.IsValidToken();

        /// <summary>
        /// Without a company permission, id, name and roles are all null. The add-in side treats a
        /// null id as no permission.
        /// </summary>
        public string GetCompanyId() => _view.CompanyPermission?.CompanyId;

        public string GetCompanyName() => _view.CompanyPermission?.CompanyName;

        public string[] GetCompanyRoles() => _view.CompanyPermission?.Roles;
    }
}
