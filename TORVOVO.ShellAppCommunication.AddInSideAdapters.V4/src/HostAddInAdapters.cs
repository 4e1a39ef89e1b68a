using System;
using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using System.Linq;
using TORVOVO.ShellAppCommunication.AddInView;
using TORVOVO.ShellAppCommunication.Contracts;

namespace TORVOVO.ShellAppCommunication.AddInSideAdapters
{
    /// <summary>The shell's contract as the application's IHost.</summary>
    public class HostContractToViewAddInAdapter : IHost
    {
        private readonly IHostContract _contract;
        /// <summary>
        /// The handle holds the contract's lifetime for as long as this adapter lives. It is never
        /// read, only kept referenced.
        /// </summary>
        private readonly ContractHandle _handle;

        public HostContractToViewAddInAdapter(IHostContract contract)
        {
            _contract = contract;
            _handle = new ContractHandle(contract);
        }

        /// <summary>
        /// This is read through the contract on every access; nothing is cached.
        /// </summary>
        public IntPtr MainWindowHandle => _contract.GetMainWindowHandle();

        public IUser UserProfile
        {
            get
            {
                var user = _contract.GetUserProfile();
                // Each read builds a new adapter. A null profile stays null.
                return user == null ? null : new UserContractToViewAddInAdapter(user);
            }
        }

        public IProductEnvironmentService GetProductEnvironmentService()
        {
            var service = _contract.GetProductEnvironmentService();
            return service == null ? null : new ProductEnvironmentServiceContractToViewAddInAdapter(service);
        }

        public IHostFileService GetHostFileService()
        {
            var service = _contract.GetHostFileService();
            return service == null ? null : new HostFileServiceContractToViewAddInAdapter(service);
        }

        public IApplicationManagementService GetIApplicationManagementService()
        {
            var service = _contract.GetApplicationManagementService();
            return service == null ? null : new ApplicationManagementServiceContractToViewAddInAdapter(service);
        }

        public object GetApplicationService(string applicationName, string serviceName)
        {
            var contract = _contract.GetApplicationService(applicationName, serviceName);
            // The adapter keeps the contract, so
            // ApplicationServiceViewToContractAddInAdapter.FromView can unwrap it if this
            // application hands the service on.
            return contract == null ? null : new ApplicationServiceContractToViewAddInAdapter(contract);
        }
    }

    /// <summary>Another application's service, as this application calls it.</summary>
    public class ApplicationServiceContractToViewAddInAdapter : IApplicationFileService, IApplicationCustomExtensionService
    {
        /// <summary>
        /// Held only to keep the other application's contract alive while this view exists.
        /// </summary>
        private readonly ContractHandle _handle;

        public ApplicationServiceContractToViewAddInAdapter(IContract contract)
        {
            Contract = contract;
            _handle = new ContractHandle(contract);
        }

        public IContract Contract { get; }

        /// <summary>
        /// Each call casts the contract to the interface it needs. A contract that lacks that
        /// interface throws InvalidCastException, not NotSupportedException.
        /// </summary>
        public int OpenedFilesCount => ((IApplicationFileServiceContract)Contract).GetOpenedFilesCount();

        public bool IsFileOpened(string filePath)
        {
            return ((IApplicationFileServiceContract)Contract).IsFileOpened(filePath);
        }

        public bool OpenFile(string filePath)
        {
            return ((IApplicationFileServiceContract)Contract).OpenFile(filePath);
        }

        public bool OpenFile(System.IO.Stream fileStream)
        {
            return ((IApplicationFileServiceContract)Contract).OpenFile(fileStream);
        }

        public bool InitializeWithEditingContext(Dictionary<string, object> sourceEditingContext)
        {
            return ((IApplicationCustomExtensionServiceContract)Contract).InitializeWithEditingContext(sourceEditingContext);
        }
    }

    /// <summary>
    /// The shell's environment: its string properties, and the common ones typed from them.
    /// </summary>
    public class ProductEnvironmentServiceContractToViewAddInAdapter : IProductEnvironmentService
    {
        private readonly IProductEnvironmentServiceContract _contract;
        private readonly ContractHandle _handle;

        public ProductEnvironmentServiceContractToViewAddInAdapter(IProductEnvironmentServiceContract contract)
        {
            _contract = contract;
            _handle = new ContractHandle(contract);
        }

        public Dictionary<string, string> GetProductEnvironmentProperies()
        {
            return _contract.GetProductEnvironmentProperies();
        }

        /// <summary>
        /// The property name is the dictionary key; for example, AddinsDataPath reads the entry
        /// "AddinsDataPath".
        /// </summary>
        public string AddinsDataPath => Property(nameof(AddinsDataPath));

        public string DocumentsPath => Property(nameof(DocumentsPath));

        public string LogsPath => Property(nameof(LogsPath));

        public string SharedComponentsPath => Property(nameof(SharedComponentsPath));

        public string AddinsCommonDataPath => Property(nameof(AddinsCommonDataPath));

        public string UnitOfMeasure => Property(nameof(UnitOfMeasure));

        /// <summary>
        /// A missing value, or one that does not parse, gives false. "True" and "true" both give
        /// true.
        /// </summary>
        public bool ShowAllPrinters => bool.TryParse(Property(nameof(ShowAllPrinters)), out var value) && value;

        /// <summary>
        /// The whole dictionary is fetched on every property read. A null dictionary or a missing
        /// key gives null.
        /// </summary>
        private string Property(string name)
        {
            string value;
            var properties = _contract.GetProductEnvironmentProperies();
            return properties != null && properties.TryGetValue(name, out value) ? value : null;
        }
    }

    public class HostFileServiceContractToViewAddInAdapter : IHostFileService
    {
        private readonly IHostFileServiceContract _contract;
        private readonly ContractHandle _handle;

        public HostFileServiceContractToViewAddInAdapter(IHostFileServiceContract contract)
        {
            _contract = contract;
            _handle = new ContractHandle(contract);
        }

        public void AddRecentFile(string applicationName, string filePath, string fileName)
        {
            _contract.AddRecentFile(applicationName, filePath, fileName);
        }

        public void RemoveRecentFile(string applicationName, string filePath)
        {
            _contract.RemoveRecentFile(applicationName, filePath);
        }

        public void UpdateRecentFile(string applicationName, string filePath, string fileName)
        {
            _contract.UpdateRecentFile(applicationName, filePath, fileName);
        }
    }

    public class ApplicationManagementServiceContractToViewAddInAdapter : IApplicationManagementService
    {
        private readonly IApplicationManagementServiceContract _contract;
        private readonly ContractHandle _handle;

        public ApplicationManagementServiceContractToViewAddInAdapter(IApplicationManagementServiceContract contract)
        {
            _contract = contract;
            _handle = new ContractHandle(contract);
        }

        public Dictionary<string, Dictionary<string, object>> GetApplicationsProperties()
        {
            return _contract.GetApplicationsProperties();
        }

        /// <summary>The "Icon" property of every application that has one.</summary>
        public Dictionary<string, byte[]> GetApplicationsIcons()
        {
            // GetApplicationsProperties must not return null. An application whose entry is null,
            // has no "Icon", or holds a non-byte[] there is left out. Keys stay unique because
            // they come from a dictionary.
            return GetApplicationsProperties()
                .Where(application => application.Value != null && application.Value.TryGetValue("Icon", out var icon) && icon is byte[])
                .ToDictionary(application => application.Key, application => (byte[])application.Value["Icon"]);
        }

        public void NavigateToApplication(string applicationName)
        {
            _contract.NavigateToApplication(applicationName);
        }

        public void NavigateHome()
        {
            _contract.NavigateHome();
        }
    }

    public class UserContractToViewAddInAdapter : IUser, ICompanyPermission
    {
        private readonly IUserContract _contract;
        private readonly ContractHandle _handle;

        public UserContractToViewAddInAdapter(IUserContract contract)
        {
            _contract = contract;
            _handle = new ContractHandle(contract);
        }

        public string Email => _contract.GetEmail();

        public string FirstName => _contract.GetFirstName();

        public string LastName => _contract.GetLastName();

        public string AccessToken => _contract.GetAccessToken();

        /// <summary>
        /// A company permission is offered only when there is a company id. This same object serves
        /// as it, through the explicit members below.
        /// </summary>
        public ICompanyPermission CompanyPermission => _contract.GetCompanyId() == null ? null : this;

        public bool IsValidToken()
        {
            return _contract.IsValidToken();
        }

        /// <summary>
        /// These are reachable only through ICompanyPermission, not on the IUser view.
        /// </summary>
        string ICompanyPermission.CompanyId => _contract.GetCompanyId();

        string ICompanyPermission.CompanyName => _contract.GetCompanyName();

        string[] ICompanyPermission.Roles => _contract.GetCompanyRoles();
    }
}
