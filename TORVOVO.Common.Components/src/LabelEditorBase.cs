/*
 * Hosts one label design for editing on a WPF surface and keeps the design file, and any cloud
 * lock on it, reserved while it is open. Construction picks a color-mode helper from a parts
 * database, builds an EditorControl through an overridable factory, loads the design into its
 * EditorSurface, wires commands and arrow-key nudges, and opens a read-only stream on a stored
 * file. Clipboard, undo/redo, zoom and nudge handlers all forward to EditorControl.EditorSurface,
 * and any surface change sets IsModified. For cloud files a lock is checked and acquired through
 * the enterprise client, with a prompt when another user holds it, and released on close, Clear or
 * Dispose. EditorContext objects capture and restore editing state, including the serialized
 * design bytes.
 */
using TORVOVO.Core;
using TORVOVO.Presentation;
using System;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using PrintEngine.Common.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelEditor.Utility_Classes;
using PrintEngine.LabelPartsDB;
using log4net;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Common;
using PrintEngine.Common;
using TORVOVO.ShellAppCommunication.AddInView;
using TORVOVO.Common.Components.Extensions;
using TORVOVO.Common.Components.CustomApp;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Most members dereference EditorControl.EditorSurface. They only work after one of the
    /// labelFile constructors has run, and until Dispose sets EditorControl to null.
    /// </summary>
    public class LabelEditorBase : VELMENIXUserControl, IWorkspaceContent, IDisposable
    {
        /// <summary>
        /// CloseTab passes the editor itself as the event source. SendToSaveAs passes freshly
        /// fetched cloud metadata as the source. Both bubble up from the editor, so an ancestor in
        /// the tree must handle them.
        /// </summary>
        public static readonly RoutedEvent CloseTab = EventManager.RegisterRoutedEvent("CloseTab", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LabelEditorBase));
        public static readonly RoutedEvent SendToSaveAs = EventManager.RegisterRoutedEvent("SendToSaveAs", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LabelEditorBase));
        public static readonly RoutedEvent RequestOpenShapeEditingEvent = EventManager.RegisterRoutedEvent("RequestOpenShapeEditing", RoutingStrategy.Bubble, typeof(EventHandler<RequestOpenEditingForShapesArgs>), typeof(CustomExtensionLabelEditorBase));
        public static readonly RoutedEvent RequestCloseShapeEditingEvent = EventManager.RegisterRoutedEvent("RequestCloseShapeEditing", RoutingStrategy.Bubble, typeof(EventHandler<RequestCloseEditingForShapesArgs>), typeof(CustomExtensionLabelEditorBase));


        /// <summary>
        /// These CLR events wrap AddHandler and RemoveHandler, so handlers attached here go through
        /// the routed-event system and can also be attached on ancestors.
        /// </summary>
        public event EventHandler<RequestOpenEditingForShapesArgs> RequestOpenShapeEditing
        {
            add { AddHandler(RequestOpenShapeEditingEvent, value); }
            remove { RemoveHandler(RequestOpenShapeEditingEvent, value); }
        }

        public event EventHandler<RequestCloseEditingForShapesArgs> RequestCloseShapeEditing
        {
            add { AddHandler(RequestCloseShapeEditingEvent, value); }
            remove { RemoveHandler(RequestCloseShapeEditingEvent, value); }
        }

        /// <summary>
        /// When true, InitEditorControl skips the strip/row, ruler and copies-spinner setup. Base
        /// constructors run before derived constructor bodies, so a value set in a derived
        /// constructor body is not seen by that first call.
        /// </summary>
        public bool IsPromptAtPrint
        {
            get;
            protected set;
        }

        /// <summary>
        /// Attached dependency property that makes a control available throughout the visual tree
        /// </summary>
        public static readonly DependencyProperty EditorControlProperty =
            DependencyProperty.RegisterAttached("EditorControl", typeof(EditorControl), typeof(LabelEditorBase),
                                                new FrameworkPropertyMetadata { Inherits = true });

        /// <summary>
        /// The property is registered as attached with Inherits = true. Any element inside this
        /// control can therefore read the same EditorControl through the property system. It is
        /// assigned once in InitializeLabelEditorBase and set to null in Dispose.
        /// </summary>
        public EditorControl EditorControl
        {
            get { return (EditorControl)GetValue(EditorControlProperty); }
            set { SetValue(EditorControlProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty path. Derived editors override it to supply their own.
        /// </summary>
        protected virtual string ImagesPath => string.Empty;
        
        public bool IsEditingTemplate { get; set; }

        /// <summary>
        /// Returns the first label on label surface 0. It dereferences EditorControl, so it throws
        /// a NullReferenceException when called before initialization or after Dispose.
        /// </summary>
        public virtual Label MainLabel
        {
            get
            {
                return EditorControl.EditorSurface.GetLabelSurfaceFromLabelNumber(0).Labels[0];
            }
        }

        public PrintEngine.LabelPartsDB.LabelPartInfo PartInfo
        {
            get { return EditorControl.EditorSurface.PartInfo; }
        }

        /// <summary>
        /// Holds the cloud lock this user owns, or null when none is held. LockCloudFile acquires a
        /// lock only while this is null. UnlockCloudFile clears it only after the service call
        /// succeeds.
        /// </summary>
        public TORVOVO.Enterprise.Contracts.LabelLock LabelLock
        {
            get { return _labelLock; }
            set { _labelLock = value; }
        }

        /// <summary>
        /// Starts as true. CheckCloudFileLockState sets it to false when the user chooses to
        /// continue via save-as on a file locked by someone else.
        /// </summary>
        public bool CloseMenuOnCreatingLabelEditor
        {
            get { return _closeMenuOnCreatingLabelEditor; }
            set { _closeMenuOnCreatingLabelEditor = value; }
        }

        public CloudFileMetadata CloudFileMetadata { get; set; }

        public LabelDesignFile LabelFile
        {
            get { return _labelFile; }
            set { _labelFile = value; }
        }

        #region Zoom region functionality

        /// <summary>
        /// Arrow keys alone pass 0.1 as the nudge distance. Shift+arrow passes 1.0. The values are
        /// boxed doubles, which the nudge command handlers unbox as (double)e.Parameter.
        /// </summary>
        protected const double NudgeSmallDelta = 0.1;
        protected const double NudgeLargeDelta = 1.0;
        /// <summary>
        /// One zoom command moves the zoom factor by 5, for example from 100 to 105 or from 100 to
        /// 95.
        /// </summary>
        protected const int ZoomStep = 5;
        /// <summary>
        /// InitEditorControl copies this floor to the surface. OnLoaded also uses it as the
        /// fallback when the computed fit zoom is too small.
        /// </summary>
        protected const int MinimumZoomFactor = 30;
        protected const long LargeImageFileThreshold = 106496;//104 KB
        /// <summary>
        /// WPF can raise Loaded more than once, for example when the control is re-parented. This
        /// flag limits zoom-to-fit to the first Loaded event.
        /// </summary>
        private bool _isFirstLoad = true;

        /// <summary>
        /// Reuses UnitsDependentControl's unit property via AddOwner and attaches a change
        /// callback, so a unit set or inherited here reaches the editor's rulers.
        /// </summary>
        public static readonly DependencyProperty UnitOfMeasureProperty =
            UnitsDependentControl.UnitOfMeasureProperty.AddOwner(typeof(LabelEditorBase),
                                                                 new FrameworkPropertyMetadata(UnitPropertyChangedCallback));

        public RulerUnit UnitOfMeasure
        {
            get { return (RulerUnit)GetValue(UnitOfMeasureProperty); }
            set { this.SetValue(UnitOfMeasureProperty, value); }
        }

        public static readonly DependencyProperty IsZoomToFitLabelProperty =
            DependencyProperty.Register("IsZoomToFitLabelProperty", typeof(bool), typeof(LabelEditorBase));

        /// <summary>
        /// Read only on the first Loaded event, to decide whether the surface zooms to fit the
        /// label.
        /// </summary>
        public bool IsZoomToFitLabel
        {
            get { return (bool)GetValue(IsZoomToFitLabelProperty); }
            set { this.SetValue(IsZoomToFitLabelProperty, value); }
        }

        #endregion

        private const int PercentageAllowedOffLabel = 20;

        /// <summary>
        /// Built by the constructors before the editor control exists. For tri-mode labels with an
        /// alternate color id, it is created with that id so rendering can use the alternate color.
        /// </summary>
        protected ColorModeHelper _colorModeHelper;
      
        #region implements commands dependent on shape
        /// <summary>       
        /// If a command implement a shape dependent command, it should set either DeleteCommand or CutCommand in the implement control.
        /// </summary>
        public ICommand DeleteCommand { get; private set; }
        /// <summary>
        /// Both commands are created by InitCommands around the surface that exists at that moment.
        /// They stay null until InitCommands runs.
        /// </summary>
        public ICommand CutCommand { get; private set; }
       #endregion

        #region Label Editor Member Variables

        private string _name;
        private string _labelFileId;
        private LabelDesignFile _labelFile;
        private int _printerPrecisionDigits;

        /// <summary>
        /// Every assignment raises NameChanged, even when the new value equals the current one.
        /// </summary>
        public virtual string Name 
        {
            get { return _name; } 
            set { 
                _name = value;
                if (NameChanged != null)
                {
                    NameChanged(this, new ValueChangedEventArgs<string>(_name, _name));
                }
            }
        }

        /// <summary>
        /// The cloud file id. The lock methods act only when it passes IsValid().
        /// </summary>
        public string LabelFileId
        {
            get { return _labelFileId; }
            set { _labelFileId = value; }
        }

        private TORVOVO.Enterprise.Contracts.IEnterpriseLabelsClient _enterpriseClient;
        private bool _closeMenuOnCreatingLabelEditor = true;

        /// <summary>
        /// Resolved lazily from the service locator on first access and cached. If the locator
        /// returns null, the lookup is repeated on the next access.
        /// </summary>
        public TORVOVO.Enterprise.Contracts.IEnterpriseLabelsClient EnterpriseClient
        {
            get
            {
                if(_enterpriseClient == null)
                {
                    _enterpriseClient = global::TORVOVO.Core.BWServiceLocator.Current.GetEnterpriseLabelsClient();
                }
                return _enterpriseClient;
            }
        }

        private TORVOVO.ShellAppCommunication.AddInView.IUser _userProfile;

        /// <summary>
        /// Resolved lazily and cached in the same way as EnterpriseClient.
        /// </summary>
        public TORVOVO.ShellAppCommunication.AddInView.IUser UserProfile
        {
            get
            {
                if(_userProfile == null)
                {
                    _userProfile = global::TORVOVO.Core.BWServiceLocator.Current.GetUserProfile();
                }
                return _userProfile;
            }
        }

        /// <summary>
        /// Determines if the label editor is connected to a cloud service
        /// </summary>
        public bool IsEnterprise
        {
            // Requires both a profile and a valid token. CanClose and ForceClose release the cloud
            // lock only when this is true.
            get { return UserProfile != null && UserProfile.IsValidToken(); }
        }

        public int PrinterPrecisionDigits
        {
            get { return _printerPrecisionDigits; }
            set
            {
                if (value == _printerPrecisionDigits)
                {
                    return;
                }
                _printerPrecisionDigits = value;
            }
        }

        #endregion

        /// <summary>
        /// Because this is a dependency property, bindings and direct SetValue calls can change it
        /// without running the CLR setter. They therefore skip the reset of WasPrintEngineValidated
        /// that the setter performs.
        /// </summary>
        public static readonly DependencyProperty IsModifiedProperty = 
            DependencyProperty.Register("IsModified", typeof(bool), typeof(LabelEditorBase));

        /// <summary>
        /// Performs no initialization. EditorControl, the commands, the logger, the file stream and
        /// the event wiring all stay unset, so a derived class using this constructor must set them
        /// up before using dependent members.
        /// </summary>
        public LabelEditorBase()
        {            
        }

        /// <summary>
        /// Resolves the parts database from the service locator, then follows the same two steps as
        /// the other constructors. The color helper is created first, so it already exists when the
        /// overridable init methods run.
        /// </summary>
        public LabelEditorBase(LabelDesignFile labelFile)
        {
            PartsDatabase partsDb = global::TORVOVO.Core.BWServiceLocator.Current.GetPartsDatabase();

            InitializeColorModeHelper(labelFile, partsDb);
            InitializeLabelEditorBase(labelFile);
        }

        public LabelEditorBase(LabelDesignFile labelFile, PartsDatabase partsDB)
        {
            InitializeColorModeHelper(labelFile, partsDB);
            InitializeLabelEditorBase(labelFile);
        }

        /// <summary>
        /// Same sequence as the other constructors, but color lookups go through a meta parts
        /// database.
        /// </summary>
        public LabelEditorBase(LabelDesignFile labelFile, MetaPartsDatabase metaPartsDB)
        {
            InitializeColorModeHelper(labelFile, metaPartsDB);
            InitializeLabelEditorBase(labelFile);
        }

        /// <summary>
        /// The alternate color is used only when a design is given, its AlternateColorId is not
        /// blank, and its part uses the tri-mode color type. A null labelFile short-circuits the
        /// condition before PartInfo is read and yields a plain helper.
        /// </summary>
        private void InitializeColorModeHelper(LabelDesignFile labelFile, PartsDatabase partsDb)
        {
            // If the label is Tri Mode, set the Alternate Color for rendering
            if (labelFile != null && !string.IsNullOrWhiteSpace(labelFile.AlternateColorId) && 
                labelFile.PartInfo.ColorType == ColorType.SyranexTriMode)
            {
                _colorModeHelper = new ColorModeHelper(partsDb, labelFile.AlternateColorId);
            }
            else
            {
                _colorModeHelper = new ColorModeHelper(partsDb);
            }
        }

        /// <summary>
        /// Mirrors the PartsDatabase overload with the same tri-mode rule.
        /// </summary>
        private void InitializeColorModeHelper(LabelDesignFile labelFile, MetaPartsDatabase metaPartsDb)
        {
            // If the label is Tri Mode, set the Alternate Color for rendering
            if (labelFile != null && !string.IsNullOrWhiteSpace(labelFile.AlternateColorId) &&
                labelFile.PartInfo.ColorType == ColorType.SyranexTriMode)
            {
                _colorModeHelper = new ColorModeHelper(metaPartsDb, labelFile.AlternateColorId);
            }
            else
            {
                _colorModeHelper = new ColorModeHelper(metaPartsDb);
            }
        }

        /// <summary>
        /// The order matters. The file must be stored before InitEditorControl reads LabelFile. The
        /// editor control must exist before InitCommands captures its surface. The handlers
        /// attached here are detached again in Clear. The logger is assigned last, so it is still
        /// null while the earlier steps run.
        /// </summary>
        private void InitializeLabelEditorBase(LabelDesignFile labelFile)
        {
            _labelFile = labelFile;

            EditorControl = CreateEditorControl();

            InitEditorControl();
            InitCommands();

            InitializeEditorCommandsKeyMapping();

            LockFile();

            Loaded += OnLoaded;
            MouseDown += LabelEditorMouseDown;
            IsVisibleChanged += OnIsVisibleChanged;

            // NavigationCommands gesture collections are static and shared by the whole
            // application. Each editor constructed appends one more Ctrl+Plus and one more
            // Ctrl+Minus gesture.
            NavigationCommands.IncreaseZoom.InputGestures.Add(new KeyGesture(Key.OemPlus, ModifierKeys.Control));
            NavigationCommands.DecreaseZoom.InputGestures.Add(new KeyGesture(Key.OemMinus, ModifierKeys.Control));

            _logger = global::TORVOVO.Core.BWServiceLocator.Current.GetLogger<LabelEditorBase>();
            // Gives UI automation a fixed id for locating the editor.
            this.SetValue(AutomationProperties.AutomationIdProperty, "LabelEditor");
        }

        #region Initialization
        protected virtual void InitControl()
            {
            }

        /// <summary>
        /// Empty hook wired to IsVisibleChanged for derived editors.
        /// </summary>
        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// The click position is measured relative to EditorControl, so only clicks inside its
        /// 0..ActualWidth by 0..ActualHeight box count. For example, (-5, 10) is ignored. Focus
        /// moves to this control only if keyboard focus is not already somewhere inside
        /// EditorControl, so a focused child keeps its focus.
        /// </summary>
        protected virtual void LabelEditorMouseDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(EditorControl);
            if (p.X >= 0 && p.Y >= 0 && p.X <= EditorControl.ActualWidth && p.Y <= EditorControl.ActualHeight)
            {
                if (!EditorControl.IsKeyboardFocusWithin)
                {
                    Keyboard.Focus(this);
                }
            }
        }

        /// <summary>
        /// Acts only when a profile, a valid file id and email exist and this editor holds no lock.
        /// If another user holds the lock, the user is asked whether to continue. Yes fetches fresh
        /// metadata and raises SendToSaveAs. No clears IsModified and raises CloseTab. Any
        /// exception is logged and swallowed.
        /// </summary>
        private void CheckCloudFileLockState(TORVOVO.Enterprise.Contracts.LabelLock currentLabelLock)
        {
            bool fileLockFromAnotherUser = false;

            // If the current lock on the cloud doesn't match this user and this user doesn't have a lock
            if (UserProfile != null && LabelFileId.IsValid()
                && UserProfile.Email.IsValid() && _labelLock == null)
            {
                var uiService = global::TORVOVO.Core.BWServiceLocator.Current.GetUserInteractionService();

                try
                {
                    // The emails are compared upper-cased with the invariant culture, so two
                    // values that differ only in letter case count as the same user.
                    if (currentLabelLock != null && currentLabelLock.LockedBy.ToUpperInvariant() != UserProfile.Email.ToUpperInvariant())
                    {
                        // Dispatcher.Invoke runs the prompt synchronously on the UI thread, so the
                        // answer is stored before the check on the next line reads it.
                        this.Dispatcher.Invoke(() =>
                        {
                            fileLockFromAnotherUser = uiService.ShowYesNoQuestion(String.Format(Properties.Resources.LockFileChangedWarning, currentLabelLock.LockedBy));
                        });
                        if (fileLockFromAnotherUser)
                        {
                            var newMetadata = EnterpriseClient.GetById(LabelFileId);
                            RaiseEvent(new RoutedEventArgs(SendToSaveAs, newMetadata));
                            CloseMenuOnCreatingLabelEditor = false;
                        }
                        else
                        {
                            // Clearing the flag first means CanClose, which returns !IsModified,
                            // no longer blocks the close that CloseTab requests.
                            IsModified = false;
                            RaiseEvent(new RoutedEventArgs(CloseTab, this));
                        }
                    }
                }
                catch (Exception e)
                {
                    _logger.Error(e.ToString());
                }
            }
        }

        /// <summary>
        /// Refresh runs on every load, while zoom-to-fit runs only on the first load and only when
        /// IsZoomToFitLabel is set. Continuous parts in straight orientation fit vertically. Other
        /// continuous parts get a computed zoom. Non-continuous parts fit label 0 in both
        /// directions.
        /// </summary>
        protected virtual void OnLoaded(object sender, RoutedEventArgs e)
        {
            Refresh();
            if (_isFirstLoad)
            {
                if (IsZoomToFitLabel)
                {
                    if (EditorControl.EditorSurface.PartInfo.IsContinuous)
                    {
                        if (EditorControl.EditorSurface.PartInfo.OutputOrientation == LabelOutputOrientation.Straight)
                        {
                            EditorControl.EditorSurface.ZoomToFitWindow(ZoomToFitWindowDirection.Vertical);
                        }
                        else
                        {
                            // The inverse layout transform maps the surface extent back to
                            // untransformed coordinates, so the width reflects the content before
                            // the surface's own transform is applied.
                            var trans = EditorControl.EditorSurface.LayoutTransform.Inverse;
                            var adjRect = trans.TransformBounds(new Rect(new Size(EditorControl.EditorSurface.ExtentWidth, EditorControl.EditorSurface.ExtentHeight)));

                            // The cast to int happens before the division by 4, so the division is
                            // on integers. Example: viewport 800 and width 400 give 200, then 50,
                            // which is above 30, so the zoom is 50. Width 2000 gives 40, then 10,
                            // so the zoom falls back to 30.
                            int zoomToFit = (int)(EditorControl.EditorSurface.ViewportWidth / adjRect.Width * 100) / 4;
                            if (zoomToFit > EditorControl.EditorSurface.MinimumZoomFactor)
                            {
                                EditorControl.EditorSurface.ZoomFactor = zoomToFit;
                            }
                            else
                            {
                                EditorControl.EditorSurface.ZoomFactor = MinimumZoomFactor;
                            }                                                       
                        }
                    }
                    else
                    {
                        EditorControl.EditorSurface.ZoomToFitLabels(new int[] { 0 }, ZoomToFitWindowDirection.BothVertAndHoriz);
                    }
                }
            }
            _isFirstLoad = false;
        }

        /// <summary>
        /// Configures the surface and then calls Display, which loads the design and part before
        /// row copies, view type and layout are set. UpdateLayout runs before label surface 0 is
        /// selected. The two handlers attached here are detached in Clear.
        /// </summary>
        protected virtual void InitEditorControl()
        {
            EditorControl.EditorSurface.MinimumZoomFactor = MinimumZoomFactor;
            EditorControl.EditorSurface.CanUnlinkDataBoundObjectsOnDoubleClick = false;
            EditorControl.EditorSurface.AllowResizeLabelOnAutoSize = false;
            EditorControl.EditorSurface.CanEditTextEntitySet = true;
            EditorControl.EditorSurface.ShowUnprintableMargins = true;
            EditorControl.EditorSurface.OnChanged += OnEditorSurfaceChanged;
            EditorControl.EditorSurface.OnSplitLinkedObjects += HandleOnSplitLinkedObjects;
            EditorControl.EditorSurface.SelectionProperties.PercentageAllowedOffLabel = PercentageAllowedOffLabel;
            EditorControl.EditorSurface.Display(LabelFile.UDFDesign, LabelFile.PartInfo);
            EditorControl.EditorSurface.UseRowCopies = LabelFile.UseRowCopies;
            EditorControl.EditorSurface.ViewType = EditorSurfaceViewType.Row;
            EditorControl.EditorSurface.UpdateLayout();
            EditorControl.EditorSurface.SelectLabelSurface(0);

            // Designs with duplicate or rotated ends select label surface 1 once and then return
            // to 0, leaving surface 0 selected.
            if (LabelFile.IsDuplicateEnds || LabelFile.IsRotateEnds)
            {
                EditorControl.EditorSurface.SelectLabelSurface(1);
                EditorControl.EditorSurface.SelectLabelSurface(0);
            }

            // Continuous parts get a strip view with a ruler and no copies spinner. Other parts
            // get a row view without a ruler or liner but with the spinner. When IsPromptAtPrint
            // is set, both branches are skipped and the Row view set above stays.
            if (EditorControl.EditorSurface.PartInfo.IsContinuous)
            {
                if(!IsPromptAtPrint)
                {
                    EditorControl.EditorSurface.ViewType = EditorSurfaceViewType.Strip;
                    EditorControl.IsRulerVisible = true;
                    EditorControl.EditorSurface.LabelCopiesSpinControlVisible = false;
                }
            }
            else
            {
                if (!IsPromptAtPrint)
                {
                    EditorControl.EditorSurface.ViewType = EditorSurfaceViewType.Row;
                    EditorControl.IsRulerVisible = false;
                    EditorControl.EditorSurface.ShowLiner = false;
                    EditorControl.EditorSurface.LabelCopiesSpinControlVisible = true;
                }
            }
        }

        /// <summary>
        /// Each command keeps the surface reference captured here. If EditorControl were replaced
        /// later, these commands would still act on the old surface.
        /// </summary>
        protected virtual void InitCommands()
        {
            // Delete Command
            DeleteCommand = new LabelEditorCommands.DeleteCommand() { EditorSurface = EditorControl.EditorSurface };
            CutCommand = new LabelEditorCommands.CutCommand() { EditorSurface = EditorControl.EditorSurface };
        }

        /// <summary>
        /// Asks a yes/no question. Only an explicit Yes enables splitting; any other result leaves
        /// it disabled.
        /// </summary>
        protected virtual void HandleOnSplitLinkedObjects(object sender, AskAppSplitLinkedObjectArgs e)
        {
            MessageBoxResult result = this.GetUiService().ShowMessage(Properties.Resources.LabelEditorBase_UnlinkDescription,
                Properties.Resources.LabelEditorBase_UnlinkTitle,
                MessageBoxButton.YesNo);
            e.EnableSplitLinkedObject = (result == MessageBoxResult.Yes);
        }

        /// <summary>
        /// The callback comes from this type's AddOwner metadata, so d is this editor or a
        /// subclass.
        /// </summary>
        protected static void UnitPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((LabelEditorBase)d).UnitOfMeasureChanged((RulerUnit)e.NewValue);
        }

        /// <summary>
        /// The null check covers changes that arrive before the control is built or after Dispose
        /// has set EditorControl to null.
        /// </summary>
        protected virtual void UnitOfMeasureChanged(RulerUnit unit)
        {
            if (EditorControl != null)
            {
                EditorControl.SetRulerUnitOfMeasure(unit);
            }
        }

        /// <summary>
        /// Binds four arrow keys twice, plain and with Shift, each carrying its nudge distance.
        /// Each of the four nudge commands is then handled here. All four share one CanExecute
        /// rule: non-template items must be editable and the surface must report that it can nudge.
        /// </summary>
        protected virtual void InitializeEditorCommandsKeyMapping()
        {
            AddInputBinding(EditorCommands.NudgeShapeLeftCommand, NudgeSmallDelta, Key.Left, ModifierKeys.None);
            AddInputBinding(EditorCommands.NudgeShapeUpCommand, NudgeSmallDelta, Key.Up, ModifierKeys.None);
            AddInputBinding(EditorCommands.NudgeShapeRightCommand, NudgeSmallDelta, Key.Right, ModifierKeys.None);
            AddInputBinding(EditorCommands.NudgeShapeDownCommand, NudgeSmallDelta, Key.Down, ModifierKeys.None);

            AddInputBinding(EditorCommands.NudgeShapeLeftCommand, NudgeLargeDelta, Key.Left, ModifierKeys.Shift);
            AddInputBinding(EditorCommands.NudgeShapeUpCommand, NudgeLargeDelta, Key.Up, ModifierKeys.Shift);
            AddInputBinding(EditorCommands.NudgeShapeRightCommand, NudgeLargeDelta, Key.Right, ModifierKeys.Shift);
            AddInputBinding(EditorCommands.NudgeShapeDownCommand, NudgeLargeDelta, Key.Down, ModifierKeys.Shift);

            Func<bool> canExecute = () =>
            {
                return (EditorControl.EditorSurface.CanChangeNonTemplateItems &&
                        EditorControl.EditorSurface.CanNudgesShape());
            };

            CommandBindings.Add(new CommandBinding(
                EditorCommands.NudgeShapeUpCommand,
                delegate (object s, ExecutedRoutedEventArgs e)
                {
                    EditorControl.EditorSurface.NudgeShapeUp((double)e.Parameter);
                },
                delegate (object s, CanExecuteRoutedEventArgs e)
                {
                    e.CanExecute = canExecute();
                }
                ));
            CommandBindings.Add(new CommandBinding(
                EditorCommands.NudgeShapeDownCommand,
                delegate (object s, ExecutedRoutedEventArgs e)
                {
                    EditorControl.EditorSurface.NudgeShapeDown((double)e.Parameter);
                },
                 delegate (object s, CanExecuteRoutedEventArgs e)
                {
                    e.CanExecute = canExecute();
                }
                ));
            CommandBindings.Add(new CommandBinding(
                EditorCommands.NudgeShapeRightCommand,
                delegate (object s, ExecutedRoutedEventArgs e)
                {
                    EditorControl.EditorSurface.NudgeShapeRight((double)e.Parameter);
                },
                 delegate (object s, CanExecuteRoutedEventArgs e)
                {
                    e.CanExecute = canExecute();
                }
                ));
            CommandBindings.Add(new CommandBinding(
                EditorCommands.NudgeShapeLeftCommand,
                delegate (object s, ExecutedRoutedEventArgs e)
                {
                    EditorControl.EditorSurface.NudgeShapeLeft((double)e.Parameter);
                },
                 delegate (object s, CanExecuteRoutedEventArgs e)
                {
                    e.CanExecute = canExecute();
                }
                ));
        }

        /// <summary>
        /// Setting CommandTarget to this starts routed execution at the editor wherever focus is,
        /// so the key reaches the CommandBindings registered above. The parameter arrives as
        /// e.Parameter.
        /// </summary>
        protected void AddInputBinding(ICommand command, object parameter, Key key, ModifierKeys mk = ModifierKeys.None)
        {
            KeyBinding k = new KeyBinding(command, key, mk);
            k.CommandTarget = this;
            k.CommandParameter = parameter;
            InputBindings.Add(k);
        }

        /// <summary>
        /// Any surface change marks the editor modified. Through the IsModified setter, that also
        /// clears the design's validation flag.
        /// </summary>
        protected virtual void OnEditorSurfaceChanged(object sender, object eventArgs)
        {
            IsModified = true;
        }
        #endregion

        /// <summary>
        /// Releases the local file stream first, then detaches every handler wired during
        /// construction. It also clears all key bindings, including the nudge keys, and requests
        /// the cloud unlock. UnlockCloudFile is async void, so this method returns before the lock
        /// removal finishes.
        /// </summary>
        protected virtual void Clear()
        {
            UnLockFile();
            Loaded -= OnLoaded;
            MouseDown -= LabelEditorMouseDown;
            IsVisibleChanged -= OnIsVisibleChanged;

            EditorControl.EditorSurface.OnChanged -= OnEditorSurfaceChanged;
            EditorControl.EditorSurface.OnSplitLinkedObjects -= HandleOnSplitLinkedObjects;

            InputBindings.Clear();

            UnlockCloudFile();
        }

        /// <summary>
        /// Factory called once during construction, before any surface configuration. Override it
        /// to supply a derived editor control.
        /// </summary>
        protected virtual EditorControl CreateEditorControl()
        {
            return new EditorControl();
        }

        /// <summary>
        /// Removes the lock only when it belongs to the current user, comparing emails
        /// case-insensitively. LabelLock is cleared only after the awaited call succeeds, so a
        /// failed removal leaves it set. As an async void method, callers cannot await it, and its
        /// errors are only logged.
        /// </summary>
        private async void UnlockCloudFile()
        {
            try
            {
                if (UserProfile != null && LabelLock != null && LabelLock.LockedBy.ToUpperInvariant() == UserProfile.Email.ToUpperInvariant())
                {
                    await EnterpriseClient.RemoveLockAsync(UserProfile.Email, LabelLock.LabelId);
                    LabelLock = null;
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
            }
        }

        /// <summary>
        /// Pushes the current edits into the design first, so the thumbnail reflects them. The
        /// selection on label (0,0) is copied into an array, cleared, the thumbnail is rendered at
        /// size 128, and each copied shape is selected again.
        /// </summary>
        public void SetupThumbnail()
        {
            // update the udf
            EditorControl.EditorSurface.UpdateLabelsToUdf();

            Label label = EditorControl.EditorSurface.GetLabel(0, 0);
            IShape[] selection = null;
            if (label.SelectionGroup.Shapes.Count > 0)
            {
                selection = new IShape[label.SelectionGroup.Shapes.Count];
                label.SelectionGroup.Shapes.CopyTo(selection, 0);
                label.DeselectAllShapes();
            }
            EditorControl.EditorSurface.MakeThumbnail(128);
            if (selection != null)
            {
                foreach (IShape shape in selection)
                {
                    label.SelectTheShape(shape);
                }
            }
        }

        /// <summary>
        /// Opened with FileShare.Read for the life of the editor, so other processes can read the
        /// stored design but cannot open it for writing.
        /// </summary>
        private FileStream _savedFileStream = null;

        private TORVOVO.Enterprise.Contracts.LabelLock _labelLock;
        private bool _isDisposed;
        private ILog _logger;

        public bool LabelFileIsStored()
        {
            return LabelFile.IsStored;
        }

        /// <summary>
        /// Only stored designs are opened. FileMode.Open throws if the file no longer exists at
        /// FilePath.
        /// </summary>
        public void LockFile()
        {
            if (LabelFileIsStored())
            {
                _savedFileStream = new FileStream(LabelFile.FilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            }
        }

        /// <summary>
        /// Releases the handle opened by LockFile, so other processes can write to the file again.
        /// </summary>
        public void UnLockFile()
        {
            if (LabelFileIsStored() && _savedFileStream != null)
            {
                _savedFileStream.Dispose();
            }
        }

        /// <summary>
        ///  Attempt to acquire the lock and inform the user if it cannot be acquired.
        /// </summary>
        public void LockCloudFile()
        {
            // Uses the same gates as CheckCloudFileLockState. It reads the current lock and lets
            // that method prompt if another user holds it. With no lock, it acquires one; with
            // this user's lock, it adopts it; with another user's lock, LabelLock stays null.
            // Service errors are logged rather than thrown.
            try
            {
                if (UserProfile != null && LabelFileId.IsValid()
                        && UserProfile.Email.IsValid() && _labelLock == null)
                {
                    var currentLabelLock = EnterpriseClient.RetrieveLock(LabelFileId);
                    CheckCloudFileLockState(currentLabelLock);
                    if (currentLabelLock == null)
                    {
                        // There is no current label lock, so add one to our cloud file
                        var labelLock = EnterpriseClient.AcquireLock(UserProfile.Email, LabelFileId);
                        LabelLock = labelLock;
                    }
                    else if (currentLabelLock.LockedBy.ToString().ToUpperInvariant() == UserProfile.Email.ToString().ToUpperInvariant())
                    {
                        // The lock for this file belongs to the current user
                        LabelLock = currentLabelLock;
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e.ToString());
            }
        }

        public event EventHandler<ValueChangedEventArgs<string>> NameChanged;
        public event EventHandler Closed;
        /// <summary>
        /// Setting it to true marks the design as no longer validated. Setting it to false leaves
        /// that flag unchanged.
        /// </summary>
        public bool IsModified
        {
            get { return (bool)GetValue(IsModifiedProperty); }
            set
            {
                SetValue(IsModifiedProperty, value);
                if (value && LabelFile != null)
                {
                    LabelFile.WasPrintEngineValidated = false;
                }
            }
        }

        /// <summary>
        /// A clean enterprise editor releases its cloud lock and reports that it can close. A
        /// modified editor returns false and keeps its lock.
        /// </summary>
        public virtual bool CanClose()
        {
            if(IsEnterprise && !IsModified)
            {
                UnlockCloudFile();
            }
            return !IsModified;
        }

        public virtual bool TryClose()
        {
            return CanClose();
        }

        /// <summary>
        /// Releases the cloud lock regardless of IsModified. Handlers, bindings and the local file
        /// stream are left alone until Clear or Dispose.
        /// </summary>
        public virtual void ForceClose()
        {
            if(IsEnterprise)
            {
                UnlockCloudFile();
            }
        }
        /// <summary>
        /// Requerying makes WPF re-evaluate every CanExecute handler, for example paste and undo
        /// availability, once the editor has focus.
        /// </summary>
        public virtual void Refresh()
        {
            Focus();
            CommandManager.InvalidateRequerySuggested();
        }

        public virtual void OnActivated()
        {
            Refresh();
        }

        public virtual void OnDeactivated()
        {
        }

        #region Command Handlers

        /// <summary>
        /// Unlike the other CanExecute handlers, this one has no EditorControl check. It relies on
        /// CutCommand having been created by InitCommands.
        /// </summary>
        protected virtual void Cut_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {           
            e.CanExecute = CutCommand.CanExecute(null);

        }


        protected virtual void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            InterruptDrawing();
            CutCommand.Execute(null);
        }

        protected virtual void Copy_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (EditorControl != null)
            {
                e.CanExecute = EditorControl.EditorSurface.CanCopyToClipboard();
            }
        }

        protected virtual void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            InterruptDrawing();
            EditorControl.EditorSurface.CopyToClipboard();
        }

        /// <summary>
        /// Marking the query handled stops its routing here, so no CanExecute handler further along
        /// the route runs for the same query.
        /// </summary>
        protected virtual void Paste_PreviewCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (EditorControl != null)
            {
                e.CanExecute = EditorControl.EditorSurface.CanPasteFromClipboard();
                e.Handled = true;
            }
        }

        protected virtual void Paste_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (EditorControl != null)
                e.CanExecute = EditorControl.EditorSurface.CanPasteFromClipboard();
        }

        /// <summary>
        /// The selection properties are reloaded only when the paste reports success. A part
        /// mismatch is ignored silently, and any other failure is shown to the user as its message
        /// text.
        /// </summary>
        protected virtual void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            InterruptDrawing();
            try
            {
                if (EditorControl.EditorSurface.PasteFromClipboard())
                {
                    EditorControl.EditorSurface.SelectionProperties.Reload();
                }
            }
            catch (LabelPartMismatchException)
            {
            }
            catch (Exception ex)
            {
                this.GetUiService().ShowError(ex.Message);
            }
        }

        protected virtual void Undo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (EditorControl != null)
            {
                e.CanExecute = EditorControl.EditorSurface.CanUndo();
            }
        }

        protected virtual void Undo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            InterruptDrawing();
            EditorControl.EditorSurface.Undo(false);
        }

        protected virtual void Redo_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            InterruptDrawing();
            EditorControl.EditorSurface.Redo(false);
        }

        protected virtual void Redo_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (EditorControl != null)
                e.CanExecute = EditorControl.EditorSurface.CanRedo();
        }

        /// <summary>
        /// Empty hook that cut, copy, paste, undo and redo call first, so an override runs before
        /// each of those operations touches the surface.
        /// </summary>
        protected virtual void InterruptDrawing()
        {
        }

        /// <summary>
        /// The query ends as true only when DeleteCommand itself reports that it can execute.
        /// </summary>
        protected virtual void DeleteObject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.CanExecute = false;
            if (DeleteCommand.CanExecute(null))
            {
                e.CanExecute = true;
            }
        }

        protected virtual void DeleteObject_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DeleteCommand.Execute(null);
        }

        protected virtual void DecreaseZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Clamps at the surface minimum. With a minimum of 30, 50 becomes 45, but 33 becomes 30
        /// instead of 28.
        /// </summary>
        protected virtual void DecreaseZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (EditorControl.EditorSurface.ZoomFactor - ZoomStep >= EditorControl.EditorSurface.MinimumZoomFactor)
            {
                EditorControl.EditorSurface.ZoomFactor -= ZoomStep;
            }
            else
            {
                EditorControl.EditorSurface.ZoomFactor = EditorControl.EditorSurface.MinimumZoomFactor;
            }
        }

        protected virtual void IncreaseZoom_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Clamps at the surface maximum in the same way as decreasing. Any exception raised while
        /// setting the zoom factor is swallowed.
        /// </summary>
        protected virtual void IncreaseZoom_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                if (EditorControl.EditorSurface.ZoomFactor + ZoomStep <= EditorControl.EditorSurface.MaximumZoomFactor)
                {
                    EditorControl.EditorSurface.ZoomFactor += ZoomStep;
                }
                else
                {
                    EditorControl.EditorSurface.ZoomFactor = EditorControl.EditorSurface.MaximumZoomFactor;
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion

        /// <summary>
        /// Captures the surface and view state, the dirty flag, the name and the path. The
        /// surface's PartInfo is then cloned into LabelFile before serialization, so the stored
        /// bytes carry the part currently shown. This also changes LabelFile itself. The stream is
        /// disposed after its bytes are read.
        /// </summary>
        public virtual void SaveEditingContext(EditorContext context)
        {
            context.LoadContextFromSurface(EditorControl.EditorSurface);
            context.IsDirty = IsModified;
            context.FileName = Name;
            context.FilePath = LabelFile.FilePath;
            context.AutoSizeLabel = EditorControl.EditorSurface.AutoSizeLabel;
            context.ShowUnprintableMargins = EditorControl.EditorSurface.ShowUnprintableMargins;
            context.Rotation = EditorControl.EditorSurface.LabelViewRotation;
            context.MaximumUndoCapacity = EditorControl.EditorSurface.MaximumUndoCapacity;

            // Editor data.
            LabelFile.PartInfo = EditorControl.EditorSurface.PartInfo.Clone();
            using (var rmsLabelStream = LabelFile.Serialize())
            {
                context.LabelDesignFile = rmsLabelStream.ReadAllBytes();
            }
        }

        /// <summary>
        /// Applying the context raises NameChanged and sets IsModified, which clears the validation
        /// flag when the context is dirty. The ruler is shown only for the strip view. This method
        /// does not read the context's LabelDesignFile bytes.
        /// </summary>
        public virtual void LoadEditingContext(EditorContext context)
        {
            context.ApplyContextToSurface(this.EditorControl.EditorSurface);
            this.Name = context.FileName;
            this.IsModified = context.IsDirty;
            this.EditorControl.IsRulerVisible = context.ViewType == EditorSurfaceViewType.Strip;
            this.EditorControl.SetRulerVisibility(context.ViewType == EditorSurfaceViewType.Strip ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
            this.EditorControl.UpdateRulerPosition();
            this.EditorControl.EditorSurface.ShowUnprintableMargins = context.ShowUnprintableMargins;
            this.EditorControl.EditorSurface.AutoSizeLabel = context.AutoSizeLabel;
            this.EditorControl.EditorSurface.LabelViewRotation = context.Rotation;
            this.EditorControl.EditorSurface.MaximumSupportedLabels = context.MaximumSupportedLabels;
            this.EditorControl.EditorSurface.MaximumUndoCapacity = context.MaximumUndoCapacity;
        }

        /// <summary>
        /// Runs at most once. The disposing path clears handlers, bindings and command bindings,
        /// then disposes the editor control. The unlock request is issued in both paths.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    Clear();
                    CommandBindings.Clear();
                    EditorControl.Dispose();
                    // After this, EditorControl is null. Only members that check for null, such as
                    // the CanExecute handlers and UnitOfMeasureChanged, can still be called
                    // safely.
                    EditorControl = null;
                }

                UnlockCloudFile();
                _isDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }


        
    }
}
