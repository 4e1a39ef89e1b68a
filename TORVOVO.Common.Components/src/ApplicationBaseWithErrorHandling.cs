/*
 * Application base that sets up log4net logging and catches unhandled exceptions from the
 * AppDomain and the current thread's dispatcher. Both handlers log the exception as fatal, send it
 * to the analytics service if one is registered, then zip the log folder into the user's documents
 * folder and ask whether to restart the application or view the logs. The handlers are added in
 * SetupGlobalExceptionHandler and removed in OnBeforeApplicationBaseShutdown, before the base
 * shutdown runs. ShouldForceCloseApplication reads one application's properties to learn whether
 * it is flagged to force close.
 */
using System;
using System.Diagnostics;
using System.Windows.Documents;
using System.Windows.Threading;

using PrintEngine.Logging;

using log4net;
using log4net.Config;
using log4net.Util;

using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Constants;
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Linq;
using log4net.Appender;
using System.Collections.Generic;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// An application base where we handle global exceptions and log them in log4net
    /// </summary>
    public abstract partial class ApplicationBaseWithErrorHandling : ApplicationBase
    {
        /// <summary>
        /// This type names the logger, titles the error dialog and the zip file, and appears in the
        /// fatal messages.
        /// </summary>
        private readonly Type _applicationType;

        /// <summary>
        /// Create an instance with the given type.
        /// </summary>
        /// <param name="applicationType">Handles global exceptions.</param>
        /// <param name="applicationId">is the ID to tie to this app.</param>
        public ApplicationBaseWithErrorHandling(Type applicationType, string applicationId)
            : base(applicationId)
        {
            _applicationType = applicationType;
        }

        /// <summary>
        /// <see cref="ApplicationBase.ConfigureLogging"/>.
        /// </summary>
        protected override void ConfigureLogging()
        {
            // This is set before XmlConfigurator.Configure, so the log4net configuration can use
            // the logs path when it creates its appenders.
            GlobalContext.Properties["logsFolder"] = Environment.LogsPath;

            // With no arguments, log4net reads its configuration from the application's
            // configuration file.
            XmlConfigurator.Configure();
            // ProxyLogger writes through a logger created for the concrete application type; the
            // info line below confirms that logging is running.
            ProxyLogger.Configure(BWServiceLocator.Current.CreateLogger(_applicationType));
            BWServiceLocator.Current.GetLogger<ApplicationBaseWithErrorHandling>().InfoFormat(
                "The application {0} at version {1} has added logging.", _applicationType.FullName, ApplicationInfo.Version);
        }

        /// <summary>
        /// <see cref="ApplicationBase.SetupGlobalExceptionHandler"/>.
        /// </summary>
        protected override void SetupGlobalExceptionHandler()
        {
            // Dispatcher.CurrentDispatcher belongs to the calling thread, so this method and
            // OnBeforeApplicationBaseShutdown must run on the same thread for the handler to be
            // removed.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            Dispatcher.CurrentDispatcher.UnhandledException += CurrentDispatcher_UnhandledException;
        }

        /// <summary>
        /// <see cref="ApplicationBase.OnBeforeApplicationBaseShutdown"/>.
        /// </summary>
        protected override void OnBeforeApplicationBaseShutdown()
        {
            // The handlers are removed before the base shutdown, so an exception thrown during
            // shutdown no longer triggers the zip-and-prompt flow.
            AppDomain.CurrentDomain.UnhandledException -= CurrentDomain_UnhandledException;
            Dispatcher.CurrentDispatcher.UnhandledException -= CurrentDispatcher_UnhandledException;

            base.OnBeforeApplicationBaseShutdown();
        }

        /// <summary>
        /// <see cref="TORVOVO.Core.Application.ApplicationBase.MainWindow"/>.
        /// </summary>
        public abstract override FrameworkElement MainWindow
        {
            get;
        }

        /// <summary>
        /// Determines whether the application with the given ID should be force closed.
        /// </summary>
        protected bool ShouldForceCloseApplication(string appID)
        {
            // The request asks for default-detail properties of just this one application id.
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            bool shouldRestart = false;
            parameters["DesiredDetailLevel"] = "DefaultDetails";
            parameters["DesiredIds"] = new string[] { appID };
            // The arguments object is active only inside this using block, so the properties must
            // be read before it is disposed.
            using (var appProperties = new GetApplicationPropertiesOutOfBandArguments().StartUsing(parameters, ApplicationBase.FastApplicationPropertiesVersion))
            {
                //Get App Properties To Check if App CLoseProp is included
                var applicationProperties = ApplicationBase.GetApplicationProperties(false);
                // With no entry for appID, the result stays false. If an entry exists, it must
                // hold a bool under ForceCloseApplication, because the value is cast directly.
                if (applicationProperties.Count > 0 && applicationProperties.Keys.Contains(appID))
                {
                    shouldRestart = (bool)applicationProperties[appID][ApplicationConstants.ForceCloseApplication];
                }
            }
            return shouldRestart;
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may be something other than an Exception; then nothing is logged or
            // tracked, but the logs are still zipped and the prompt is still shown.
            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                string message = string.Format("The {0} domain had an unhandled exception. Version {1}", _applicationType.FullName, ApplicationInfo.Version);
                BWServiceLocator.Current.GetLogger<ApplicationBaseWithErrorHandling>().Fatal(message, exception);
                var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
                if (analyticsService != null)
                {
                    analyticsService.TrackExceptionWithInfo(message, exception);
                }
            }

            ZipUpLogsAndDisplayUnhandledErrorMessage();
        }

        /// <summary>
        /// Runs on the dispatcher's thread for exceptions thrown while it processes UI work.
        /// </summary>
        private void CurrentDispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (e != null && e.Exception != null)
            {
                string message = string.Format("The {0} dispatcher had an unhandled exception. Version: {1}", _applicationType.FullName, ApplicationInfo.Version);
                BWServiceLocator.Current.GetLogger(_applicationType).Fatal(message, e.Exception);
                var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
                if (analyticsService != null)
                {
                    analyticsService.TrackExceptionWithInfo(message, e.Exception);
                }
            }

            ZipUpLogsAndDisplayUnhandledErrorMessage();

            // Marking the exception handled stops WPF from ending the application after the prompt
            // closes.
            e.Handled = true;
        }

        /// <summary>
        /// Zips the log folder into the "Syranex Workstation Logs" folder of the documents folder,
        /// then tells the user about the error and offers to restart or to view the logs.
        /// </summary>
        private void ZipUpLogsAndDisplayUnhandledErrorMessage()
        {
            // Any failure while zipping is logged, and the method continues to the message box, so
            // the user is always asked.
            try
            {
                var zipFolder = Path.Combine(Environment.DocumentsPath, "Syranex Workstation Logs");
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(zipFolder);
                // The name follows "<type name>_yyyyMMdd_HHmmss.zip" with the invariant culture,
                // so the digits do not depend on the user's locale; a second crash within the same
                // second would give the same name.
                var zipPath = Path.Combine(
                    zipFolder,
                    string.Format(CultureInfo.InvariantCulture, "{0}_{1:yyyyMMdd_HHmmss}.zip", _applicationType.Name, DateTime.Now));
                using (var archive = System.IO.Compression.ZipFile.Open(zipPath, System.IO.Compression.ZipArchiveMode.Create))
                {
                    // Only files directly in the logs folder are added; subfolders are not
                    // searched.
                    foreach (var file in Directory.GetFiles(Environment.LogsPath))
                    {
                        // Open with sharing so the files log4net still holds can be read.
                        using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var target = archive.CreateEntry(Path.GetFileName(file)).Open())
                        {
                            source.CopyTo(target);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BWServiceLocator.Current.GetLogger<ApplicationBaseWithErrorHandling>().Error("The logs could not be zipped.", ex);
            }

            // Yes restarts, No opens the logs folder, and Cancel or closing the box does nothing
            // more.
            var answer = MessageBox.Show(
                "The application had an unexpected error and the logs were zipped.\nYes: restart the application. No: view the logs.",
                _applicationType.Name,
                MessageBoxButton.YesNoCancel,
                MessageBoxImage.Error);
            if (answer == MessageBoxResult.Yes)
            {
                RestartApplicationClick(this, EventArgs.Empty);
            }
            else if (answer == MessageBoxResult.No)
            {
                ViewLogsClick(this, EventArgs.Empty);
            }
        }

        private void RestartApplicationClick(object sender, EventArgs e)
        {
            // The utility is looked for in a RestartWorkstationUtility folder next to this
            // assembly. It receives the current process id and executable path, each in quotes, so
            // paths with spaces stay one argument.
            ProcessStartInfo winInfo = new ProcessStartInfo()
            {
                FileName = Path.Combine(
                            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                            "RestartWorkstationUtility",
                            "TORVOVO.RestartWorkstation.exe"),
                Arguments = string.Format(
                    CultureInfo.InvariantCulture,
                    "\"{0}\" \"{1}\"",
                    Process.GetCurrentProcess().Id,
                    Process.GetCurrentProcess().MainModule.FileName),
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };
            var restartUtility = new Process() { StartInfo = winInfo };
            // Only the utility is started; this process is not ended here.
            restartUtility.Start();
        }

        private void ViewLogsClick(object sender, EventArgs e)
        {
            // The link points to the same documents subfolder the logs were zipped into.
            Hyperlink link = new Hyperlink
            {
                NavigateUri = new Uri(Path.Combine(Environment.DocumentsPath, "Syranex Workstation Logs")),
            };

            // The handler is attached before DoClick, so the navigation it raises reaches it and
            // hands the folder's local path to Process.Start.
            link.RequestNavigate += (s, args) =>
            {
                Process.Start(link.NavigateUri.LocalPath);
            };

            link.DoClick();
        }
    }
}
