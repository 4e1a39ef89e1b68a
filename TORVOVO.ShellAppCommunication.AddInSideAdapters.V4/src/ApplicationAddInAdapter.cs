using System.AddIn.Contract;
using System.AddIn.Pipeline;
using System.Collections.Generic;
using TORVOVO.ShellAppCommunication.AddInView;
using TORVOVO.ShellAppCommunication.Contracts;

namespace TORVOVO.ShellAppCommunication.AddInSideAdapters
{
    /// <summary>Hands an application add-in to the shell as its contract.</summary>
    [AddInAdapter]
    public class ApplicationViewToContractAddInAdapter : ContractBase, IApplicationContract
    {
        private readonly IApplication _view;

        public ApplicationViewToContractAddInAdapter(IApplication view)
        {
            _view = view;
        }

        public void Initialize(IHostContract host)
        {
            // A null host stays null; otherwise the add-in sees the shell's contract through an
            // IHost adapter.
            _view.Initialize(host == null ? null : new HostContractToViewAddInAdapter(host));
        }

        public void Activate()
        {
            _view.Activate();
        }

        public INativeHandleContract GetApplicationUI()
        {
            var ui = _view.GetApplicationUI();
            // A null UI stays null. Otherwise the element is wrapped as a native handle contract
            // so it can cross to the shell.
            return ui == null ? null : FrameworkElementAdapters.ViewToContractAdapter(ui);
        }

        public IContract GetService(string serviceName)
        {
            return ApplicationServiceViewToContractAddInAdapter.FromView(_view.GetService(serviceName));
        }

        public bool CanClose()
        {
            return _view.CanClose();
        }

        public bool Close()
        {
            return _view.Close();
        }
    }

    /// <summary>
    /// A service object of the application (file service and/or custom extension service) as a
    /// contract; a call the object does not support throws NotSupportedException.
    /// </summary>
    public class ApplicationServiceViewToContractAddInAdapter : ContractBase, IApplicationFileServiceContract, IApplicationCustomExtensionServiceContract
    {
        private readonly object _view;

        private ApplicationServiceViewToContractAddInAdapter(object view)
        {
            _view = view;
        }

        public static IContract FromView(object service)
        {
            // A service that came from another application is already an adapter over a contract,
            // so that same contract is handed back and not wrapped a second time.
            if (service is ApplicationServiceContractToViewAddInAdapter adapter) return adapter.Contract;
            if (service is IApplicationFileService || service is IApplicationCustomExtensionService)
            {
                return new ApplicationServiceViewToContractAddInAdapter(service);
            }

            // Any other object, null included, gives null, so the shell sees no service under that
            // name.
            return null;
        }

        public int GetOpenedFilesCount() => FileService.OpenedFilesCount;

        public bool IsFileOpened(string filePath) => FileService.IsFileOpened(filePath);

        public bool OpenFile(string filePath) => FileService.OpenFile(filePath);

        public bool OpenFile(System.IO.Stream fileStream) => FileService.OpenFile(fileStream);

        public bool InitializeWithEditingContext(Dictionary<string, object> sourceEditingContext)
        {
            var service = _view as IApplicationCustomExtensionService;
            if (service == null) throw new System.NotSupportedException("The service is not a custom extension service.");

            return service.InitializeWithEditingContext(sourceEditingContext);
        }

        /// <summary>
        /// Every file-service call comes through here. A service that is only a custom extension
        /// service throws NotSupportedException.
        /// </summary>
        private IApplicationFileService FileService
        {
            get
            {
                var service = _view as IApplicationFileService;
                if (service == null) throw new System.NotSupportedException("The service is not a file service.");

                return service;
            }
        }
    }
}
