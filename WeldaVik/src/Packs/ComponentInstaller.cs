/*
 * Installs a shared component by extracting its pack entry into the folder of that name under the
 * shared components path. When the extracted files include metadata.xml, it also runs the install
 * action that file describes. The action type is created in a separate application domain whose
 * base folder is the component folder, so its assemblies resolve from there, and the domain is
 * unloaded after the action runs. Install ignores the action's result and reports success whenever
 * no exception escapes.
 */
using System;
using System.AddIn.Hosting;
using System.Collections.Generic;
using System.IO;
using log4net;
using TORVOVO.Common.Contracts.ViewModels;
using TORVOVO.Core;
using TORVOVO.InstallAction;
using TORVOVO.MEF;


namespace TORVOVO.Shell.Packs
{
    public class ComponentInstaller : IInstaller
    {
        private static readonly ILog Log = ServiceLocatorExtension.GetLogger<ComponentInstaller>(BWServiceLocator.Current);
        private const string ActionMetadataFileName = "metadata.xml";
        private readonly string _sharedComponentsPath;
        /// <summary>
        /// Hold the domain and action proxy of the running action. They are reassigned on every
        /// ExecuteAction call, and the domain field is cleared only after a successful unload.
        /// </summary>
        private AppDomain _updateActionAppDomain;
        private IInstallAction _applicationUpdater;

        public ComponentInstaller(string sharedComponentsPath)
        {
            _sharedComponentsPath = sharedComponentsPath;
        }

        public InstallationResult Install(PackBase pack, string name, string entry, InstallationType installationType)
        {
            //Normal component folder
            string componentFolder = Path.Combine(_sharedComponentsPath, entry);
            Directory.CreateDirectory(componentFolder);
            // Extraction doesn't clear the folder, so files from an earlier install that the pack
            // no longer contains stay in place.
            pack.ExtractFiles(entry, componentFolder, false);

            if (DetectAction(componentFolder))
            {
                ExecuteAction(componentFolder, entry);
            }

            return InstallationResult.Succeeded;
        }

        private Dictionary<string, object> ExecuteAction(string dataFolder, string componentId)
        {
            // Throws if metadata.xml can't be opened or parsed; names the file doesn't define stay
            // null.
            ActionMetadata metadata = ActionMetadata.Load(this.MakeActionMetadataFilePath(dataFolder));

            //Create application domain to load action
            string configFilePath = Path.Combine(dataFolder, string.Format("{0}.dll.config", metadata.MainAssemblyName));

            // Use default config file if available
            AppDomainSetup appDomainInfo = new AppDomainSetup()
            {
                ApplicationName = "ActionDomain",
                DisallowApplicationBaseProbing = false,
                ApplicationBase = dataFolder,
            };

            // Example: with MainAssemblyName "Updater", Updater.dll.config in the component folder
            // becomes the domain's configuration file; otherwise no configuration file is set.
            if (File.Exists(configFilePath))
            {
                appDomainInfo.ConfigurationFile = configFilePath;
            }

            _updateActionAppDomain = AppDomain.CreateDomain(appDomainInfo.ApplicationName, null, appDomainInfo);
            // The object is created inside the new domain and returned as a proxy, so the action
            // type must be creatable from the component folder's assemblies.
            _applicationUpdater = (IInstallAction)_updateActionAppDomain.CreateInstanceAndUnwrap(metadata.MainAssemblyName, metadata.ActionTypeName);

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            // The action receives the component folder and the pack entry name under these two
            // keys.
            parameters.Add("dataFolder", dataFolder);
            parameters.Add("applicationId", componentId);

            var actionResponse = _applicationUpdater.Execute(parameters);

            // A cleanup failure, including an action that isn't IDisposable, only logs a warning
            // and the action's result is still returned. Because Dispose runs first, a failed
            // Dispose skips the unload.
            try
            {
                ((IDisposable)_applicationUpdater).Dispose();
                AppDomain.Unload(_updateActionAppDomain);
                _updateActionAppDomain = null;
            }
            catch (Exception err)
            {
                Log.Warn("Can not dispose and unload application domain used to execute application install/update action.", err);
            }

            return actionResponse;
        }

        private string MakeActionMetadataFilePath(string actionFolder)
        {
            return Path.Combine(actionFolder, ActionMetadataFileName);
        }

        private bool DetectAction(string actionFolder)
        {
            return File.Exists(this.MakeActionMetadataFilePath(actionFolder));
        }
    }
}
