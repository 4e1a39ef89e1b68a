using log4net;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Shell.Addins;
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.ServiceModel;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;

namespace TORVOVO.Shell.Instances
{
    /// <summary>
    /// Coordinates running copies of this executable. Each process hosts an automation service on a
    /// named pipe keyed by its process id. A global named event tells a starting process whether
    /// another copy is already running.
    /// </summary>
    public sealed class InstanceManager
    {
        private static readonly log4net.ILog Log = TORVOVO.Core.BWServiceLocator.Current.GetLogger<TORVOVO.Shell.Addins.AddInManager>();

        private ServiceHost _serviceHost;
        private EventWaitHandle _applicationSignal;

        public InstanceManager()
        {
            int processId = Process.GetCurrentProcess().Id;

            Uri processAutomationUri = GetProcessAutomationUri(processId);

            // The pipe address contains this process id, so another process can reach it knowing
            // only the id from the process list.
            _serviceHost = new ServiceHost(new ShellAutomationService(),
                new[] {
                            processAutomationUri
                      });

            // The empty relative address puts the endpoint at the base URI itself, which is the
            // address the client factory dials. Transport security is off on both ends.
            _serviceHost.AddServiceEndpoint(typeof(IShellAutomation),
                                           new NetNamedPipeBinding(NetNamedPipeSecurityMode.None),
                                           String.Empty);
        }

        /// <summary>
        /// A second call while the host is open does nothing.
        /// </summary>
        public void StartAutomationServer()
        {
            //If the server was explicitly stopped after it was opened, abort will fail
            if (_serviceHost.State != CommunicationState.Opened)
                _serviceHost.Open();
        }

        public bool OpenFileInOtherAppInstance(string filePath)
        {
            // Makes two passes. The first looks for an instance that already has the file open and
            // brings it forward. Only then is each instance asked in turn to open it. Returns
            // false if none accepts.
            System.Collections.Generic.List<Process> others = GetOtherInstancesOfApplication();

            foreach (Process process in others)
            {
                try
                {
                    using (ChannelFactory<IShellAutomation> channelFactory = CreateShellAutomationChannelFactoryForProcess(process.Id))
                    {
                        IShellAutomation proxy = channelFactory.CreateChannel();
                        if (proxy.IsFileOpen(filePath))
                        {
                            proxy.OpenFile(filePath);
                            proxy.Activate();
                            return true;
                        }
                    }
                }

                catch (Exception ex)
                {
                    string message = "Error occurred when checking if file is already opened in another app instance.";

                    Log.Error(message, ex);

                    if (App.Instance != null)
                        BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(message, ex);

                    //If we caught a FaulttedException, no use in checking other instances of the application
                    if (ex is CommunicationObjectFaultedException)
                    {
                        return false;
                    }
                }
            }

            foreach (Process process in others)
            {
                try
                {
                    using (ChannelFactory<IShellAutomation> channelFactory = CreateShellAutomationChannelFactoryForProcess(process.Id))
                    {
                        IShellAutomation proxy = channelFactory.CreateChannel();
                        // The other instance returns false while it reports a modal dialog, so the
                        // loop moves on to the next one.
                        if (proxy.OpenFile(filePath))
                        {
                            proxy.Activate();

                            return true;
                        }
                    }
                }

                catch (Exception ex)
                {
                    string message = "Error occurred when attempting to open file in another app instance.";

                    Log.Error(message, ex);

                    if (App.Instance != null)
                        BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(message, ex);

                    //If we caught a FaulttedException, no use in checking other instances of the application
                    if (ex is CommunicationObjectFaultedException)
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        public bool InstallPackageInOtherAppInstance(string applicationPackagePath)
        {
            System.Collections.Generic.List<Process> others = GetOtherInstancesOfApplication();

            // The first instance that takes the call without throwing wins. A fault raised because
            // of a modal dialog is logged, and the next instance is tried.
            foreach (Process process in others)
            {
                try
                {
                    using (ChannelFactory<IShellAutomation> channelFactory = CreateShellAutomationChannelFactoryForProcess(process.Id))
                    {
                        IShellAutomation proxy = channelFactory.CreateChannel();
                        proxy.InstallPackageFromFileSystem(applicationPackagePath);
                        proxy.Activate();
                        return true;
                    }
                }

                catch (Exception ex)
                {
                    string message = "Error occurred when checking if package should be installed in another app instance.";

                    Log.Error(message, ex);

                    if (App.Instance != null)
                        BWServiceLocator.Current.GetAnalyticsService().TrackExceptionWithInfo(message, ex);
                }
            }

            return false;
        }

        /// <summary>
        /// Activate the first found VELMENIX instance on this computer
        /// </summary>
        public void ActivateFirstOtherInstance()
        {
            System.Collections.Generic.List<Process> others = GetOtherInstancesOfApplication();
            // With no other instance in this session there is nothing to activate.
            if (others.Count == 0)
                return;

            try
            {
                // Connect to the service
                using (ChannelFactory<IShellAutomation> namedPipeFactory = CreateShellAutomationChannelFactoryForProcess(others[0].Id))
                {
                    IShellAutomation proxy = namedPipeFactory.CreateChannel();
                    proxy.Activate();
                }
            }
            catch (Exception e)
            {
                string message = $"Error occurred when activating first found process '{others[0].Id}'";

                Log.Error(message, e);

                if (App.Instance != null && BWServiceLocator.Current != null)
                {
                    var analytics = BWServiceLocator.Current.GetAnalyticsService();
                    if(analytics != null)
                        analytics.TrackExceptionWithInfo(message, e);
                }
            }
        }

        /// <summary>
        /// Also shuts down the log4net repository behind Log, so no logging through it works after
        /// this call.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_serviceHost != null)
                {
                    _serviceHost.Close();
                    _serviceHost = null;
                }

                if (_applicationSignal != null)
                {
                    _applicationSignal.Dispose();
                    _applicationSignal = null;
                }

                Log?.Logger.Repository.Shutdown();
            }
            catch (Exception)
            {
                if (_serviceHost.State != System.ServiceModel.CommunicationState.Closed)
                    _serviceHost.Abort();
            }
        }

        /// <summary>
        /// Sets up a signal that allows us to know if we are the "first" instance of a given process
        /// This is done on a "Global" level, so if app is launched on the "first" user account, it will signal
        /// to 2nd, 3rd user accounts that there are already running instances of the application
        /// </summary>
        /// <returns>Registered if we are the first instance of VELMENIX, otherwise whether the others run for the current or another user</returns>
        public RegisterSignalResult TryRegisterSignal()
        {
            // Set up security settings to allow Users to wait for the signal (so we can register it)
            EventWaitHandleSecurity secureSignalSecurity = new EventWaitHandleSecurity();

            // Everyone gets full control so that processes of other users in other sessions can
            // open the same named event.
            EventWaitHandleAccessRule fullControlRule = new EventWaitHandleAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                EventWaitHandleRights.FullControl,
                AccessControlType.Allow);

            secureSignalSecurity.AddAccessRule(fullControlRule);

            // Because we are using a "Global" signal, this process will signal to other
            // WeldaVik processes that VELMENIX is running!
            _applicationSignal = new EventWaitHandle(
                                                  true,
                                                  EventResetMode.ManualReset,
                                                  "Global\\{04FFE397-25FA-4738-8C56-0919CD1C9FAD}",
                                                  out bool wasNotOpened,
                                                  secureSignalSecurity);

            // If the signal could not be registered, then there are existing processes
            if (!wasNotOpened)
            {
                // wasNotOpened is the createdNew flag, and false means another process created the
                // event. The handle is released so it does not keep the event alive after that
                // process exits.
                _applicationSignal.Dispose();
                _applicationSignal = null;

                // Search for any instance of VELMENIX within our own login session
                System.Collections.Generic.List<Process> others = GetOtherInstancesOfApplication();

                // The instance search is limited to this session, so a count of zero means the
                // event belongs to another session.
                if (others.Count > 0)
                {
                    // Another VELMENIX instance in our session
                    return RegisterSignalResult.OpenedForCurrentUser;
                }
                // Another VELMENIX instance in a different session
                return RegisterSignalResult.OpenedForOtherUser;

            }

            // The handle stays open until Dispose, and the named event exists only while some
            // process holds a handle to it.
            return RegisterSignalResult.Registered;
        }

        /// <summary>
        /// Gets other instances of application. *Note* this is not the best way to determine if other instances are running
        /// </summary>
        private System.Collections.Generic.List<Process> GetOtherInstancesOfApplication()
        {
            // Matching is by process name within the same session, excluding this process.
            Process thisProcess = Process.GetCurrentProcess();
            return Process.GetProcessesByName(thisProcess.ProcessName)
                               .Where(p => p.SessionId == thisProcess.SessionId &&
                                           p.Id != thisProcess.Id).ToList();
        }

        /// <summary>
        /// Creates the shell automation channel factory for process.
        /// </summary>
        /// <param name="processId">The process id.</param>
        private ChannelFactory<IShellAutomation> CreateShellAutomationChannelFactoryForProcess(int processId)
        {
            Uri processAutomationUri = GetProcessAutomationUri(processId);

            return new ChannelFactory<IShellAutomation>(
                new NetNamedPipeBinding(NetNamedPipeSecurityMode.None),
                new EndpointAddress(processAutomationUri));
        }

        /// <summary>
        /// Gets the process automation URI.
        /// </summary>
        /// <param name="processId">The process id.</param>
        private Uri GetProcessAutomationUri(int processId)
        {
            // For process id 4120 the address ends in WeldaVik/4120/automation. Server and client
            // both build it here, so they have to stay in step.
            return new Uri($"net.pipe://localhost/WeldaVik/{processId}/automation");
        }

        /// <summary>
        /// Defines service behaviors to allow only a single instance of the service.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        internal class ShellAutomationService : IShellAutomation
        {
            public void Activate()
            {
                App.Instance.MainShellWindow.Activate();
            }

            public bool IsFileOpen(string filePath)
            {
                return BWServiceLocator.Current.GetInstance<TORVOVO.Shell.FileManagement.FileManager>().IsFileOpen(filePath);
            }

            public bool OpenFile(string filePath)
            {
                // Refuses while a modal dialog is reported, and the caller then tries the next
                // instance.
                if (ComponentDispatcher.IsThreadModal)
                {
                    return false;
                }

                TORVOVO.Shell.FileManagement.FileManager fileManager = BWServiceLocator.Current.GetInstance<TORVOVO.Shell.FileManagement.FileManager>();
                Func<bool> openFileAction = () => fileManager.OpenFile(filePath);

                //Note that at this point we're truly sitting inside a WCF thread.
                //Use the associated dispatcher to run this code on the main thread.

                return Dispatcher.CurrentDispatcher.Invoke(openFileAction, DispatcherPriority.Input);
            }

            public void InstallPackageFromFileSystem(string applicationPackagePath)
            {
                // Unlike OpenFile this throws a fault instead of returning false. The caller logs
                // it and tries the next instance.
                if (ComponentDispatcher.IsThreadModal)
                {
                    throw new FaultException("A modal dialog is open; the package cannot be installed now.");
                }

                TORVOVO.Shell.Packs.PackManager packManager = BWServiceLocator.Current.GetInstance<TORVOVO.Shell.Packs.PackManager>();
                Action installPackageAction = () => packManager.InstallPackageFromFileSystem(applicationPackagePath);

                //Note that at this point we're truly sitting inside a WCF thread.
                //Use the associated dispatcher to run this code on the main thread.
                Dispatcher.CurrentDispatcher.Invoke(installPackageAction, DispatcherPriority.Input);
            }
        }

    }
}
