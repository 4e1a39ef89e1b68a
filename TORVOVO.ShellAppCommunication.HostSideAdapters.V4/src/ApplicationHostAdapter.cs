using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Windows;
using TORVOVO.ShellAppCommunication.Contracts;
using TORVOVO.ShellAppCommunication.HostView;

namespace TORVOVO.ShellAppCommunication.HostSideAdapters
{
    /// <summary>Turns an activated application's contract into the shell's IApplication.</summary>
    [HostAdapter]
    public class ApplicationContractToViewHostAdapter : IApplication
    {
        private readonly IApplicationContract _contract;
        private readonly ContractHandle _handle;

        public ApplicationContractToViewHostAdapter(IApplicationContract contract)
        {
            _contract = contract;
            // The handle keeps the application's contract alive while the shell holds this view.
            _handle = new ContractHandle(contract);
        }

        public void Initialize(IHost host)
        {
            // A null host stays null; otherwise the application gets the shell's IHost as a
            // contract.
            _contract.Initialize(host == null ? null : new HostViewToContractHostAdapter(host));
        }

        public void Activate()
        {
            _contract.Activate();
        }

        public FrameworkElement GetApplicationUI()
        {
            var ui = _contract.GetApplicationUI();
            // The native handle from the application is hosted as a FrameworkElement in the
            // shell's visual tree.
            return ui == null ? null : FrameworkElementAdapters.ContractToViewAdapter(ui);
        }

        public object GetService(string serviceName)
        {
            // Unlike the add-in side, nothing is unwrapped here; every service contract is wrapped
            // anew.
            return ApplicationServiceContractToViewHostAdapter.FromContract(_contract.GetService(serviceName));
        }

        public bool CanClose()
        {
            return _contract.CanClose();
        }

        public bool Close()
        {
            return _contract.Close();
        }
    }

    /// <summary>
    /// A service an application offers, as the shell calls it (file service and custom extension
    /// service; the application's object answers the one it was asked for by name).
    /// </summary>
    public class ApplicationServiceContractToViewHostAdapter : IApplicationFileService, IApplicationCustomExtensionService
    {
        private readonly ContractHandle _handle;

        private ApplicationServiceContractToViewHostAdapter(IContract contract)
        {
            Contract = contract;
            _handle = new ContractHandle(contract);
        }

        /// <summary>
        /// Public so HostViewToContractHostAdapter.GetApplicationService can pass this same
        /// contract on to another application.
        /// </summary>
        public IContract Contract { get; }

        public static object FromContract(IContract contract)
        {
            // Only contracts implementing at least one service contract are wrapped; any other,
            // null included, gives null. A call to the interface the contract lacks throws
            // InvalidCastException.
            if (contract is IApplicationFileServiceContract || contract is IApplicationCustomExtensionServiceContract)
            {
                return new ApplicationServiceContractToViewHostAdapter(contract);
            }

            return null;
        }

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

        public bool InitializeWithEditingContext(System.Collections.Generic.Dictionary<string, object> sourceEditingContext)
        {
            return ((IApplicationCustomExtensionServiceContract)Contract).InitializeWithEditingContext(sourceEditingContext);
        }
    }
}
