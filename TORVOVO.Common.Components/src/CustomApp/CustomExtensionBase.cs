/*
 * Hosts label editors as tabs in a workspace and moves the user between this application and a
 * parent application or other extensions. A parent calls InitializeWithEditingContext with a
 * property dictionary. That rebuilds each label editor from serialized design bytes, shows the
 * parent's UI snapshot behind the live control, and plays an opening animation once layout has
 * run. Navigating out reverses the path: it captures each editor's editing context and a
 * screenshot, hands them to the target application's service, and closes every tab on success.
 * Dependency-injection bindings for the parts databases, capabilities and this instance are
 * registered in the Ninject service locator when the service locator is initialised.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using CommonServiceLocator.NinjectAdapter;
using log4net;
using log4net.Config;
using Microsoft.Xaml.Behaviors.Layout;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Common.FrameworkExtensions;
using TORVOVO.Common.UserDialog;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Packages;
using TORVOVO.Core.Services;
using TORVOVO.CustomApp;
using TORVOVO.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;
using TORVOVO.ShellAppCommunication.AddInView.V4;
using Ninject;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using PrintEngine.UI.Common.Utils;
using Environment = TORVOVO.Core.Application.ApplicationEnvironment;

namespace TORVOVO.Common.Components.CustomApp
{
    /// <summary>
    /// Derived classes supply the editor factory, the root control and the workspace service;
    /// everything else here coordinates tabs, navigation and transition imagery around them.
    /// </summary>
    public abstract class CustomExtensionBase : ApplicationBaseWithErrorHandling
    {
        public abstract LabelEditorBase CreateLabelEditor(LabelDesignFile labelDesignFile, EditorContext editorContext);
        protected abstract UIElement CreateMainControl();
        protected abstract IWorkspaceService GetWorkspaceService();

        #region Ctors

        /// <summary>
        /// Fallback parent id used by ParentApplicationId when the incoming context names no
        /// parent.
        /// </summary>
        private const string CustomAppId = "Custom";

        protected CustomExtensionBase(Type type, string applicationId)
            : base(type, applicationId)
        {
        }

        #endregion

        /// <summary>
        /// Shows the parent application's last UI snapshot while this application loads; hidden
        /// again when the opening animation completes.
        /// </summary>
        private Image _backgroundImage;
        /// <summary>
        /// Holds a screenshot of only the animated regions, which the show storyboard animates over
        /// the live control.
        /// </summary>
        private Image _animatedImage;

        /// <summary>
        /// A fixed file name under the user's temp folder, so every outgoing navigation overwrites
        /// the same screenshot file.
        /// </summary>
        private readonly string _screenshotFilePath = Path.GetTempPath() + "38A4F948ED494EB2A06FA963A39E2D16.png";

        private IWorkspaceService _workspaceService;

        /// <summary>
        /// Cached wrapper returned by MainWindow; once set it is never rebuilt.
        /// </summary>
        private FrameworkElement _mainWindow;

        public override FrameworkElement MainWindow
        {
            // Builds the wrapper once: a Grid whose later children draw on top, so the two
            // collapsed images can cover MainControl when made visible.
            get
            {
                if (_mainWindow != null)
                    return _mainWindow;

                if (MainControl == null)
                {
                    // MainControl is created and given its command bindings only here, so it stays
                    // null until MainWindow is first read.
                    MainControl = CreateMainControl();
                    InitializeMainControl(MainControl);
                }
                var grid = new Grid();
                _backgroundImage = new Image { Visibility = Visibility.Collapsed };
                _animatedImage = new Image { Visibility = Visibility.Collapsed };
                grid.Children.Add(MainControl);
                grid.Children.Add(_backgroundImage);
                grid.Children.Add(_animatedImage);

                _mainWindow = new UserControl()
                {
                    Content = grid
                };
                // Forces a layout pass so the wrapper has a size before anything screenshots it.
                _mainWindow.UpdateLayout();
                return _mainWindow;
            }
        }

        public UIElement MainControl { get; private set; }

        /// <summary>
        /// Counts workspace tabs; reading it creates the workspace service if needed.
        /// </summary>
        public int OpenedFilesCount => WorkspaceService.Items.Count();

        protected IReadOnlyList<AppModelExtended> ProposedExtras { get; private set; }
        /// <summary>
        /// Filled by BuildLabelEditorExtensionsAndExtras; null until InitializeWithEditingContext
        /// has run.
        /// </summary>
        public IReadOnlyList<AppModelExtended> InstalledExtras { get; private set; }

        /// <summary>
        /// Container for help file entry in dervied classes
        /// </summary>
        protected virtual string HelpChmFilePattern => string.Empty;

        /// <summary>
        /// Lazily asks the derived class for the service once and caches it in _workspaceService.
        /// </summary>
        protected IWorkspaceService WorkspaceService
        {
            get
            {
                if (_workspaceService == null)
                    _workspaceService = GetWorkspaceService();

                return _workspaceService;
            }
        }

        protected ApplicationContext SourceAppContext { get; private set; }

        /// <summary>
        /// Name of the service contract that this application and its peers expose; it defaults to
        /// the custom extension service when the parent gave none. Reading it before
        /// SourceAppContext is set throws.
        /// </summary>
        protected string ParentApplicationExtensionService => SourceAppContext.ParentApplicationExtensionService ?? "IApplicationCustomExtensionService";

        protected string ParentApplicationId => SourceAppContext.ParentApplicationId ?? CustomAppId;
        
        /// <summary>
        /// Entry point a parent calls to hand over its editors. Returns false without loading
        /// anything when tabs are already open, so an existing session is never replaced.
        /// </summary>
        public virtual bool InitializeWithEditingContext(Dictionary<string, object> sourceEditingContext)
        {
            // Navigate to this
            Host.GetIApplicationManagementService().NavigateToApplication(this.Id);

            if (WorkspaceService.Items.Count() > 0)
                return false;

            // Every later step reads from SourceAppContext, so it must be set before the
            // background image and editors are built.
            SourceAppContext = new ApplicationContext(sourceEditingContext);

            //// Pre-load the UI background
            _backgroundImage.Source = TransitionAnimationHelper.DecodePNGImage(SourceAppContext.LastUserInterfaceSnapshot);
            _backgroundImage.Visibility = Visibility.Visible;

            // Build the ExtensionsAndExtras menus
            BuildLabelEditorExtensionsAndExtras();

            // Handle the editing contexts
            LoadEditorContexts(SourceAppContext);

            return true;
        }

        /// <summary>
        /// Exposes this application's two extension services by name; each request builds a fresh
        /// wrapper around this instance, and any other name falls through to the base class.
        /// </summary>
        public override object GetService(string serviceName)
        {
            if (serviceName == "IApplicationCustomExtensionService")
                return GetCustomExtensionService();
            if (serviceName == "IApplicationFileService")
                return GetFileService();

            return base.GetService(serviceName);
        }

        protected virtual IApplicationFileService GetFileService()
        {
            return new ExtensionFileService(this);
        }

        protected virtual IApplicationCustomExtensionService GetCustomExtensionService()
        {
            return new ExtensionApplicationCustomExtensionService(this);
        }
        public override void Initialize(IHost host)
        {
            base.Initialize(host);
            ConfigureLogging();
        }

        /// <summary>
        /// Compares paths ignoring case, so "C:\A.lbl" and "c:\a.lbl" count as the same file; tabs
        /// whose content is not a LabelEditorBase are ignored.
        /// </summary>
        public virtual bool IsFileOpened(string filePath)
        {
            return WorkspaceService.Items.Select(x => x.Content).OfType<LabelEditorBase>().Where(
                x => string.Equals(x.LabelFile.FilePath, filePath, StringComparison.OrdinalIgnoreCase)).Any();
        }

        /// <summary>
        /// An already open file is reselected rather than opened twice; either way the host's
        /// recent-file list is updated with the parent application's id. Failures from opening the
        /// file propagate to the caller.
        /// </summary>
        public virtual bool OpenFile(string filePath)
        {
            var hostFileService = Host.GetHostFileService();

            if (this.IsFileOpened(filePath))
            {
                foreach (var item in WorkspaceService.Items)
                {
                    if (item.Content is LabelEditorBase editor)
                    {
                        var labelFile = editor.LabelFile;
                        if (string.Equals(labelFile.FilePath, filePath, StringComparison.OrdinalIgnoreCase))
                        {
                            hostFileService.UpdateRecentFile(ParentApplicationId, labelFile.FilePath, labelFile.Name);
                            WorkspaceService.SelectedItem = item;

                            return true;
                        }
                    }
                }
            }

            // Reached only when no tab holds this path; the new editor gets no editor context,
            // unlike editors created from a parent's context.
            var newLabelFile = new LabelDesignFile(false);

            newLabelFile.Open(filePath);

            var newEditor = this.CreateLabelEditor(newLabelFile, null);
            newEditor.Name = newLabelFile.Name;

            var newItem = WorkspaceService.Add(newEditor);
            WorkspaceService.SelectedItem = newItem;

            hostFileService.UpdateRecentFile(ParentApplicationId, newLabelFile.FilePath, newLabelFile.Name);

            return true;
        }

        /// <summary>
        /// Unlike the path overload, this never checks for a duplicate tab, because a stream
        /// carries no path to compare.
        /// </summary>
        public bool OpenFile(Stream stream)
        {
            var newLabelFile = new LabelDesignFile(false);

            newLabelFile.Open(stream);

            // A stream-loaded design may have no name, so one is generated from the workspace
            // contents and whether the design is a template.
            if (string.IsNullOrEmpty(newLabelFile.Name))
                newLabelFile.Name = GeneratingNewLabelName.Generate(WorkspaceService, newLabelFile.IsTemplate);

            var newEditor = this.CreateLabelEditor(newLabelFile, null);

            var newItem = WorkspaceService.Add(newEditor);
            WorkspaceService.SelectedItem = newItem;

            Host.GetHostFileService().UpdateRecentFile(ParentApplicationId, newLabelFile.FilePath, newLabelFile.Name);

            return true;
        }

        /// <summary>
        /// Merges the selected shapes from all incoming editor contexts; when two contexts list the
        /// same Guid, the first one's label number is kept.
        /// </summary>
        public Dictionary<Guid, int> GetInitialSelectedItems()
        {
            var itemsToSelect = new Dictionary<Guid, int>();

            // Refresh the selected shapes
            foreach (var editorContext in this.SourceAppContext.GetEditorContexts())
            {
                foreach (var selectedItem in editorContext.SelectedItems)
                {
                    if (!itemsToSelect.ContainsKey(selectedItem.Key))
                        itemsToSelect.Add(selectedItem.Key, selectedItem.Value);
                }
            }

            return itemsToSelect;
        }

        /// <summary>
        /// Replaces the current tab's shape selection with the given Guid to label-number pairs;
        /// does nothing when no tab is selected. A selected tab whose content is not a
        /// LabelEditorBase makes the cast throw.
        /// </summary>
        public void SelectedItems(Dictionary<Guid, int> selectedItems)
        {
            var selItem = WorkspaceService.SelectedItem?.Content;
            if (selItem != null)
            {
                var editor = (LabelEditorBase)selItem;
                var surface = editor.EditorControl.EditorSurface;
                surface.DeselectAllShapes();

                foreach (var item in selectedItems)
                    surface.SelectShapeOnLabel(item.Key, item.Value);
            }
        }

        protected override void ServiceLocatorInit()
        {
            base.ServiceLocatorInit();

            //// Register some custom instances - for the services etc
            var locator = (NinjectServiceLocator)TORVOVO.Core.BWServiceLocator.Current;

            InitNinjectLocator(locator);
        }

        protected virtual void InitNinjectLocator(NinjectServiceLocator locator)
        {
            // Builds the parts database factory from two XML files in the shared parts folder and
            // an optimized database file in the data folder.
            var dbFactory = new PartsDBFactory(
                System.IO.Path.Combine(Environment.SharedPartsComponentPath, "SyranexMWParts.xml"), 
                System.IO.Path.Combine(Environment.DataPath, PrintEngine.LabelPartsDB.PartsDatabase.DefaultOptimizedPartsDbFilename),
                System.IO.Path.Combine(Environment.SharedPartsComponentPath, "CustomParts.xml"));
            // The label-lengths database is loaded eagerly here, while the parts databases are
            // read from the factory each time they are resolved.
            var labelLengthsDb = new LabelLengthsDatabase();
            labelLengthsDb.Load(System.IO.Path.Combine(Environment.SharedPartsComponentPath, "PrinterLengthInfoDB.xml"));

            locator.Kernel.Bind<PrintEngine.LabelPartsDB.PartsDatabase>().ToMethod(x => dbFactory.PartsDB);
            locator.Kernel.Bind<PrintEngine.LabelPartsDB.MetaPartsDatabase>().ToMethod(x => dbFactory.MetaDB);
            locator.Kernel.Bind<PrintEngine.LabelPartsDB.DefaultPrinterPartAdjustmentsDatabase>().ToMethod(x => dbFactory.DefaultPPAdjustmentsDatabase);
            locator.Kernel.Bind<PrintEngine.LabelPartsDB.LabelLengthsDatabase>().ToConstant(labelLengthsDb);

            // Bound with ToMethod, so capabilities are recomputed on every resolution from the
            // current SourceAppContext; resolving before InitializeWithEditingContext fails.
            locator.Kernel.Bind<ParentApplicatonCapabilities>().ToMethod(x => CreateParentApplicationCapabilities());
            // Registers this instance under both the base type and this type so either can be
            // injected.
            locator.Kernel.Bind<ApplicationBase>().ToConstant(this);
            locator.Kernel.Bind<CustomExtensionBase>().ToConstant(this);

            var messageService = new MessageService(ApplicationInfo.Title, Host.MainWindowHandle);
            locator.Kernel.Bind<MessageService>().ToConstant(messageService);
        }

        /// <summary>
        /// A print-station parent gets only save support, and only when it explicitly reports it
        /// can save template files; a null or false flag means no save. Any other parent gets all
        /// three capabilities.
        /// </summary>
        protected virtual ParentApplicatonCapabilities CreateParentApplicationCapabilities()
        {
            if (this.ParentApplicationExtensionService == "IApplicationPrintStationExtensionService")
            {
                var supportSave = false;
                if (this.SourceAppContext.CanParentAppSaveTemplateFiles.HasValue)
                {
                    if (this.SourceAppContext.CanParentAppSaveTemplateFiles.Value)
                        supportSave = true;
                }

                return new ParentApplicatonCapabilities(supportSave, false, false);
            }

            return new ParentApplicatonCapabilities(true, true, true);
        }
        protected virtual void ConfigureLogging()
        {
            // Set before Configure so the log4net XML configuration can use the logsFolder
            // property in its file paths.
            GlobalContext.Properties["logsFolder"] = Environment.LogsPath;
            XmlConfigurator.Configure();
        }

        /// <summary>
        /// Add base command bindings for this plugin
        /// </summary>
        /// <param name="root"></param>
        protected virtual void InitializeMainControl(UIElement root)
        {
            // Home and help
            root.CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseHome,
                (s, e) =>
                {
                    // Going home closes this application.
                    NavigateHome();
                }));
            root.CommandBindings.Add(new CommandBinding(ApplicationCommands.Help,
                (s, e) =>
                {
                    NavigateHelp();
                }));

            // Navigation commands
            root.CommandBindings.Add(new CommandBinding(ExtensionCommonCommands.NavigateToCustom,
                (s, e) =>
                {
                    // Returns to whichever application launched this one, carrying the current
                    // editors along.
                    NavigateToParentApplication();
                }));

            root.CommandBindings.Add(new CommandBinding(ExtrasToolbarControl.NavigateTo,
                (s, e) =>
                {
                    // The command parameter must be an AppModel, otherwise the cast throws.
                    NavigateToExtension((AppModel)e.Parameter);
                }));

            root.CommandBindings.Add(new CommandBinding(DataBoundObjectIndicatorControl.DataBoundObjectAction,
                (s, e) =>
                {
                    NavigateToExtentionEditDataBoundedObject((string)e.Parameter);
                }));

            // File commands
            root.CommandBindings.Add(new CommandBinding(MenuCommands.Save, (s, e) => { this.Save(); }));
            // Editors can also raise a routed save event, which ends in the same Save as the menu
            // command.
            root.AddHandler(CustomExtensionLabelEditorBase.SaveLabelEvent, new EventHandler<SaveLabelEventArgs>((s, e) => { Save(); }));
            // Gestures are added to the shared command objects, so Ctrl+S and Ctrl+P work anywhere
            // the bindings apply.
            MenuCommands.Save.InputGestures.Add(new KeyGesture(Key.S, ModifierKeys.Control));

            root.CommandBindings.Add(new CommandBinding(MenuCommands.Print, (s, e) => { Print(); }));
            MenuCommands.Print.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Control));
        }

        /// <summary>
        /// Walks the editor's visual tree and collects every element flagged with the
        /// ExtensionAnimation IsAnimated attached property; these are the regions captured
        /// separately for the transition.
        /// </summary>
        protected virtual IEnumerable<UIElement> GetNavigationAnimatedUIElements(LabelEditorBase labelEditor)
        {
            var result = new List<UIElement>();

            VisualUtils.TraverseTreeOfChildren<UIElement>(labelEditor, child =>
            {
                if (ExtensionAnimation.GetIsAnimated(child))
                    result.Add(child);
            });

            return result;
        }

        protected virtual void NavigateHome()
        {
            CloseApplication();
        }

        /// <summary>
        /// Does nothing when no help pattern is set. The pattern is a prefix, so a pattern of
        /// "Help_" gives a default file "Help_en-US.chm", and the helper picks the file for the
        /// current help culture. Any failure is only logged at debug level, so help never breaks
        /// the editor.
        /// </summary>
        protected virtual void NavigateHelp()
        {
            var presetLocation = HelpChmFilePattern;

            if (string.IsNullOrEmpty(presetLocation) == false)
            {
                try
                {
                    var defaultFileName = presetLocation + "en-US.chm";
                    var selectedFile = string.Empty;
                    var filename =
                        ChmRunHelper.GetHelpFilePath(presetLocation, defaultFileName,
                            Environment.CurrentCultureForHelp, out selectedFile);
                    ChmRunHelper.ViewChmHelp(filename, null);

                    var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
                    analyticsService?.TrackEvent("Help opened", selectedFile);
                }
                catch (Exception ex)
                {
                    var logger = BWServiceLocator.Current.GetLogger<CustomExtensionBase>();
                    logger?.Debug(ex);
                }
            }
        }

        protected virtual void NavigateToParentApplication()
        {
            NavigateToAddinOrExtension(ParentApplicationId);
        }

        /// <summary>
        /// Only an installed extension that is not the current one is navigated to; clicking the
        /// active or uninstalled entry does nothing.
        /// </summary>
        protected virtual void NavigateToExtension(AppModel appModel)
        {
            if (!appModel.IsActive && appModel.Installed)
                NavigateToAddinOrExtension(appModel.Id);
        }

        protected virtual void NavigateToExtentionEditDataBoundedObject(string appId)
        {
            // The parent application is allowed even though it never appears in InstalledExtras;
            // for other ids the extension must be installed and not active. The target is told to
            // run "EditLinkedObjects".
            var app = InstalledExtras.FirstOrDefault(model => model.Id == appId);
            if ((app != null && !app.IsActive && app.Installed) || appId == ParentApplicationId)
                NavigateToAddinOrExtension(appId, "EditLinkedObjects");
        }

        /// <summary>
        /// A file that already lives on disk is saved in place, with the lock released around the
        /// write and restored after. Otherwise saving is delegated to the parent with the "Save"
        /// command, but only when the parent supports saving.
        /// </summary>
        protected virtual void Save()
        {
            LabelEditorBase currentEditor = null;

            if (WorkspaceService.SelectedItem != null)
                currentEditor = (LabelEditorBase)WorkspaceService.SelectedItem.Content;

            // With no selected tab, currentEditor stays null and the request goes to the parent,
            // subject to the same capability check.
            if (currentEditor != null && currentEditor.LabelFile.IsStored)
            {
                currentEditor.UnLockFile();
                currentEditor.LabelFile.Save(currentEditor.LabelFile.FilePath);
                currentEditor.LockFile();
                currentEditor.IsModified = false;
            }
            else if (BWServiceLocator.Current.GetInstance<ParentApplicatonCapabilities>().SupportSaveOperation)
                NavigateToAddinOrExtension(ParentApplicationId, "Save");
        }

        protected virtual void Print()
        {
            // Printing is always delegated to the parent application.
            NavigateToAddinOrExtension(ParentApplicationId, "Print");
        }

        protected override bool CanClose()
        {
            // Every tab must agree to close; the base result is not consulted, so the answer
            // depends only on the tabs.
            if (WorkspaceService.Items.All(i => i.CanClose()))
            {
                base.CanClose();
                return true;
            }

            return false;
        }
        protected override bool Close()
        {
            // Tabs are closed first, and the base close runs only if none of them refused.
            var result = CloseAllTabs();
            if (result)
                base.Close();

            return result;
        }
        /// <summary>
        /// Load editor contexts passed in which could be more than one
        /// </summary>
        /// <param name="applicationContext"></param>
        protected virtual void LoadEditorContexts(ApplicationContext applicationContext)
        {
            // Reads the contexts from SourceAppContext. Each context's design bytes are loaded
            // through a stream, which gives no path, so the file path is copied from the context
            // afterwards.
            foreach (var editorContext in SourceAppContext.GetEditorContexts())
            {
                using (var stream = new MemoryStream(editorContext.LabelDesignFile))
                {
                    var labelFile = new LabelDesignFile(false);
                    labelFile.Open(stream);
                    labelFile.FilePath = editorContext.FilePath;

                    // Create the editor 
                    var currentEditor = CreateLabelEditor(labelFile, editorContext);
                    WorkspaceService.Add(currentEditor);
                    currentEditor.Name = editorContext.FileName;

                    // Designs holding any zone container switch the surface to line mode before
                    // the editing context is applied.
                    if (CheckIfInLineMode(labelFile.UDFDesign))
                        currentEditor.EditorControl.EditorSurface.IsLineMode = true;

                    // Load the editor context - this needs to be after the editor is loaded
                    currentEditor.LoadEditingContext(editorContext);
                    // Surfaces are rebuilt after the editing context so they reflect its state.
                    currentEditor.EditorControl.EditorSurface.RecreateLabelSurfaces();
                }
            }

            // Select the selected index 
            WorkspaceService.SetSelectedIndex(SourceAppContext.SelectedEditorIndex);
            // From now on, closing the last tab sends the user back to the parent application.
            WorkspaceService.LastItemClosed += OnLastWorkspaceTabClosed;

            // OnLayoutUpdated unsubscribes itself, so the opening animation starts once after the
            // first layout pass triggered here.
            MainControl.LayoutUpdated += OnLayoutUpdated;
            MainControl.UpdateLayout();

            // Needs a selected tab; with no editor contexts there is none and this line throws.
            var selectedEditor = ((LabelEditorBase)this.WorkspaceService.SelectedItem.Content).EditorControl.EditorSurface;
            var selectedItems = selectedEditor.GetSelectedShapes();
            selectedEditor.DeselectAllShapes();
            // Deselecting and reselecting the same shapes makes the surface refresh their
            // selection state after loading.
            foreach (var item in selectedItems)
                selectedEditor.SelectShapeOnLabel(item.LabelEntity.ID, item.OwnerLabelNumber);

            var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
            if (analyticsService != null)
            {
                var eventActionName = $"Navigated to {this.Id} Event: The parent application";
                analyticsService.TrackEvent(eventActionName, this.ParentApplicationId);
            }
        }

        /// <summary>
        /// True as soon as any normal or template region holds a ZoneContainerEntity; a design with
        /// no regions gives false.
        /// </summary>
        private bool CheckIfInLineMode(Design udfDesign)
        {
            foreach (var region in udfDesign.Regions)
            {
                if (region.LabelEntities.Any(x => x is ZoneContainerEntity))
                    return true;
            }
            foreach (var region in udfDesign.TemplateRegions)
            {
                if (region.LabelEntities.Any(x => x is ZoneContainerEntity))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Deactivates the current tab, then selects each tab before asking it to close so the user
        /// sees the tab being closed. It stops at the first refusal; tabs closed before it stay
        /// closed.
        /// </summary>
        private bool CloseAllTabs()
        {
            if (WorkspaceService.SelectedItem != null)
            {
                WorkspaceService.SelectedItem.OnDeactivated();
            }

            // Iterates a copy because closing removes items from the workspace.
            foreach (var item in _workspaceService.Items.ToArray())
            {
                WorkspaceService.SelectedItem = item;
                if (!item.TryClose())
                {
                    return false;
                }
            }

            return true;
        }

        private void BuildLabelEditorExtensionsAndExtras()
        {
            // Keeps only applications of type "Extension" that expose the parent's service
            // contract. The casts require each listed property key, except the optional LicenseId.
            var allApps = (from app in Host.GetIApplicationManagementService().GetApplicationsProperties()
                where (string) app.Value["Type"] == "Extension" &&
                      ((string[]) app.Value["Services"]).Contains(ParentApplicationExtensionService)
                select new AppModelExtended
                {
                    Id = app.Key,
                    Name = (string)app.Value["Name"],
                    Icon = (byte[])app.Value["Icon"],
                    Description = (string)app.Value["Description"],
                    Tooltip = (string)app.Value["Tooltip"],
                    Installed = (bool)app.Value["Installed"],
                    IsActive = Id == app.Key,
                    Version = (string)app.Value["Version"],
                    ReleaseDate = (DateTime?)app.Value["ReleaseDate"],
                    LicenseId = app.Value.ContainsKey("LicenseId") ? app.Value["LicenseId"].ToString() : null
                }).ToArray();


            // "TemplateEditor" is left out of both lists; everything else is split by its
            // Installed flag.
            InstalledExtras = allApps.Where(a => a.Installed && a.Id != "TemplateEditor").ToArray();
            ProposedExtras = allApps.Where(a => a.Installed == false && a.Id != "TemplateEditor").ToArray();
        }

        #region Navigation

        /// <summary>
        /// Writes a screenshot of the whole window to the temp file, builds the outgoing context
        /// and asks the target to take over. Only when the target accepts are this application's
        /// tabs closed.
        /// </summary>
        private void NavigateToAddinOrExtension(string appId, string commandValue = null)
        {
            System.IO.File.WriteAllBytes(_screenshotFilePath, TransitionAnimationHelper.GetControlScreenshot(MainWindow));

            var context = GetContext();

            // The command goes in only when there is a context; with no selected tab, the target
            // receives a null dictionary and no command.
            if (commandValue != null && context != null)
                context.Properties.Add("ExecuteCommandRequired", commandValue);

            var success = InitializeTargetApplication(appId, context);
            if (success)
                FinalizeOnNavigatingOut();
        }

        /// <summary>
        /// Returns null when no tab is selected. Otherwise it captures the transition snapshot, the
        /// selected tab index, every editor's context and the parent details the target needs to
        /// keep navigating back.
        /// </summary>
        private ApplicationContext GetContext()
        {
            if (WorkspaceService.SelectedItem == null)
                return null;

            var applicationContext = new ApplicationContext();

            // Get the selected editior 
            var selectedEditor = WorkspaceService.GetSelectedEditor<LabelEditorBase>();

            // Close all shape property UI editors
            selectedEditor.EditorControl.EditorSurface.CloseOpenShapes();

            // Get a list of animated items
            var animatedItems = this.GetNavigationAnimatedUIElements(selectedEditor);

            // Store the UI 
            applicationContext.LastUserInterfaceSnapshot = TransitionAnimationHelper.GetMovableRerionsScreenshot(animatedItems, MainWindow);
            applicationContext.SelectedEditorIndex = WorkspaceService.GetSelectedIndex();

            // Store the label editors
            foreach (var editor in WorkspaceService.Editors<LabelEditorBase>())
            {
                var editorContext = new EditorContext();

                editor.SaveEditingContext(editorContext);
                applicationContext.EditorsContextsProperties.Add(editorContext.Properties);
            }

            // Store initiating application
            applicationContext.ParentApplicationExtensionService = ParentApplicationExtensionService;
            applicationContext.ParentApplicationId = ParentApplicationId;
            // A missing template-mode flag is sent as false, while the save flag is passed through
            // unchanged, null included.
            applicationContext.IsTemplateMode = SourceAppContext.IsTemplateMode ?? false;
            applicationContext.CanParentAppSaveTemplateFiles = SourceAppContext.CanParentAppSaveTemplateFiles;

            return applicationContext;
        }

        /// <summary>
        /// Looks up the target's implementation of the same service contract this application uses;
        /// a target without it yields false and navigation is abandoned.
        /// </summary>
        private bool InitializeTargetApplication(string applicationId, ApplicationContext context)
        {
            var userRequest = (IApplicationCustomExtensionService)Host.GetApplicationService(applicationId, ParentApplicationExtensionService);
            if (userRequest != null)
                return userRequest.InitializeWithEditingContext(context?.Properties);

            return false;
        }

        private void FinalizeOnNavigatingOut()
        {
            // Unsubscribed first, because closing the last tab below would otherwise fire
            // OnLastWorkspaceTabClosed and start another navigation back to the parent.
            WorkspaceService.LastItemClosed -= OnLastWorkspaceTabClosed;

            foreach (var item in WorkspaceService.Items.ToArray())
            {
                // Editors are marked unmodified so they close without asking to save; their state
                // already went to the target in the context.
                item.GetItemEditor<LabelEditorBase>().IsModified = false;
                item.TryClose();
            }
        }

        private void OnLastWorkspaceTabClosed(object sender, EventArgs e)
        {
            NavigateToAddinOrExtension(ParentApplicationId);
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
            // One-shot handler: LayoutUpdated fires repeatedly, so it detaches before doing its
            // work.
            MainControl.LayoutUpdated -= OnLayoutUpdated;

            ShowOpeningAnimation();

            if (WorkspaceService.SelectedItem != null)
            {
                WorkspaceService.SelectedItem.Content.OnActivated();
            }
        }

        private void ShowOpeningAnimation()
        {
            // Queued at Render priority so the snapshot is taken after the current layout has been
            // applied. The animated-region image is laid over the live control and animated, and
            // both overlay images are collapsed when the storyboard completes, revealing the real
            // editor.
            MainWindow.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Get the selected editior 
                var selectedEditor = WorkspaceService.GetSelectedEditor<LabelEditorBase>();

                // Get a list of animated items
                var animatedItems = this.GetNavigationAnimatedUIElements(selectedEditor);

                // Store the UI 
                _animatedImage.Source = TransitionAnimationHelper.DecodePNGImage(
                    TransitionAnimationHelper.GetMovableRerionsScreenshot(animatedItems, MainWindow));
                _animatedImage.Visibility = Visibility.Visible;

                // Animate and cleanup the images
                var storyboard = TransitionAnimationHelper.GetShowAnimationStoryboard();
                storyboard.Completed += (s, e) =>
                {
                    _backgroundImage.Visibility = Visibility.Collapsed;
                    _animatedImage.Visibility = Visibility.Collapsed;
                };
                storyboard.Begin(_animatedImage);
            }), DispatcherPriority.Render);
        }

        #endregion
    }
}
