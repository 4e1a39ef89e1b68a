/*
 * Bundles the host-side services handed to its constructor and returns them through getters, with
 * no logic of its own. Service lookups by application and service name pass straight through to
 * the add-in manager. The user profile is optional, fixed at construction and may be null. The
 * main window handle is settable and stays IntPtr.Zero until assigned.
 */
using TORVOVO.ShellAppCommunication;
using TORVOVO.ShellAppCommunication.HostView;
using System;

namespace TORVOVO.Shell.Host
{
    public class Host : IHost
    {
        private readonly IProductEnvironmentService _poductEnvironmentService;
        private readonly IHostFileService _hostFileService;
        private readonly IApplicationManagementService _applicationManagementService;
        private readonly Addins.AddInManager _addInManager;

        public Host(Addins.AddInManager addInManager, IProductEnvironmentService productEnvironmentService, IHostFileService hostFileService, IApplicationManagementService applicationManagementService, IUser userProfile = null)
        {
            _poductEnvironmentService = productEnvironmentService;
            _hostFileService = hostFileService;
            _applicationManagementService = applicationManagementService;
            _addInManager = addInManager;
            UserProfile = userProfile;
        }

        public IProductEnvironmentService GetProductEnvironmentService()
        {
            return _poductEnvironmentService;
        }

        public IHostFileService GetHostFileService()
        {
            return _hostFileService;
        }

        public IApplicationManagementService GetIApplicationManagementService()
        {
            return _applicationManagementService;
        }

        public IntPtr MainWindowHandle { get; set; }

        public IUser UserProfile { get; }

        /// <summary>
        /// Whatever the add-in manager returns, including null, is passed back unchanged.
        /// </summary>
        public object GetApplicationService(string applicationName, string serviceName)
        {
            return _addInManager.GetApplicationService(applicationName, serviceName);
        }
    }
}
