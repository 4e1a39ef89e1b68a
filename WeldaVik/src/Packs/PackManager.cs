/*
 * Installs zipped packs into the product and keeps a record of what is installed. The constructor
 * loads two XML records: a pack metadata file and a layout-pack info file. InstallPackages shows a
 * progress window that runs InstallPackageBackgroundWork in two passes. The first pass reads each
 * zip's metadata, applies enterprise permission checks, raises BeforeInstallation and gathers
 * missing dependencies, which GetDependencyStreams downloads recursively. The second pass installs
 * each item through InstallPackItem, which backs up existing folders, runs the item's installer,
 * restores the backup on failure and rewrites the matching record. The combined outcome goes into
 * _installationResult, which the result message and icon read only after the background run
 * returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Xml;
using AppStoreServiceDtos;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Layouts;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Presentation;
using TORVOVO.Shell.AppStore;
using TORVOVO.Shell.CommandLine;
using TORVOVO.Shell.Properties;
using TORVOVO.Shell.Services.Packs;
using log4net;

using TORVOVO.Licensing.Presentation;
using Application = System.Windows.Application;
namespace TORVOVO.Shell.Packs
{
    /// <summary>
    /// Installed-pack state is loaded once in the constructor and then changed in memory, with each
    /// change written straight back to disk. Fields describing the last installation run stay on
    /// the instance between calls.
    /// </summary>
    public class PackManager
    {
        /// <summary>
        /// Combined with ProductEnvironment.AppDataPath to give the path of the non-layout pack
        /// record.
        /// </summary>
        private const string InstalledPacksMetadataFileName = "InstalledPacksMetadata.xml";
        private const string BinPackageFolderName = "bin";
		/// <summary>
		/// Stored under SharedComponentsPath in a LayoutLibrary folder, apart from the other pack
		/// metadata.
		/// </summary>
		private const string _installedLayoutPackInfoFileName = "InstalledLayoutPacksInfo.xml";
        /// <summary>
        /// Written by InstallPackageBackgroundWork and read later by GetInstallResultMessage and
        /// GetInstallResultIcon, so it must be set before the result dialog is built.
        /// </summary>
        private InstallationResult _installationResult;
		/// <summary>
		/// Holds the package file path while an enterprise install waits for the user to log in. It
		/// is null when the stream was not a FileStream.
		/// </summary>
		private string _installedPackPath;
        /// <summary>
        /// Set when an existing MonitoringEngine install is updated. Together with the command-line
        /// option, it makes InstallPackages request a restart after the user confirms the result.
        /// </summary>
        private bool _isNeedRestart;

        private static readonly ILog _log = BWServiceLocator.Current.GetLogger<PackManager>();

        /// <summary>
        /// Raised once for each item in the first pass, before anything is installed. A handler
        /// that sets Canceled stops the whole run. A handler that throws AppDomainUnloadedException
        /// switches the run to the restart path.
        /// </summary>
        public event EventHandler<InstallationEventArgs> BeforeInstallation;

        /// <summary>
        /// Raised just before the second, installing pass. It is not raised when the run is
        /// canceled, waits for login or takes the restart path.
        /// </summary>
        public event EventHandler InstallationStarted;

        /// <summary>
        /// Raised only when the installing pass finishes without an exception.
        /// </summary>
        public event EventHandler InstallationCompleted;

        /// <summary>
        /// Rebuilt at the start of each background run from the items of the originally supplied
        /// streams only; downloaded dependency packs are not added. InstallPackages reads it to
        /// choose the result message. It is null until a run has started.
        /// </summary>
        public List<PackItem> AllPackItems { get; set; }

        public ProductEnvironment ProductEnvironment { get; private set; }

        /// <summary>
        /// In-memory copy of the pack metadata file for components, applications, bundles and other
        /// non-layout items. Layout packs are tracked in InstalledLayoutPacks instead.
        /// </summary>
        private PackMetadata InstalledPacksMetadata { get; set; }

        /// <summary>
        /// Layout packs are matched against PackItem names through their LayoutPackId.
        /// </summary>
        public List<InstalledLayoutPack> InstalledLayoutPacks { get; set; }

        private string InstalledPacksMetadataFilePath
        {
            get
            {
                return Path.Combine(ProductEnvironment.AppDataPath, InstalledPacksMetadataFileName);
            }
        }

        public string InstalledLayoutPackFilePath
        {
            get { return Path.Combine(ProductEnvironment.SharedComponentsPath, "LayoutLibrary", _installedLayoutPackInfoFileName); }
        }

        /// <summary>
        /// When a record file is missing, the matching collection starts empty, so later lookups
        /// never see a null collection.
        /// </summary>
        public PackManager(ProductEnvironment productEnvironment)
        {
            ProductEnvironment = productEnvironment;

            if (File.Exists(InstalledPacksMetadataFilePath))
            {
                using (Stream metadataStream = File.OpenRead(InstalledPacksMetadataFilePath))
                {
                    InstalledPacksMetadata = PackMetadata.Load(metadataStream);
                }
            }
            else
            {
                InstalledPacksMetadata = new PackMetadata();
            }

            if (File.Exists(InstalledLayoutPackFilePath))
            {
                using(File.OpenRead(InstalledLayoutPackFilePath)) 
                {
                    // The loader opens the file again itself, with sharing that allows concurrent
                    // writers.
                    LoadFromInstalledLayoutPacksInfoXml();
                }
            }
            else
            {
                InstalledLayoutPacks = new List<InstalledLayoutPack>();
            }
        }

        /// <summary>
        /// Parsed entries are appended to the current list rather than replacing it. A missing file
        /// leaves the list as it is, after making sure it exists.
        /// </summary>
        public void LoadFromInstalledLayoutPacksInfoXml()
        {
            if (InstalledLayoutPacks == null)
            {
                InstalledLayoutPacks = new List<InstalledLayoutPack>();
            }

            if (!File.Exists(InstalledLayoutPackFilePath))
            {
                return;
            }

            XmlDocument document;

            // FileShare.ReadWrite lets the file be read while another handle holds it open for
            // writing.
            using (var stream = new FileStream(InstalledLayoutPackFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                document = new XmlDocument();
                using (var reader = new XmlTextReader(stream))
                {
                    document.Load(reader);
                }
            }

            // Expects a LayoutPacks root with one LayoutPack child per pack, the same shape that
            // SaveToInstalledLayoutPacksInfoXml writes.
            foreach (XmlNode node in document.SelectNodes("./LayoutPacks/LayoutPack"))
            {
                InstalledLayoutPack installedLayoutPack = InstalledLayoutPack.CreateFromXml(node);
                InstalledLayoutPacks.Add(installedLayoutPack);
            }
        }

        /// <summary>
        /// The opened stream passes to the install pipeline, which disposes it on the success and
        /// cancel paths.
        /// </summary>
        public bool InstallPackageFromFileSystem(string packageFilePath, bool suppressResultMessage = false)
        {
            return InstallPackage(File.OpenRead(packageFilePath), suppressResultMessage);
        }

        public bool InstallPackage(Stream packageFileStream, bool suppressResultMessage = false)
        {
            // A null stream returns false without showing any window.
            if (packageFileStream == null)
            {
                return false;
            }

            return InstallPackages(new List<Stream> { packageFileStream }, suppressResultMessage);
        }

        /// <summary>
        /// Returns true only when the background work succeeds and the mapped result counts as
        /// success. With suppressResultMessage the progress window does not block, and no result
        /// dialog or restart prompt follows.
        /// </summary>
        public bool InstallPackages(List<Stream> packageFileStreams, bool suppressResultMessage = false)
        {
            var progressType = suppressResultMessage
                ? ProgressTypes.Bar
                : ProgressTypes.BarAndBlocked;

            var installationProgressWindow = new PackageInstallationWindow(progressType);
            installationProgressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            installationProgressWindow.Owner = Application.Current.MainWindow;
            installationProgressWindow.ShowActivated = true;
            installationProgressWindow.Topmost = false;

            List<string> packNames = new List<string>();
            
            // The work is only defined here. It runs when RunInBackground is called below, using
            // the progress window for Ghs status messages.
            var backgroundWork = new Func<Tuple<bool, string>>(() => InstallPackageBackgroundWork(packageFileStreams, suppressResultMessage, packNames, installationProgressWindow));

            // An empty list returns false before the progress window is ever shown.
            if (packageFileStreams.Count == 0)
            {
                return false;
            }

            // After it returns, the window's BackgroundResult and CommandLineArgsForRestart carry
            // the outcome of InstallPackageBackgroundWork.
            installationProgressWindow.RunInBackground(backgroundWork);

            if (!installationProgressWindow.BackgroundResult)
            {
                // A non-empty argument string comes only from the AppDomain-unloaded path, which
                // saved every pack to a temp file. The main window restarts with those files
                // passed as "-install:" arguments.
                if (!string.IsNullOrWhiteSpace(installationProgressWindow.CommandLineArgsForRestart))
                {
                    var mainWindow = Application.Current.MainWindow as MainWindow;
                    mainWindow.ForceRestart(installationProgressWindow.CommandLineArgsForRestart);
                }

                return false;
            }

            bool result;
            // Maps _installationResult to a user message. Failed and AccessDenied set result to
            // false; every other value sets it to true.
            string installationResultMessage = GetInstallResultMessage(out result);

            if (!suppressResultMessage)
            {
                var mainWindow = Application.Current.MainWindow as MainWindow;

                if (!mainWindow.IsVisible)
                {
                    mainWindow.Show();
                }

                if (mainWindow.WindowState == WindowState.Minimized)
                {
                    mainWindow.WindowState = WindowState.Normal;
                }

                mainWindow.Activate();

                // Switching Topmost on and straight off brings the main window in front of other
                // windows without leaving it always on top.
                mainWindow.Topmost = true;
                mainWindow.Topmost = false;

                var messageService = BWServiceLocator.Current.GetInstance<MessageService>();
                MessageBoxResult messageBoxResult = MessageBoxResult.None;

                // When no Component or Application item was among the supplied packs, for example
                // a layout-only install, the layout library description is appended to the
                // message.
                if (!AllPackItems.Any(x => x.Type == "Component" || x.Type == "Application"))
                {
                    var layoutLibraryInstallMessage = installationResultMessage + Environment.NewLine + Environment.NewLine +
                                                      Resources.AppStorePage_LabelLayouts_GroupHeader_Description;

                    messageBoxResult = messageService.Show(Application.Current.MainWindow, layoutLibraryInstallMessage,
                        Application.Current.MainWindow.Title, MessageBoxButton.OK, GetInstallResultIcon());
                }
                else
                {
                    messageBoxResult = messageService.Show(Application.Current.MainWindow, installationResultMessage,
                        Application.Current.MainWindow.Title, MessageBoxButton.OK, GetInstallResultIcon());
                }

                // A restart is requested only after the user clicks OK on a successful result, and
                // only when the command-line option or the MonitoringEngine flag asks for it.
                if (messageBoxResult == MessageBoxResult.OK && result)
                {
                    var commandLineOptions = CommandLineOptions.Load();
                    if (commandLineOptions.RestartVELMENIX || _isNeedRestart)
                    {
                       mainWindow.RequestRestart();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds catalogs of downloadable and updatable components and layout packs, plus every
        /// store app. It then delegates to GetDependencyStreams. The names in allPacks seed its
        /// exclusion list, so those names are never downloaded.
        /// </summary>
        private List<Stream> GetAdditionalDependencyPackStreams(
            List<string> componentsToUpdate,
            List<string> layoutPacksToUpdate,
            List<string> applicationToUpdate,
            List<string> allPacks)
        {
            var appStoreManager = BWServiceLocator.Current.GetInstance<AppStoreManager>();

            List<ComponentDto> allComponents = new List<ComponentDto>();
            allComponents.AddRange(appStoreManager.GetComponentsAvailableForDownload());
            allComponents.AddRange(appStoreManager.GetComponentsThatNeedUpdating());

            List<LayoutPackDto> allLayoutPacks = new List<LayoutPackDto>();
            allLayoutPacks.AddRange(appStoreManager.GetLayoutsAvailableForDownload(false));
            allLayoutPacks.AddRange(appStoreManager.GetLayoutPacksThatNeedUpdating());

            List<ProductDto> allApplications = new List<ProductDto>();
            allApplications.AddRange(appStoreManager.GetAllAppsFromAppStore());
            
            return GetDependencyStreams( componentsToUpdate, layoutPacksToUpdate, applicationToUpdate, allComponents, allLayoutPacks, allApplications,allPacks);
        }
        /// <summary>
        /// Merges dependency names into the running update lists, skipping names already in
        /// packsAlreadyOnList or already queued. For example, with packsAlreadyOnList ["A"] and
        /// componentsToUpdate ["B"], compsToUpdate ["A","B","C"] adds only "C".
        /// </summary>
        private void AddCompponentsAndAppsForUpdate(
            List<string> componentsToUpdate,
            List<string> compsToUpdate,
            List<string> applicationToUpdate,
            List<string> appsToUpdate,
            List<string> packsAlreadyOnList
            )
        {
            foreach (var comp in compsToUpdate)
            {
                if (!packsAlreadyOnList.Contains(comp) && !componentsToUpdate.Contains(comp))
                {
                    componentsToUpdate.Add(comp);
                }
            }
            foreach (var app in appsToUpdate)
            {
                if (!packsAlreadyOnList.Contains(app) && !applicationToUpdate.Contains(app))
                {
                    applicationToUpdate.Add(app);
                }
            }
        }
        
        
        /// <summary>
        /// A dependency is reported when its item is not installed or the installed version is
        /// lower. Installed X 2.0 with dependency X 3.0 is added; dependency X 2.0 is not. Only the
        /// first dependency with a given name per type is considered. Types other than Component
        /// and Application are ignored. A null input returns false with empty lists.
        /// </summary>
        public bool CheckDependencyUpdate(IEnumerable<DependencyItem> dependencies, out List<DependencyItem> componentsToUpdate, out List<DependencyItem> applicationToUpdate)
        {
            var result = false;

            componentsToUpdate = new List<DependencyItem>();
            applicationToUpdate = new List<DependencyItem>();

            if (dependencies == null)
            {
                return result;
            }

            var allInstalledApps = GetInstalledApplications();
            var allInstalledComps = GetInstalledComponents();
            foreach (var dependency in dependencies)
            {
                if (dependency.Type == "Component")
                {
                    var currentCompItemToUpdate = componentsToUpdate.Any(x => x.Name == dependency.Name);
                    if (!currentCompItemToUpdate)
                    {
                        var currentInstalledItem = allInstalledComps.FirstOrDefault(x => x.Name == dependency.Name);
                        if (currentInstalledItem == null || currentInstalledItem.Version < dependency.Version)
                        {
                            result = true;
                            componentsToUpdate.Add(dependency);
                        }
                    }
                }
                else if (dependency.Type == "Application")
                {
                    var currentAppItemToUpdate = applicationToUpdate.Any(x => x.Name == dependency.Name);
                    if (!currentAppItemToUpdate)
                    {
                        var currentInstalledAppItem = allInstalledApps.FirstOrDefault(x => x.Name == dependency.Name);
                        if (currentInstalledAppItem == null || currentInstalledAppItem.Version < dependency.Version)
                        {
                            result = true;
                            applicationToUpdate.Add(dependency);
                        }

                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same check as the overload above, but it returns only the dependency names, which is the
        /// form the download and merge code works with.
        /// </summary>
        public bool CheckDependencyUpdate(
            IEnumerable<DependencyItem> dependencies,
            out List<string> componentsToUpdate,
            out List<string> applicationToUpdate)
        {
            componentsToUpdate = new List<string>();
            applicationToUpdate = new List<string>();

            var depCompToUpdate = new List<DependencyItem>();
            var depAppmToUpdate = new List<DependencyItem>();
            bool result = CheckDependencyUpdate(dependencies, out depCompToUpdate, out depAppmToUpdate);
            
            componentsToUpdate = depCompToUpdate.Select(c => c.Name).ToList();
            applicationToUpdate = depAppmToUpdate.Select(a => a.Name).ToList();

            return result;
        }


        /// <summary>
        /// Downloads every not-yet-handled item named in the three lists and returns their streams,
        /// plus the streams of any dependencies those downloads need. allUpdates records every name
        /// processed on any level, so each name is looked up at most once. Names not found in the
        /// catalogs are dropped without notice. The recursion stops once a level produces no new
        /// downloads.
        /// </summary>
        public List<Stream> GetDependencyStreams(
            List<string> componentsToUpdate,
            List<string> layoutPacksToUpdate,
            List<string> applicationToUpdate,
            List<ComponentDto> allComponents,
            List<LayoutPackDto> allLayoutPacks,
            List<ProductDto> allApplications,
            List<string> allUpdates = null)
        {
            bool needsCheckAgain = false;
            List<Stream> packageStreams = new List<Stream>();
            List<ComponentDto> updateComponents = new List<ComponentDto>();
            List<LayoutPackDto> updateLayoutPacks = new List<LayoutPackDto>();
            List<ProductDto> updateApplications = new List<ProductDto>();
            // A shared list is created at the top level and then passed down, so deeper levels
            // skip names already handled.
            if (allUpdates == null)
            {
                allUpdates = new List<string>();
            }

            foreach (var updateItem in componentsToUpdate)
            {
                if (!allUpdates.Any(x => x == updateItem))
                {
                    allUpdates.Add(updateItem);
                    var store = allComponents.FirstOrDefault(x => x.ComponentId == updateItem);
                    if (store != null)
                    {
                        updateComponents.Add(store);
                    }
                }
            }

            foreach (var updateItem in layoutPacksToUpdate)
            {
                if (!allUpdates.Any(x => x == updateItem))
                {
                    allUpdates.Add(updateItem);
                    var store = allLayoutPacks.FirstOrDefault(x => x.PackageId == updateItem);
                    if (store != null)
                    {
                        updateLayoutPacks.Add(store);
                    }
                }
            }

            foreach (var updateItem in applicationToUpdate)
            {
                if (!allUpdates.Any(x => x == updateItem))
                {
                    allUpdates.Add(updateItem);
                    var store = allApplications.FirstOrDefault(x => x.ProductId == updateItem);
                    if (store != null)
                    {
                        updateApplications.Add(store);
                    }
                }
            }

            var manager = BWServiceLocator.Current.GetInstance<AppStoreManager>();
            if (updateComponents.Count > 0)
            {
                // Downloads are marshalled onto the UI dispatcher. Invoke blocks this thread until
                // the download call has returned.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    packageStreams.AddRange(manager.DownloadZipComponentsPacks(updateComponents));
                }));
            }

            if (updateLayoutPacks.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    packageStreams.AddRange(manager.DownloadZipLayoutPacks(updateLayoutPacks));
                }));
            }

            if (updateApplications.Count > 0)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    packageStreams.AddRange(manager.DownloadZipAppsPacks(updateApplications));
                }));
            }

            // Each downloaded pack's metadata is checked for further dependencies. For example, if
            // A needs B and B needs C, this level downloads B, finds C here, and the recursive
            // call downloads C. The streams are kept open because the installing pass reads them
            // again.
            foreach (var packStream in packageStreams)
            {
                var zipPack = new ZipPack(packStream);
                var zipPackItems = zipPack.GetPackMetadata().Items;
                foreach (var item in zipPack.GetPackMetadata().Items)
                {
                    List<string> depCompToUpdate;
                    List<string> depAppmToUpdate;
                    needsCheckAgain |= CheckDependencyUpdate(item.Dependencies, out depCompToUpdate, out depAppmToUpdate);
                    // New names are appended to the caller's lists. The recursive call then walks
                    // those lists again, but allUpdates filters out every name except the new
                    // ones. Layout packs never gain names here, because dependencies name only
                    // components and applications.
                    AddCompponentsAndAppsForUpdate(componentsToUpdate, depCompToUpdate, applicationToUpdate, depAppmToUpdate, allUpdates);
                }
            }

            if (needsCheckAgain)
            {
                packageStreams.AddRange(GetDependencyStreams(
                    componentsToUpdate,
                    layoutPacksToUpdate ,
                    applicationToUpdate ,
                    allComponents, 
                    allLayoutPacks,
                    allApplications,
                    allUpdates
                ));
            }

            return packageStreams;
        }

        /// <summary>
        /// Removes only the metadata record for the given name and saves it; no files are touched.
        /// An unknown name does nothing.
        /// </summary>
        public void UninstallPack(string appId)
        {
            PackItem metadata = InstalledPacksMetadata.Items.FirstOrDefault(x => x.Name == appId);

            if (metadata == null)
            {
                return;
            }

            InstalledPacksMetadata.Items.Remove(metadata);

            SaveInstalledPacksMetadata();
        }

        /// <summary>
        /// Filters the installed records by their runtime item type; the same approach is used for
        /// applications and bundles below.
        /// </summary>
        public List<PackItem> GetInstalledComponents()
        {
            return InstalledPacksMetadata.Items.OfType<ComponentPackItem>().ToList<PackItem>();
        }

        public List<PackItem> GetInstalledApplications()
        {
            return InstalledPacksMetadata.Items.OfType<ApplicationPackItem>().ToList<PackItem>();
        }

        public List<PackItem> GetInstalledBundles()
        {
            return InstalledPacksMetadata.Items.OfType<BundlePackItem>().ToList<PackItem>();
        }

        /// <summary>
        /// Returns the live list, so changes made by a caller affect what is saved next.
        /// </summary>
        public List<InstalledLayoutPack> GetInstalledLayouts()
        {
            return InstalledLayoutPacks;
        }

        /// <summary>
        /// Rewrites the whole layout record from the in-memory list, creating the LayoutLibrary
        /// folder if needed. Each pack adds its own element under the LayoutPacks root.
        /// </summary>
        private void SaveToInstalledLayoutPacksInfoXml()
        {
            if (InstalledLayoutPacks == null)
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(InstalledLayoutPackFilePath));

            XmlDocument document = new XmlDocument();

            XmlDeclaration xmldecl = document.CreateXmlDeclaration("1.0", "UTF-8", null);
            document.AppendChild(xmldecl);

            XmlElement layoutPacksNode = document.CreateElement("LayoutPacks");
            document.AppendChild(layoutPacksNode);

            foreach (InstalledLayoutPack installedLayoutPack in InstalledLayoutPacks)
            {
                installedLayoutPack.TranslateToXml(document, layoutPacksNode);
            }

            // The finally block closes the writer even when writing throws, so the file handle is
            // released either way.
            XmlTextWriter writer = null;
            try
            {
                writer = new XmlTextWriter(InstalledLayoutPackFilePath, System.Text.Encoding.UTF8);
                writer.Formatting = Formatting.Indented;

                document.WriteTo(writer);
                writer.Flush();
            }

            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }

            }

        }

        /// <summary>
        /// Returns a success flag and restart arguments. The flag is false on cancel, login wait,
        /// permission abort, restart and unexpected errors. It is true when the installing pass
        /// completes, including after an IOException. The first pass only inspects items; nothing
        /// is installed until every stream has been checked and the dependencies have been fetched.
        /// </summary>
        private Tuple<bool, string> InstallPackageBackgroundWork(
            List<Stream> packageFileStreams, 
            bool suppressResultMessage,
            List<string> packNames,
            PackageInstallationWindow installationProgressWindow)
        {
            bool appDomainUnloaded = false;
            string commandLineArgsForRestart = "";
            if (packageFileStreams.Count == 0)
            {
                return new Tuple<bool, string>(false, commandLineArgsForRestart);
            }
            bool shouldCheckAgain = false;
            var componentsToUpdate = new List<string>();
            var layoutPacksToUpdate = new List<string>();
            var applicationToUpdate = new List<string>();
            // Reset for every run so the result dialog reflects only this request.
            AllPackItems = new List<PackItem>();

            var messageService = BWServiceLocator.Current.GetInstance<MessageService>();
            var totalPackCount = packageFileStreams.Count;
            var currentPack = 0;

            foreach (var packageFileStream in packageFileStreams)
            {
                currentPack++;
                var packItems = new ZipPack(packageFileStream).GetPackMetadata().Items;
                // Reassigned for each stream, so after the loop it holds only the last stream's
                // names. These names are the exclusion list for dependency merging and
                // downloading.
                packNames = packItems.Select(a => a.Name).ToList();
                foreach (var packItem in packItems)
                {
                    AllPackItems.Add(packItem);
                }
                // Once a handler reports an unloaded AppDomain, the next stream's items are still
                // recorded in AllPackItems, and then the loop stops.
                if (appDomainUnloaded)
                {
                    break;
                }

                var totalItemCount = packItems.Count;
                var currentItem = 0;
                foreach (var packItem in packItems)
                {
                    currentItem++;
                    // In the enterprise edition, applications and extensions need a valid login
                    // and matching access rights. The CustomLite app is always skipped. Items
                    // marked AlwaysInstall skip the rest of this pass, including the event and
                    // dependency check.
                    if (App.Instance.IsEnterpriseEdition)
                    {
                        if (packItem.Type == "Application" || packItem.Type == "Extension")
                        {
                            // Do not install the CustomLite primary app on enterprise edition
                            if (packItem.Name == ApplicationConstants.CUSTOM_LITE_APP_NAME)
                            {
                                continue;
                            }

                            if (App.Instance.UserAccountManager.IsValidToken())
                            {
                                bool userHasPermission =
                                    App.Instance.UserAccountManager.AccessRights.GetApps().Any(x => x == packItem.Name);
                                if (packItem.AlwaysInstall)
                                {
                                    continue;
                                }
                                // Without permission, an error is shown on the UI thread. A pack
                                // holding only this item aborts the whole run; otherwise only this
                                // item is skipped.
                                if (!userHasPermission)
                                {
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // When the app cache knows the product, its title is put
                                        // before the permission error, separated by a blank line.
                                        var errorMessage = AppCacheManager.Instance?.GetCache().FirstOrDefault(x => x.ProductId == packItem.Name) != null
                                            ? string.Format("{0}{1}{2}{3}",
                                                AppCacheManager.Instance.GetCache().FirstOrDefault(x => x.ProductId == packItem.Name).TitleString,
                                                Environment.NewLine, Environment.NewLine, Resources.Installation_UserDoesNotHavePermissionError)
                                            : Resources.Installation_UserDoesNotHavePermissionError;

                                        messageService.ShowError(Application.Current.MainWindow,
                                            errorMessage);
                                    }));
                                    if (packItems.Count == 1)
                                    {
                                        return new Tuple<bool, string>(false, commandLineArgsForRestart);
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                            else
                            {
                                // Without a valid token the run stops, and the login control is
                                // shown. FinishInstallationAfterLogIn restarts the install from
                                // the saved file path once the user logs in.
                                _installedPackPath = (packageFileStream as FileStream)?.Name;
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    App.Instance.MainShellWindow.loginControl.Visibility = Visibility.Visible;
                                    App.Instance.MainShellWindow.loginControl.LoggedIn += FinishInstallationAfterLogIn;
                                }));
                                return new Tuple<bool, string>(false, commandLineArgsForRestart);
                            }
                        }
                    }

                    var args = new InstallationEventArgs(packItem.Type, packItem.Name);
                    // True only for the final item of the final supplied stream. Dependency packs
                    // fetched later do not count.
                    args.IsLastItem = ((currentPack == totalPackCount) && (currentItem == totalItemCount));
                    var appids = packItem.GetAffectedAppIds();
                    args.AffectedApps = appids != null ? appids.ToArray() : null;

                    try
                    {
                        if (BeforeInstallation != null)
                        {
                            BeforeInstallation(this, args);
                        }
                    }
                    catch (AppDomainUnloadedException)
                    {
                        _log.Error($"App Domain {args.Name} was unloaded, restarting VELMENIX");
                        appDomainUnloaded = true;
                        break;
                    }

                    if (args.Canceled)
                    {
                        // Cancel disposes every stream, including ones not yet read, and returns
                        // empty arguments, so no restart follows.
                        packageFileStreams.ForEach(s => s.Dispose());
                        return new Tuple<bool, string>(false, string.Empty);
                    }
                    List<string> depCompToUpdate;
                    List<string> depAppmToUpdate;
                    // Results are ORed together, so one out-of-date dependency in any item
                    // triggers the download step.
                    shouldCheckAgain |= CheckDependencyUpdate(packItem.Dependencies, out depCompToUpdate, out depAppmToUpdate);
                    AddCompponentsAndAppsForUpdate(componentsToUpdate, depCompToUpdate, applicationToUpdate, depAppmToUpdate, packNames);
                }
            }
            if (shouldCheckAgain)
            {
                // Downloaded dependency streams are appended after the supplied ones, which
                // matters for the reversals below.
                packageFileStreams.AddRange(GetAdditionalDependencyPackStreams(componentsToUpdate, layoutPacksToUpdate, applicationToUpdate, packNames));
            }

            if (appDomainUnloaded)
            {
               
                // Reversing puts the appended dependency packs first. For example, [A, depB]
                // becomes [depB, A], so the restarted process receives dependencies before
                // dependents.
                packageFileStreams.Reverse();
                commandLineArgsForRestart = "-install:";
                foreach (var packFileStream in packageFileStreams)
                {
                    // Each stream is rewound and copied in full to a new GUID-named file in the
                    // temp folder. This needs every stream to support seeking.
                    var path = Path.GetTempPath() + Guid.NewGuid();
                    using (var memoryStream = new MemoryStream())
                    {
                        packFileStream.Seek(0, SeekOrigin.Begin);
                        packFileStream.CopyTo(memoryStream);
                        File.WriteAllBytes(path, memoryStream.ToArray());
                    }

                    // Produces -install: followed by each quoted path and a semicolon.
                    // InstallPackages hands this string to ForceRestart.
                    commandLineArgsForRestart += $"\"{path}\";";
                }

                return new Tuple<bool, string>(false, commandLineArgsForRestart);
            }

            var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
            var appSettings = BWServiceLocator.Current.GetInstance<AppSettingsManager>();

            NotifyInstallationStarted();
        
            try
            {
                var installationResults = new List<InstallationResult>();
                List<PackItem> bundleList = null;
                // Same reversal as on the restart path, in place on the caller's list, so
                // dependency packs are installed before the packs that need them.
                packageFileStreams.Reverse();
                foreach (var packageFileStream in packageFileStreams)
                {
                    
                    // Each pack is disposed after its items are handled; the streams themselves
                    // are disposed again after the loop.
                    using (var pack = new ZipPack(packageFileStream))
                    {
                        IEnumerable<string> authorizedApps = null;
                        List<PackItem> packItemList = pack.GetPackMetadata().Items;

                        //Here we get all the packItems so we can get the bundle if there is any
                        bool packsContainsBundle = packItemList.Where(a => a.Type == "Bundle").Any();
                        // The installed bundle records are loaded once, the first time any stream
                        // contains a bundle item.
                        if (packsContainsBundle && bundleList == null)
                        {
                            bundleList = GetInstalledBundles();
                        }
                        // Tracked per stream, so only repeated names within one pack are skipped.
                        var installedNames = new List<string>();
                        foreach (var packItem in packItemList)
                        {

                            //This is to avoid duplicate installs
                            if (installedNames.Contains(packItem.Name))
                            {
                                continue;
                            }
                            installedNames.Add(packItem.Name);

                            if (App.Instance.IsEnterpriseEdition)
                            {
                                if (packItem.Type == "Application" || packItem.Type == "Extension")
                                {
                                    // Do not install the CustomLite primary app on enterprise edition
                                    if (packItem.Name == ApplicationConstants.CUSTOM_LITE_APP_NAME)
                                    {
                                        continue;
                                    }

                                    // The access list is fetched once per stream. Without a valid
                                    // token at this point the item is not filtered here.
                                    if (App.Instance.UserAccountManager.IsValidToken())
                                    {
                                        if (authorizedApps == null)
                                        {
                                            authorizedApps = App.Instance.UserAccountManager.AccessRights.GetApps();
                                        }
                                        bool userHasPermission = authorizedApps.Any(x => x == packItem.Name);
                                        if (!packItem.AlwaysInstall && !userHasPermission)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                            //Check product in the settings list of manually removed products
                            if (appSettings.ManuallyRemovedProducts.Contains(packItem.Name))
                            {
                                if (packsContainsBundle)
                                {
                                    //Get the bundle name so we can check the installed bundles
                                    var installingBundle = packItemList.Where(a => a.Type == "Bundle").FirstOrDefault();

                                    //Check if the new bundle is installed, then cancel uninstalling and installing the products
                                    var installedBundle = bundleList.Any(x => x.Name == installingBundle.Name);
                                    if (installedBundle)
                                        continue;

                                    //If theres has been an update to a bundle, we need to uninstall and install
                                }
                                else
                                {
                                    //Remove the products from the local settings of manually uninstalled products
                                    var settings = appSettings.ManuallyRemovedProducts.ToList();
                                    settings.Remove(packItem.Name);
                                    appSettings.ManuallyRemovedProducts = settings;
                                    appSettings.SaveToStorage();
                                }
                            }

                            // The Ghs status message is set before and cleared after installing,
                            // through the progress window's dispatcher.
                            if (packItem.Name == "Ghs")
                            {
                                installationProgressWindow.Dispatcher.Invoke(new Action(() =>
                                {
                                    installationProgressWindow.SetGhsInstallMessage();
                                }));
                            }
                            var result = InstallPackItem(pack, packItem);
                            installationResults.Add(result);
                            if (packItem.Name == "Ghs")
                            {
                                installationProgressWindow.Dispatcher.Invoke(new Action(() =>
                                {
                                    installationProgressWindow.UnsetGhsInstallMessage();
                                }));
                            }

                            // The layout install event is tracked whatever result InstallPackItem
                            // returned.
                            if (packItem.Type == "Layout")
                            {
                                BWServiceLocator.Current.GetAnalyticsService().TrackEvent("Install layout pack", packItem.Name);

                             }

                        }

                    }
                }

                // All Succeeded gives Succeeded, and all NotRequired gives NotRequired. Any Failed
                // gives Failed. Any other mix gives PartiallySucceeded, so [Succeeded,
                // NotRequired] counts as partial. An empty list satisfies the first All and gives
                // Succeeded.
                if (installationResults.All(r => r == InstallationResult.Succeeded))
                {
                    _installationResult = InstallationResult.Succeeded;
                }
                else if (installationResults.All(r => r == InstallationResult.NotRequired))
                {
                    _installationResult = InstallationResult.NotRequired;
                }
                else if (installationResults.Any(r => r == InstallationResult.Failed))
                {
                    _installationResult = InstallationResult.Failed;
                }
                else
                {
                    _installationResult = InstallationResult.PartiallySucceeded;
                }

                packageFileStreams.ForEach(s => s.Dispose());
                
                NotifyInstallationCompleted();


            }
            catch (IOException ex)
            {
                _installationResult = InstallationResult.AccessDenied;
                _log.Error(ex.Message, ex);
                analyticsService.TrackExceptionWithInfo(ex.Message, ex);
            }
            catch (LabelMarkNotInstalledException ex)
            {
                suppressResultMessage = true;
                _log.Error(ex.Message, ex);
                analyticsService.TrackExceptionWithInfo(ex.Message, ex);
                return new Tuple<bool, string>(false, commandLineArgsForRestart);
            }
            catch (Exception ex)
            {
                _installationResult = InstallationResult.Failed;
                _log.Error(ex.Message, ex);
                analyticsService.TrackExceptionWithInfo(ex.Message, ex);
                return new Tuple<bool, string>(false, commandLineArgsForRestart);
            }
            return new Tuple<bool, string>(true, commandLineArgsForRestart);
        }

        /// <summary>
        /// Looks up the installed record in the layout list or the pack metadata. If the installed
        /// version is equal or newer, nothing happens: installed 1.2 against 1.2 gives NotRequired,
        /// while 1.3 goes ahead. On success or partial success the record is replaced and the file
        /// rewritten straight away.
        /// </summary>
        private InstallationResult InstallPackItem(PackBase pack, PackItem item)
        {


            PackItem installedEntry = null;

            var isLayoutPack = item.Type == "Layout";

            if (isLayoutPack)
            {
                installedEntry =
                    LayoutPackItem.FromInstalledLayoutPack(InstalledLayoutPacks.FirstOrDefault(x => x.LayoutPackId == item.Name));
            }
            else
            {
                installedEntry = InstalledPacksMetadata.Items.FirstOrDefault(x => x.Name == item.Name);
            }

            if (installedEntry != null && item.Version <= installedEntry.Version)
            {
                return InstallationResult.NotRequired;
            }

            // Updating an existing MonitoringEngine install marks the run as needing a restart; a
            // first install does not.
            if (item.Name == "MonitoringEngine" && installedEntry != null)
            {
                _isNeedRestart = true;
            }

            InstallationResult installationResult = CreateBackupsAndInstall(installedEntry, item, pack, isLayoutPack);

            // A failed install keeps the recorded entry as it was, so no later save records the
            // failed item as installed.
            if (installationResult == InstallationResult.Failed)
            {
                return installationResult;
            }

            // Any older record with the same name is removed first, so the metadata holds one
            // entry per name.
            if (!isLayoutPack)
            {
                var existing = InstalledPacksMetadata.Items.FirstOrDefault(x => x.Name == item.Name);
                if (existing != null)
                {
                    InstalledPacksMetadata.Items.Remove(existing);
                }

                // The new item replaces the recorded one and is written to disk.
                InstalledPacksMetadata.Items.Add(item);
                SaveInstalledPacksMetadata();

            }
            else
            {
                // Layout packs are stored as InstalledLayoutPack entries and saved to the layout
                // record instead.
                var existing = InstalledLayoutPacks.FirstOrDefault(x => x.LayoutPackId == item.Name);
                if (existing != null)
                {
                    InstalledLayoutPacks.Remove(existing);
                }

                InstalledLayoutPacks.Add(LayoutPackItem.ToInstalledLayoutPack((LayoutPackItem)item));
                SaveToInstalledLayoutPacksInfoXml();
            }
            return installationResult;
        }

        /// <summary>
        /// Returns the installer's result. With no installer it returns PartiallySucceeded without
        /// installing. For an update, the existing files are first copied to new GUID-named temp
        /// folders. If the installer reports Failed, they are copied back with overwrite on. Files
        /// the failed install added and that are absent from the backup are not removed.
        /// </summary>
        private InstallationResult CreateBackupsAndInstall(PackItem installedItem, PackItem item, PackBase pack, bool installingLayoutPack)
        {
            InstallationType installationType = installedItem == null ? InstallationType.New : InstallationType.Update;

            IInstaller installer = item.GetInstaller(ProductEnvironment);

            string uiTemp = Path.GetTempPath() + Guid.NewGuid().ToString();
            string binTemp = Path.GetTempPath() + Guid.NewGuid().ToString();
            // When there is no installed item these paths end in a bare separator. They are used
            // only when an installed item exists.
            string appUi = ProductEnvironment.AddinsDataPath + "\\" + installedItem?.Name;
            string appBin = ProductEnvironment.AddinsBinariesPath + "\\" + installedItem?.Name;

            string layoutLibraryTemp = Path.GetTempPath() + Guid.NewGuid().ToString();
            string layoutLibraryPath = Path.Combine(ProductEnvironment.SharedComponentsPath, "LayoutLibrary");

            // The application backup needs both its UI and binaries folders to exist. If either is
            // missing, nothing is backed up, and a later failure cannot be restored.
            if (installedItem != null && Directory.Exists(appUi) && Directory.Exists(appBin) && !installingLayoutPack)
            {
                DirectoryCopy(appUi, uiTemp, true, false);
                DirectoryCopy(appBin, binTemp, true, false);
            }
            else if (installedItem != null & installingLayoutPack && Directory.Exists(layoutLibraryPath))
            {
                DirectoryCopy(layoutLibraryPath, layoutLibraryTemp, true, false);
            }

            if (installer == null)
            {
                return InstallationResult.PartiallySucceeded;
            }

            InstallationResult result = installer.Install(pack, item.Name, item.Entry, installationType);
            if (result == InstallationResult.Failed && installedItem != null)
            {
                if (!installingLayoutPack && Directory.Exists(uiTemp) && Directory.Exists(binTemp))
                {
                    DirectoryCopy(uiTemp, appUi, true, true);
                    DirectoryCopy(binTemp, appBin, true, true);
                    return result;
                }
                else if (installingLayoutPack && Directory.Exists(layoutLibraryTemp))
                {
                    DirectoryCopy(layoutLibraryTemp, layoutLibraryPath, true, true);
                }
            }

            return result;
        }

        /// <summary>
        /// Copies files level by level and recurses into subfolders when asked. It throws
        /// DirectoryNotFoundException when the source is missing. With overwrite false, an existing
        /// destination file makes FileInfo.CopyTo throw IOException; backups go to fresh folders,
        /// and restores pass true. Destination files absent from the source are left in place.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs,
             bool overwrite = false)
        {
            var dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                var temppath = Path.Combine(destDirName, file.Name);
                file.CopyTo(temppath, overwrite);
            }

            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    var temppath = Path.Combine(destDirName, subdir.Name);
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs, overwrite);
                }
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file, so the saved file always matches the
        /// in-memory record exactly.
        /// </summary>
        private void SaveInstalledPacksMetadata()
        {
            if (!Directory.Exists(ProductEnvironment.AddinsCommonDataPath))
            {
                Directory.CreateDirectory(ProductEnvironment.AddinsCommonDataPath);
            }

            using (Stream metadataStream = File.Open(InstalledPacksMetadataFilePath, FileMode.Create))
            {
                PackMetadata.Save(InstalledPacksMetadata, metadataStream);
            }
        }

        /// <summary>
        /// Succeeded and any value not listed here fall through to the success message with result
        /// set to true.
        /// </summary>
        private string GetInstallResultMessage(out bool result)
        {
            if (_installationResult == InstallationResult.PartiallySucceeded)
            {
                result = true;
                return Resources.MainShell_PackageInstallation_InstallPartiallySucceededMessage;
            }
            else if (_installationResult == InstallationResult.NotRequired)
            {
                result = true;
                return Resources.MainShell_PackageInstallation_InstallNotRequiredMessage;
            }
            else if (_installationResult == InstallationResult.AccessDenied)
            {
                result = false;
                return Resources.MainShell_PackageInstallation_InstallAccessDeniedMessage;
            }
            else if (_installationResult == InstallationResult.Failed)
            {
                result = false;
                return Resources.MainShell_PackageInstallation_InstallFailureMessage;
            }

            result = true;
            return Resources.MainShell_PackageInstallation_InstallSucceededMessage;
        }

        /// <summary>
        /// Failed and AccessDenied get the Hand icon; every other result gets Asterisk.
        /// </summary>
        private MessageBoxImage GetInstallResultIcon()
        {
            return _installationResult == InstallationResult.AccessDenied || _installationResult == InstallationResult.Failed ? MessageBoxImage.Hand : MessageBoxImage.Asterisk;
        }

        /// <summary>
        /// Does nothing when no handler is attached; InstallationCompleted below is raised the same
        /// way.
        /// </summary>
        private void NotifyInstallationStarted()
        {
            if (InstallationStarted == null)
            {
                return;
            }

            InstallationStarted(this, new EventArgs());
        }

        private void NotifyInstallationCompleted()
        {
            if (InstallationCompleted == null)
            {
                return;
            }

            InstallationCompleted(this, new EventArgs());
        }

        /// <summary>
        /// Unsubscribing first means one login triggers one retry. The retry uses default message
        /// handling, and a null saved path, from a non-file stream, does nothing.
        /// </summary>
        private void FinishInstallationAfterLogIn(object sender, EventArgs e)
        {
            App.Instance.MainShellWindow.loginControl.LoggedIn -= FinishInstallationAfterLogIn;
            if (_installedPackPath == null)
            {
                return;
            }
            InstallPackageFromFileSystem(_installedPackPath);
        }
    }
}
