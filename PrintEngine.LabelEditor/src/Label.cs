using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using PrintEngine.BuildUDF;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelEditor.ExtensionMethods;
using PrintEngine.Logging;
using PrintEngine.UDF;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
    [DebuggerDisplay("Label Number = {LabelNumber}, Selected = {IsSelected}, Dirty = {DirtyBit}, Children Count = {Children.Count}")]
    public class Label
            : Canvas,
                    ILabel
    {

        #region Static Fields

        public static bool IsRunningTemplateConsumingApplication = false;

        private static ITool s_currentTool;

        #endregion

        #region Constants

        /// <summary>
        /// Distances in screen pixels at 100% zoom. The Transformed* methods divide by zoom/100, so
        /// the pull feels the same at any zoom. At 200% a 3 px distance is 1.5 units.
        /// </summary>
        private const double ALIGNMENT_DIST = 3d;
        private const double RESIZING_SNAP_DIST = 3d;
        /// <summary>
        /// Sentinel for an axis with no active alignment snap. It sits far outside any label so it
        /// never equals a real position.
        /// </summary>
        public const double NO_ALIGNMENT_ANCHOR = -1000d;
        /// <summary>
        /// Unstick is larger than snap distance. Once snapped, the mouse must travel further to
        /// break free than it needed to catch, which stops flicker at the edge.
        /// </summary>
        private const double ALIGN_UNSTICK_DIST = 5d;
        public const double NO_RESIZING_ANCHOR = -1000d;
        private const double RESIZING_UNSTICK_DIST = 5d;

        #endregion

        #region Fields

        private SelectionShape m_selectedShapes;

        #endregion

        #region Override Routed Events Support

        public static readonly RoutedEvent SelectionMovedEvent = EventManager.RegisterRoutedEvent(
                "SelectionMoved",
                RoutingStrategy.Bubble,
                typeof(EventHandler<SelectionMovedEventArgs>),
                typeof(Label));

        public event EventHandler<SelectionMovedEventArgs> SelectionMoved
        {
            add { AddHandler(SelectionMovedEvent, value); }
            remove { RemoveHandler(SelectionMovedEvent, value); }
        }

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
                "SelectionChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Label));

        /// <summary>
        /// reload all faces (except the first one) due to other face's property changed
        /// </summary>
        public static readonly RoutedEvent ReloadPropertiesEvent = EventManager.RegisterRoutedEvent(
                "ReloadProperties",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Label));

        public event RoutedEventHandler ReloadProperties
        {
            add { AddHandler(ReloadPropertiesEvent, value); }
            remove { RemoveHandler(ReloadPropertiesEvent, value); }
        }

        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public static readonly RoutedEvent SelectionResizedEvent = EventManager.RegisterRoutedEvent(
                "SelectionResized",
                RoutingStrategy.Bubble,
                typeof(EventHandler<SelectionResizedEventArgs>),
                typeof(Label));

        public event EventHandler<SelectionResizedEventArgs> SelectionResized
        {
            add { AddHandler(SelectionResizedEvent, value); }
            remove { RemoveHandler(SelectionResizedEvent, value); }
        }

        /// <summary>
        /// Occurs when [end close editing].
        /// </summary>
        public static readonly RoutedEvent EndCloseEditingEvent = EventManager.RegisterRoutedEvent(
                "EndCloseEditing",
                RoutingStrategy.Bubble,
                typeof(EventHandler<EndCloseEditingEventArgs>),
                typeof(Label));

        public static readonly RoutedEvent ShapeTextChangedEvent = EventManager.RegisterRoutedEvent(
                "ShapeTextChanged",
                RoutingStrategy.Bubble,
                typeof(EventHandler<ShapeTextChangedEventArgs>),
                typeof(Label));

        public event EventHandler<ShapeTextChangedEventArgs> ShapeTextChanged
        {
            add { AddHandler(ShapeTextChangedEvent, value); }
            remove { RemoveHandler(ShapeTextChangedEvent, value); }
        }

        public static readonly RoutedEvent ShapeTextChangingEvent = EventManager.RegisterRoutedEvent(
                "ShapeTextChanging",
                RoutingStrategy.Bubble,
                typeof(EventHandler),
                typeof(Label));

        public static readonly RoutedEvent ShapeEditingClosedEvent = EventManager.RegisterRoutedEvent(
                "ShapeEditingClosed",
                RoutingStrategy.Bubble,
                typeof(EventHandler<EventArgs>),
                typeof(Label));

        public event EventHandler<EventArgs> ShapeEditingClosed
        {
            add { AddHandler(Label.ShapeEditingClosedEvent, value); }
            remove { RemoveHandler(Label.ShapeEditingClosedEvent, value); }
        }

        /// <summary>
        /// Occurs when [shape has been created].
        /// </summary>
        public static readonly RoutedEvent ShapeCreatedEvent = EventManager.RegisterRoutedEvent(
                "ShapeCreated",
                RoutingStrategy.Bubble,
                typeof(EventHandler<ShapeCreatedEventArgs>),
                typeof(Label));

        public event EventHandler<ShapeCreatedEventArgs> ShapeCreated
        {
            add { AddHandler(ShapeCreatedEvent, value); }
            remove { RemoveHandler(ShapeCreatedEvent, value); }
        }

        /// <summary>
        /// Occurs when [label copies changed].
        /// </summary>
        public static readonly RoutedEvent LabelCopiesChangedEvent = EventManager.RegisterRoutedEvent(
                "LabelCopiesChanged",
                RoutingStrategy.Bubble,
                typeof(EventHandler<ShapeCreatedEventArgs>),
                typeof(Label));

        public event EventHandler<ShapeCreatedEventArgs> LabelCopiesChanged
        {
            add { AddHandler(LabelCopiesChangedEvent, value); }
            remove { RemoveHandler(LabelCopiesChangedEvent, value); }
        }

        /// <summary>
        /// Occurs when [image has been changed].
        /// </summary>
        public static readonly RoutedEvent ImageChangedEvent = EventManager.RegisterRoutedEvent(
                "ImageChanged",
                RoutingStrategy.Bubble,
                typeof(EventHandler<ImageChangedEventArgs>),
                typeof(Label));

        public event EventHandler<ImageChangedEventArgs> ImageChanged
        {
            add { AddHandler(ImageChangedEvent, value); }
            remove { RemoveHandler(ImageChangedEvent, value); }
        }
        #endregion

        #region Local Static Events

        /// <summary>
        /// Occurs when [current tool changed].
        /// </summary>
        public static event EventHandler<CurrentToolChangedEventArgs> CurrentToolChanged;

        /// <summary>
        /// Called when [current tool changed].
        /// </summary>
        /// <param name="e">The <see cref="CurrentToolChangedEventArgs"/> instance containing the event data.</param>
        protected static void OnCurrentToolChanged (CurrentToolChangedEventArgs e)
        {
            EventHandler<CurrentToolChangedEventArgs> currentToolChanged = CurrentToolChanged;
            if (currentToolChanged != null)
            {
                currentToolChanged(null, e);
            }
        }

        #endregion

        #region Routed Events

        /// <summary>
        /// Occurs when [update ruler object track line].
        /// </summary>
        public static readonly RoutedEvent UpdateRulerObjectTrackLineEvent = EventManager.RegisterRoutedEvent(
                "UpdateRulerObjectTrackLine",
                RoutingStrategy.Bubble,
                typeof(EventHandler<UpdateRulerObjectTrackLineEventArgs>),
                typeof(Label));

        public event EventHandler<UpdateRulerObjectTrackLineEventArgs> UpdateRulerObjectTrackLine
        {
            add { AddHandler(UpdateRulerObjectTrackLineEvent, value); }
            remove { RemoveHandler(UpdateRulerObjectTrackLineEvent, value); }
        }

        /// <summary>
        /// Occurs when objects are added or removed.
        /// </summary>
        public static readonly RoutedEvent DrawObjectAddRemovedEvent = EventManager.RegisterRoutedEvent(
                "DrawObjectAddRemoved",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(Label));

        public event RoutedEventHandler DrawObjectAddRemoved
        {
            add { AddHandler(DrawObjectAddRemovedEvent, value); }
            remove { RemoveHandler(DrawObjectAddRemovedEvent, value); }
        }

        public static readonly RoutedEvent ShapeAddedToLabelEvent = EventManager.RegisterRoutedEvent(
            "ShapeAddedToLabel",
            RoutingStrategy.Bubble,
            typeof(EventHandler<ShapeAddedToLabelEventArgs>),
            typeof(Label));

        public event EventHandler<ShapeAddedToLabelEventArgs> ShapeAddedToLabel
        {
            add { AddHandler(ShapeAddedToLabelEvent, value); }
            remove { RemoveHandler(ShapeAddedToLabelEvent, value); }
        }

        public static readonly RoutedEvent ShapeRemovingFromLabelEvent = EventManager.RegisterRoutedEvent(
            "ShapeRemovingFromLabel",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(Label));

        public event RoutedEventHandler ShapeRemovingFromLabel
        {
            add { AddHandler(ShapeRemovingFromLabelEvent, value); }
            remove { RemoveHandler(ShapeRemovingFromLabelEvent, value); }
        }

        public static readonly RoutedEvent ShapeSelectedEvent = EventManager.RegisterRoutedEvent(
            "ShapeSelected",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(Label));

        public event RoutedEventHandler ShapeSelected
        {
            add { AddHandler(ShapeSelectedEvent, value); }
            remove { RemoveHandler(ShapeSelectedEvent, value); }
        }

        public static readonly RoutedEvent ShapeDeselectedEvent = EventManager.RegisterRoutedEvent(
            "ShapeDeselected",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(Label));

        public event RoutedEventHandler ShapeDeselected
        {
            add { AddHandler(ShapeDeselectedEvent, value); }
            remove { RemoveHandler(ShapeDeselectedEvent, value); }
        }

        public static readonly RoutedEvent LabelSelectedEvent = EventManager.RegisterRoutedEvent(
            "LabelSelected",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(Label));

        public event RoutedEventHandler LabelSelected
        {
            add { AddHandler(LabelSelectedEvent, value); }
            remove { RemoveHandler(LabelSelectedEvent, value); }
        }

        public static readonly RoutedEvent LabelDeselectedEvent = EventManager.RegisterRoutedEvent(
            "LabelDeselected",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(Label));

        public event RoutedEventHandler LabelDeselected
        {
            add { AddHandler(LabelDeselectedEvent, value); }
            remove { RemoveHandler(LabelDeselectedEvent, value); }
        }

        public static readonly RoutedEvent QueryValueInLabelStyleEvent = EventManager.RegisterRoutedEvent(
            "QueryValueInLabelStyle",
            RoutingStrategy.Bubble,
            typeof(EventHandler<QueryValueInLabelStyleEventArgs>),
            typeof(Label));

        public event EventHandler<QueryValueInLabelStyleEventArgs> QueryValueInLabelStyle
        {
            add { AddHandler(QueryValueInLabelStyleEvent, value); }
            remove { RemoveHandler(QueryValueInLabelStyleEvent, value); }
        }
        #endregion

        #region Dependency Properties

        public static readonly DependencyProperty UnprintableColorProperty = DependencyProperty.Register(
            "UnprintableColor",
            typeof(Color),
            typeof(Label),
            new PropertyMetadata(Colors.DarkGray) );

        public static readonly DependencyProperty ConstrainObjectsOnLabelProperty = DependencyProperty.Register(
            "ConstrainObjectsOnLabel",
            typeof(bool),
            typeof(Label),
            new PropertyMetadata(true, OnConstrainObjectsOnLabelChanged));

        public static readonly DependencyProperty LabelColorProperty = DependencyProperty.Register(
            "LabelColor",
            typeof(Color),
            typeof(Label),
            new PropertyMetadata(Colors.White, OnLabelColorChanged));

        public static readonly DependencyProperty HintTextColorProperty = DependencyProperty.Register(
            "HintTextColor",
            typeof(Color),
            typeof(Label),
            new PropertyMetadata(Colors.SlateGray));

        /// <summary>
        /// Hint Text Opacity 
        /// </summary>
        public static readonly DependencyProperty HintTextOpacityProperty = DependencyProperty.Register(
            "HintTextOpacity",
            typeof(double),
            typeof(Label),
            new PropertyMetadata(0.75));

        /// <summary>
        /// A value indicating that we should adjust the height of each zone to match the length of the continuous
        /// part, or not. If not, the floating object can be created beyond the actual label length.
        /// </summary>
        public static readonly DependencyProperty IsMatchZoneHeightForContinuousPartsProperty = DependencyProperty.Register(
            "IsMatchZoneHeightForContinuousParts",
            typeof(bool),
            typeof(Label),
            new PropertyMetadata(true));

        /// <summary>
        /// A value indicating whether we should do laoyut across TS zones, or not. 
        /// </summary>
        public static readonly DependencyProperty IsLayoutAcrossTerminalStripZonesProperty = DependencyProperty.Register(
            "IsLayoutAcrossZones",
            typeof(bool),
            typeof(Label),
            new PropertyMetadata(false));

        #endregion

        #region Constructor

        /// <summary>
        /// The default style sets every property to its default value, so labels start alike
        /// without a theme. The default pointer tool is set once for all labels.
        /// </summary>
        static Label()
        {
            FrameworkElement.StyleProperty.OverrideMetadata(typeof(Label), new FrameworkPropertyMetadata(GetDefaultStyle()));
            CurrentTool = ToolFactory.DefaultPointerTool;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Label"/> class.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="labelNumber">The label number.</param>
        /// <param name="editorSurfaceProperties">The editor surface properties.</param>
        /// <param name="parentSurface">The parent surface.</param>
        public Label(Region region, int labelNumber, IEditorSurface editorSurfaceProperties, ILabelSurface parentSurface)
                : this(editorSurfaceProperties.Regions.ToList().IndexOf(region), labelNumber, editorSurfaceProperties, parentSurface)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Label"/> class.
        /// </summary>
        /// <param name="regionNumber">The region number.</param>
        /// <param name="labelNumber">The label number (maybe -1).</param>
        /// <param name="editorSurfaceProperties">The editor surface properties.</param>
        /// <param name="parentSurface">The parent surface.</param>
        public Label(
            int regionNumber,
            int labelNumber,
            IEditorSurface editorSurfaceProperties,
            ILabelSurface parentSurface)
        {
            // RegionNumber is set before Region is read; Region then looks up
            // EditorSurfaceProperties, which is set next. LabelColor is read through Region.
            RegionNumber = regionNumber;
            this.EditorSurfaceProperties = editorSurfaceProperties;
            LabelColor = Region.BackColor;
            LabelNumber = labelNumber;
            ParentLabelSurface = parentSurface;
            Zones = new List<ZoneItem>();
            // white or transparent only zone color in slit sleeve
            if(PartInfo.IsSlitSleeve)
                UnprintableColor = Colors.Transparent;
            else
                UnprintableColor = Colors.DarkGray;
            this.Background = new SolidColorBrush(UnprintableColor);
            AddHandler(ShapeBase.RequestDeselectionEvent, new RoutedEventHandler(OnShapeRequestedDeselection));
            AddHandler(ShapeBase.RequestSelectionEvent, new RoutedEventHandler(OnShapeRequestedSelection));
            AddHandler(ShapeBase.FindNextShapeEvent, new EventHandler<FindNextShapeEventArgs>(OnFindNextShape));
            AddHandler(ShapeBase.FindShapeOnNextLabelEvent, new EventHandler<FindShapeOnNextLabelEventArgs>(OnFindShapeOnNextlabel));
            AddHandler(ShapeBase.FindPreviousShapeEvent, new EventHandler<FindPreviousShapeEventArgs>(OnFindPreviousShape));
            AddHandler(ShapeBase.FindShapeOnPreviousLabelEvent, new EventHandler<FindShapeOnPreviousLabelEventArgs>(OnFindShapeOnPreviouslabel));
            AddHandler(ShapeBase.NavigateToShapeEvent, new RoutedEventHandler(OnNavigateToShape));
            AddHandler(ShapeBase.NavigateToCopiesSpinControlEvent, new EventHandler<NavigateToCopiesSpinControlEventArgs>(OnNavigateToCopiesSpinControl));
            AddHandler(ShapeBase.CheckIfShapeIsInLabelBoundsEvent, new EventHandler<CheckIfShapeIsInLabelBoundsEventArgs>(OnCheckIfShapeIsInLabelBounds));
            AddHandler(ShapeBase.RemoveShapeFromLabelEvent, new RoutedEventHandler(OnRemoveShapeFromLabel));
            AddHandler(ShapeBase.AddShapeToLabelEvent, new RoutedEventHandler(OnAddShapeToLabel));
            AddHandler(ShapeBase.AddVisualToLabelEvent, new RoutedEventHandler(OnAddVisualToLabel));
            AddHandler(ShapeBase.ConstrainRectToLabelEvent, new EventHandler<ConstrainRectToLabelEventArgs>(OnConstrainRectToLabel));
            AddHandler(ShapeBase.PushHistoryItemEvent, new EventHandler<PushHistoryItemEventArgs>(OnShapeRequestPushHistoryItem));

            // When off-label overhang is allowed, clipping is turned off so the overhanging part
            // stays visible. Otherwise clipping follows ConstrainObjectsOnLabel.
            if (this.EditorSurfaceProperties.SelectionProperties != null)
            {
                this.EditorSurfaceProperties.SelectionProperties.ConstrainToLabel = ConstrainObjectsOnLabel;
                if (this.EditorSurfaceProperties.SelectionProperties.PercentageAllowedOffLabel > 0)
                {
                    this.ClipToBounds = false;
                }
                else
                {
                    this.ClipToBounds = ConstrainObjectsOnLabel;
                }
            }
            else
            {
                this.ClipToBounds = ConstrainObjectsOnLabel;
            }
            DirtyBit = false;

            // The first real label (number 0 or more) becomes the current label for tools. Labels
            // numbered -1 never do.
            if (ToolBase.CurrentLabel == null && labelNumber >= 0)
            {
                ToolBase.CurrentLabel = this;
            }
        }

        #endregion

        #region Automation and Style

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new LabelAutomationPeer(this);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            AutomationPeer peer = UIElementAutomationPeer.FromElement(this);
            if (peer != null)
            {
                peer.InvalidatePeer();
            }
        }

        /// <summary>
        /// Builds the default style holding the default values of the label properties.
        /// </summary>
        internal static Style GetDefaultStyle()
        {
            Style style = new Style(typeof(Label));
            Setter setter = new Setter(UnprintableColorProperty, UnprintableColorProperty.DefaultMetadata.DefaultValue);
            style.Setters.Add(setter);
            setter = new Setter(ConstrainObjectsOnLabelProperty, ConstrainObjectsOnLabelProperty.DefaultMetadata.DefaultValue);
            style.Setters.Add(setter);
            setter = new Setter(LabelColorProperty, LabelColorProperty.DefaultMetadata.DefaultValue);
            style.Setters.Add(setter);
            setter = new Setter(HintTextColorProperty, HintTextColorProperty.DefaultMetadata.DefaultValue);
            style.Setters.Add(setter);
            setter = new Setter(HintTextOpacityProperty, HintTextOpacityProperty.DefaultMetadata.DefaultValue);
            style.Setters.Add(setter);
            return style;
        }

        #endregion

        #region Properties

        #region Public Properties

        /// <summary>
        /// Gets or sets the unprintable color.
        /// </summary>
        /// <value>The color of the unprintable.</value>
        public Color UnprintableColor
        {
            get { return (Color)GetValue(UnprintableColorProperty); }
            set { SetValue(UnprintableColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [constrain objects on label].
        /// </summary>
        /// <value>
        /// <c>true</c> if [constrain objects on label]; otherwise, <c>false</c>.
        /// </value>
        public bool ConstrainObjectsOnLabel
        {
            get { return (bool)GetValue(ConstrainObjectsOnLabelProperty); }
            set { SetValue(ConstrainObjectsOnLabelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color of the label.
        /// </summary>
        /// <value>The color of the label.</value>
        public Color LabelColor
        {
            get { return (Color)GetValue(LabelColorProperty); }
            set { SetValue(LabelColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the color of the hint text.
        /// </summary>
        /// <value>The color of the hint text.</value>
        public Color HintTextColor
        {
            get { return (Color)GetValue(HintTextColorProperty); }
            set { SetValue(HintTextColorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the hint text opacity.
        /// </summary>
        /// <value>The hint text opacity.</value>
        public double HintTextOpacity
        {
            get { return (double)GetValue(HintTextOpacityProperty); }
            set { SetValue(HintTextOpacityProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [match zone height for continuous parts].
        /// </summary>
        /// <value></value>
        public bool IsMatchZoneHeightForContinuousParts
        {
            get { return (bool)GetValue(IsMatchZoneHeightForContinuousPartsProperty); }
            set { SetValue(IsMatchZoneHeightForContinuousPartsProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to layout across TS zones.
        /// </summary>
        public bool IsLayoutAcrossTerminalStripZones
        {
            get { return (bool)GetValue(IsLayoutAcrossTerminalStripZonesProperty); }
            set { SetValue(IsLayoutAcrossTerminalStripZonesProperty, value); }
        }

        /// <summary>
        /// Gets or sets the length of the variable label.
        /// </summary>
        /// <value>The length of the variable label.</value>
        public int VariableLabelLength
        {
            // Length in ten-thousandths of an inch. The per-label override is used when present,
            // else SubLabelHeight (inches) × 10000.
            get
            {
                LabelContent content = Region.LabelContents.Find(LabelNumber);
                int variableLength = (int)(Region.PageProperties.SubLabelHeight * 10000d);
                if (content != null)
                {
                    if (content.OverrideLabelLength != null)
                    {
                        variableLength = (int)content.OverrideLabelLength;
                    }
                }
                return variableLength;
            }
            set
            {
                // The old length is captured before the override changes so the undo item can
                // restore it.
                int oldLength = (int)(Region.PageProperties.SubLabelHeight * 10000d);
                // make sure label content for the label number exists
                LabelContent content = Region.LabelContents.Find(LabelNumber);
                // Content is created on demand so a length can be set on a label that has no
                // entities yet.
                if (content == null)
                {
                    Region.LabelContents.CreateLabelContent(LabelNumber);
                    content = Region.LabelContents.Find(LabelNumber);
                }

                if (content.OverrideLabelLength != null)
                {
                    oldLength = (int)content.OverrideLabelLength;
                }
                content.OverrideLabelLength = value;
                // Zones are resized before the labels are written back, so the saved data and the
                // visual size match.
                UpdateZones();
                EditorSurfaceProperties.UpdateLabelsToUdf(LabelNumber, LabelNumber);
                // The undo item is pushed after the change has been applied, inside a change
                // block.
                using (EditorSurfaceProperties.DeclareChangeBlock())
                {
                    ChangeLabelRepeatLengthHistoryItem item = new ChangeLabelRepeatLengthHistoryItem(oldLength, value, this.LabelNumber, this.Region);
                    EditorSurfaceProperties.PushUndoItem(item);
                }
            }
        }

        /// <summary>
        /// Gets the current size of the label.
        /// </summary>
        /// <value>The current size of the label.</value>
        public Size CurrentPageSize
        {
            get { return CalculateLabelSize(); }
        }

        public IList<ZoneItem> Zones { get; private set; }

        /// <summary>
        /// Gets the region.
        /// </summary>
        /// <value>The region.</value>
        public Region Region
        {
            // An out-of-range region index falls back to a shared empty region, so callers get a
            // region instead of null.
            get { return EditorSurfaceProperties.Regions.ElementAtOrDefault(RegionNumber) ?? s_dummyRegion; }
        }

        public LabelPartInfo PartInfo
        {
            get
            {
                if (this.EditorSurfaceProperties != null)
                    return this.EditorSurfaceProperties.PartInfo;
                return null;
            }
        }

        /// <summary>
        ///     Gets the region number.
        /// </summary>
        /// <value>The region number.</value>
        public int RegionNumber { get; private set; }

        /// <summary>
        /// Gets the label number.
        /// </summary>
        /// <value>The label number.</value>
        public int LabelNumber { get; private set; }

        /// <summary>
        /// Gets the parent surface.
        /// </summary>
        /// <value>The parent surface.</value>
        public ILabelSurface ParentLabelSurface { get; private set; }

        /// <summary>
        /// Gets the editor surface properties.
        /// </summary>
        /// <value>The editor surface properties.</value>
        public IEditorSurface EditorSurfaceProperties { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is selected; otherwise, <c>false</c>.
        /// </value>
        public bool IsSelected { get; protected set; }

        public bool DirtyBit { get; internal set; }

        /// <summary>
        /// Gets the selection shape grouping object.
        /// </summary>
        /// <value>
        /// The shape selection grouping object.
        /// </value>
        public SelectionShape SelectionGroup
        {
            // Created lazily from the select tool and tied to this label number. It is the same
            // instance for the life of the label.
            get { return m_selectedShapes ?? (m_selectedShapes = (SelectionShape)ShapeFactory.GetShape(SelectTool.ToolGuid, null, this.LabelNumber)); }
        }

        #endregion

        #region Internal and Private Properties

        internal SelectionManager SelectionManager
        {
            get { return EditorSurfaceProperties.SelectionManager; }
        }

        private bool RebuildingShapeList { get; set; }

        private bool RestoringVisualSelectionList { get; set; }

        #endregion

        #region Static Properties

        public static ITool CurrentTool
        {
            get { return s_currentTool; }
            // Static: one tool is shared by every label. Null is rejected. The window cursor
            // changes before listeners are told.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                var oldValue = s_currentTool;

                s_currentTool = value;
                // update the cursor for the window when the tool is changed
                if (PrintEngine.LabelEditor.ToolBase.CurrentEditorSurfaceView != null)
                {
                    PrintEngine.LabelEditor.ToolBase.CurrentEditorSurfaceView.Cursor = value.GetToolCursor();
                }
                OnCurrentToolChanged(new CurrentToolChangedEventArgs(value, oldValue));
            }
        }

        #endregion

        #endregion

        #region Methods

        #region Shape Methods
        /// <summary>
        /// Snaps the object to other objects.
        /// </summary>
        /// <param name="previewShape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        public void snapObjectToOtherObjects(IShapePreview previewShape, Point currentPoint)
        {
            var foundHorizontalMatch = false;
            var foundVerticalMatch = false;

            // make sure there are no stale lines
            RemoveOldALignmentLines();

            // do not allow alignment during multiple selections
            if (SelectionGroup.Shapes.Count > 1)
            {
                return;
            }

            for (int i = 0; i < Children.Count; i++)
            {
                var childrenElement = Children[i] as IShape;
                // make sure we are not testing a bogus element or this element
                //  also make sure the element is not in the currently selectected group
                if (childrenElement != null
                    && !ReferenceEquals(childrenElement, previewShape.OriginalShape)
                    && childrenElement.IsSelected == false)
                {
                    // The order sets priority per axis: baseline, top, bottom, Y middle for one
                    // axis, then left, right, X middle for the other. Only the first match on each
                    // axis is applied, so one shape never snaps two edges on the same axis.
                    if (SnapRichTextYBaseLinesIfClose(previewShape, childrenElement, currentPoint))
                    {
                        foundHorizontalMatch = true;
                    }
                    else if (SnapTopsIfClose(previewShape, childrenElement, currentPoint))
                    {
                        foundHorizontalMatch = true;
                    }
                    else if (SnapBottomsIfClose(previewShape, childrenElement, currentPoint))
                    {
                        foundHorizontalMatch = true;
                    }
                    else if (SnapYMiddlesIfClose(previewShape, childrenElement, currentPoint))
                    {
                        foundHorizontalMatch = true;
                    }

                    if (SnapLeftsIfClose(previewShape, childrenElement, currentPoint))
                    {
                        foundVerticalMatch = true;
                    }
                    else if (SnapRightsIfClose(previewShape, childrenElement, currentPoint))
                    {
                        foundVerticalMatch = true;
                    }
                    else if (SnapXMiddlesIfClose(previewShape, childrenElement, currentPoint))
                    {
                        foundVerticalMatch = true;
                    }
                }
                // Stopping at the first shape that matched keeps the preview from being pulled by
                // several shapes in one move.
                if (foundVerticalMatch || foundHorizontalMatch)
                {
                    break;
                }
            }

            // Naming: a horizontal match is a horizontal guide line, which fixes Y. A vertical
            // match fixes X.
            if (foundHorizontalMatch)
            {
                // The anchor holds the mouse position at the moment the snap began. It is set only
                // on the first match, so the unstick distance is measured from there.
                if (previewShape.alignmentAnchor.Y == NO_ALIGNMENT_ANCHOR)
                {
                    previewShape.alignmentAnchor = new Point(
                            previewShape.alignmentAnchor.X,
                            currentPoint.Y);
                }
            }
            else
            {
                // With no match on an axis, that axis's anchor is reset, so the next snap starts
                // fresh.
                previewShape.alignmentAnchor = new Point(
                        previewShape.alignmentAnchor.X,
                        NO_ALIGNMENT_ANCHOR);
            }

            if (foundVerticalMatch)
            {
                if (previewShape.alignmentAnchor.X == NO_ALIGNMENT_ANCHOR)
                {
                    previewShape.alignmentAnchor = new Point(
                            currentPoint.X,
                            previewShape.alignmentAnchor.Y);
                }
            }
            else
            {
                previewShape.alignmentAnchor = new Point(
                        NO_ALIGNMENT_ANCHOR,
                        previewShape.alignmentAnchor.Y);
            }
        }

        /// <summary>
        /// Snaps the resized object to other objects.
        /// </summary>
        /// <param name="previewShape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        public void snapResizedObjectToOtherObjects(IShapePreview previewShape, Point currentPoint)
        {
            RemoveOldALignmentLines();

            for (int i = 0; i < Children.Count; i++)
            {
                var childrenElement = Children[i] as IShape;
                // make sure we are not testing bogus element or this element
                //      also make sure the element is not in the currently selection group
                if (childrenElement != null
                        && !ReferenceEquals(childrenElement, previewShape.OriginalShape)
                        && childrenElement.IsSelected == false)
                {
                    // Bottom is checked first, then top, right, left. While an anchor is already
                    // set, snapping continues without returning, and later sides are still tried.
                    if (SnapResizedBottomsIfClose(previewShape, childrenElement, currentPoint))
                    {
                        if (previewShape.resizedAnchorBottom == NO_RESIZING_ANCHOR)
                        {
                            previewShape.resizedAnchorBottom = currentPoint.Y;

                            return;
                        }
                    }

                    if (SnapResizedTopsIfClose(previewShape, childrenElement, currentPoint))
                    {
                        if (previewShape.resizedAnchorTop == NO_RESIZING_ANCHOR)
                        {
                            previewShape.resizedAnchorTop = currentPoint.Y;

                            return;
                        }
                    }

                    if (SnapResizedRightsIfClose(previewShape, childrenElement, currentPoint))
                    {
                        if (previewShape.resizedAnchorRight == NO_RESIZING_ANCHOR)
                        {
                            previewShape.resizedAnchorRight = currentPoint.X;

                            return;
                        }
                    }

                    if (SnapResizedLeftsIfClose(previewShape, childrenElement, currentPoint))
                    {
                        if (previewShape.resizedAnchorLeft == NO_RESIZING_ANCHOR)
                        {
                            previewShape.resizedAnchorLeft = currentPoint.X;

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the alignment.
        /// </summary>
        /// <param name="previewShape">The shape.</param>
        public void ClearAlignment(IShapePreview previewShape)
        {
            // NO_ALIGNMENT_ANCHOR (-1000) marks "not snapped". A real coordinate that happened to
            // equal -1000 would be read as unset.
            previewShape.alignmentAnchor = new Point(NO_ALIGNMENT_ANCHOR, NO_ALIGNMENT_ANCHOR);
        }

        /// <summary>
        /// Clears the resizing.
        /// </summary>
        /// <param name="previewShape">The shape.</param>
        public void ClearResizing(IShapePreview previewShape)
        {
            previewShape.resizedAnchorTop = NO_RESIZING_ANCHOR;
            previewShape.resizedAnchorLeft = NO_RESIZING_ANCHOR;
            previewShape.resizedAnchorBottom = NO_RESIZING_ANCHOR;
            previewShape.resizedAnchorRight = NO_RESIZING_ANCHOR;
        }

        /// <summary>
        /// Adds the align line to label.
        /// </summary>
        /// <param name="alignmentLine">The align line.</param>
        public void AddAlignLineToLabel(AlignmentLine alignmentLine)
        {
            Children.Add(alignmentLine);
        }

        /// <summary>
        /// Removes the old A lignment lines.
        /// </summary>
        public void RemoveOldALignmentLines()
        {
            // Collected first, then removed, because removing while indexing would skip elements.
            List<UIElement> foundChildrenToDelete = new List<UIElement>();
            for (int index = 0; index < Children.Count; index++)
            {
                var child = Children[index] as AlignmentLine;
                if (child != null)
                {
                    foundChildrenToDelete.Add(child);
                }
            }

            foreach (UIElement target in foundChildrenToDelete)
            {
                Children.Remove(target);
            }
        }

        /// <summary>
        /// Gets the shapes.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IShape> GetShapes()
        {
            UIElementCollection children = Children;
            List<IShape> shapes = new List<IShape>(children.Count);
            for (int i = 0; i < children.Count; i++)
            {
                IShape shape = children[i] as IShape;
                // The selection group is a child of the label but is never reported as a shape.
                if (shape != null && !ReferenceEquals(shape, SelectionGroup))
                {
                    shapes.Add(shape);
                }
            }
            return shapes;
        }

        /// <summary>
        /// Gets a shape by entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public IShape GetShapeByEntity(EntityBase entity)
        {
            var children = Children;
            for (int i = 0; i < children.Count; i++)
            {
                IShape shape = children[i] as IShape;
                if (shape != null && !ReferenceEquals(shape, SelectionGroup))
                {
                    if (shape.LabelEntity != null && shape.LabelEntity.ID == entity.ID)
                    {
                        return shape;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Searches top-level shapes, then one level into containers, and stops at the first ID
        /// match on the outer loop.
        /// </summary>
        private ShapeBase GetShapeByEntityID (Guid id)
        {
            ShapeBase selectedShape = null;

            // look at direct shapes on the label
            foreach (IShape shape in GetShapes())
            {
                if (shape.LabelEntity.ID == id)
                {
                    selectedShape = (ShapeBase)shape;
                    break;
                }

                // look for entity in the container
                if (shape is IShapeContainer shapeContainer)
                {
                    foreach (IShape shapeInContainer in shapeContainer.Shapes)
                    {
                        if (shapeInContainer.LabelEntity.ID == id)
                        {
                            selectedShape = (ShapeBase)shapeInContainer;
                            break;
                        }
                    }
                }
            }
            return selectedShape;
        }

        public IShape FindShapeByName (string name)
        {
            IShape foundShape = null;

            // look at direct shapes on the label
            foreach (ShapeBase shape in GetShapes())
            {
                if (name == shape.LabelEntity.Name)
                {
                    foundShape = shape;
                    break;
                }
            }
            return foundShape;
        }

        public IShape FindShapeByLineNumber (int lineNumber)
        {
            IShape foundShape = null;

            // direct shapes on the label
            foreach (IShape shape in GetShapes())
            {
                if (shape.LabelEntity is RichTextEntity entity)
                {
                    if (lineNumber != entity.LineNumber)
                    {
                        continue;
                    }

                    foundShape = shape;
                    break;
                }

                // look for entity in the container
                if (shape is IShapeContainer container)
                {
                    foreach (var containedShape in container.Shapes)
                    {
                        var containedEntity = containedShape.LabelEntity as RichTextEntity;
                        if (containedEntity.LineNumber == lineNumber)
                        {
                            foundShape = containedShape;
                            break;
                        }
                    }
                }
            }

            return foundShape;
        }

        /// <summary>
        /// Adds the visual to label.
        /// </summary>
        /// <param name="visual">The visual.</param>
        public void AddVisualToLabel(UIElement visual)
        {
            if (!Children.Contains(visual))
            {
                Children.Add(visual);
                // Preprinted graphics are made hit-test invisible so clicks reach the shapes
                // beneath.
                UpdateIsHitTestVisible(visual as ShapeBase);

                var sg = this.SelectionGroup;
                if (this.Children.Contains(sg))
                {
                    // Removing and re-adding the selection group keeps it the last child, so
                    // handles draw above every shape added after it.
                    this.Children.Remove(sg);
                }
                this.Children.Add(sg);
            }
        }

        public void RemoveVisualFromLabel (UIElement visual)
        {
            var focusedElement = visual;
            if (focusedElement != null && focusedElement.IsFocused)
            {
                // find a different element to set the focus
                bool settingFocus = false;
                var scope = FocusManager.GetFocusScope(focusedElement);
                for (DependencyObject ancestor = VisualTreeHelper.GetParent(focusedElement);
                        ancestor != null && !settingFocus;
                        ancestor = VisualTreeHelper.GetParent(ancestor))
                {
                    IInputElement ancestorElement = ancestor as IInputElement;
                    if (ancestorElement.Focusable)
                    {
                        FocusManager.SetFocusedElement(scope, ancestorElement);
                        settingFocus = true;
                    }
                }
            }

            if (Children.Contains(visual))
            {
                if (visual is IShape)
                {
                    ((IShape)visual).ShapeRemovingFromLabel();
                    this.RaiseShapeRemovingFromLabel((IShape)visual);
                }
                Children.Remove(visual);
                // Also detached logically, so a later AddVisualToLabel can parent it again.
                RemoveLogicalChild(visual);
            }
        }

        /// <summary>
        /// Matches by reference to the entity object, not by ID, and looks one level into
        /// containers.
        /// </summary>
        public IShape FindShapeByLabelEntity(EntityBase labelEntity)
        {
            // find the correct shape
            var children = Children.OfType<IShape>();
            foreach (IShape shape in children)
            {
                if (!ReferenceEquals(shape, SelectionGroup))
                {
                    if (shape.LabelEntity == labelEntity)
                    {
                        return shape;
                    }
                    else
                    {
                        var shapeContainer = shape as IShapeContainer;
                        if (shapeContainer != null)
                        {
                            foreach (IShape innerShape in shapeContainer.Shapes)
                            {
                                if (innerShape.LabelEntity == labelEntity)
                                {
                                    return innerShape;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }
        #endregion

        #region Label Editing Methods

        /// <summary>
        /// Rebuilds everything: zones, background and shapes. RebuildingShapeList mutes selection
        /// events during the rebuild. The previous value is restored so nested rebuilds stay muted
        /// until the outer one ends.
        /// </summary>
        public void ReCreateLabelDrawingParts()
        {
            bool needToResetRebuildState = RebuildingShapeList;
            RebuildingShapeList = true;

            // Deselection comes before Children.Clear so shapes still on the label can update the
            // selection manager.
            DeselectAllShapes(); // deselect all shapes first

            Children.Clear();
            CreateLabelDrawingParts();
            // recreate all the shapes for this label
            RefreshLabelShapes();
            RebuildingShapeList = needToResetRebuildState;
        }

        /// <summary>
        /// Refreshes the grids.
        /// </summary>
        public void RefreshGrids()
        {
            foreach (GridElement gridElement in Children.OfType<GridElement>())
            {
                gridElement.ZoomFactor = EditorSurfaceProperties.ZoomFactor;
            }
        }

        /// <summary>
        /// Sets the grids visibility.
        /// </summary>
        /// <param name="isVisible">if set to <c>true</c> [is visible].</param>
        public void SetGridsVisibility(bool isVisible)
        {
            if (isVisible && !Children.OfType<GridElement>().Any())
            {
                CreateAndAddGridElement();
            }

            foreach (GridElement element in Children.OfType<GridElement>())
            {
                element.Visibility = isVisible ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>
        /// Creates the label drawing parts.
        /// </summary>
        public void CreateLabelDrawingParts()
        {
            CreateZones();

            // make sure the background rectangle is alway located below shapes
            if (!EditorSurfaceProperties.AutoSizeLabel)
            {
                if (EditorSurfaceProperties.AllowResizeLabelOnAutoSize || EditorSurfaceProperties.ChangeSingleLabelSize)
                {
                    SolidColorBrush colorBrush = new SolidColorBrush(UnprintableColor);
                    Rectangle newRect = new Rectangle();
                    this.Background = colorBrush;

                    newRect.Fill = colorBrush;

                    newRect.StrokeThickness = 0;
                    newRect.Width = CurrentPageSize.Width;
                    newRect.Height = CurrentPageSize.Height;
                    SetLeft(newRect, 0);
                    SetTop(newRect, 0);
                    Children.Add(newRect);
                }
            }

            foreach (ZoneItem zone in Zones)
            {
                if (zone != null)
                {
                    if (zone.DrawShape != null)
                    {
                        Canvas.SetLeft(zone.DrawShape, zone.BoundsRect.Left);
                        Canvas.SetTop(zone.DrawShape, zone.BoundsRect.Top);
                        Children.Add(zone.DrawShape);
                    }
                    // A grid element is added per zone while ShowGrid is on, so several zones give
                    // several grids.
                    if (EditorSurfaceProperties.ShowGrid)
                    {
                        CreateAndAddGridElement();
                    }
                }
            }
        }

        #region Rebuilding Label Methods

        /// <summary>
        /// Re-selects shapes whose entities the selection manager still lists for this label.
        /// Entries with no shape left on the label are cleared. Events are muted while this runs.
        /// </summary>
        public void RestoreEntitySelectionList()
        {
            bool needToResetVisualSelectionStatus = RestoringVisualSelectionList;
            RestoringVisualSelectionList = true;
            var shapes = GetShapes();
            List<EntityBase> createdEntities = new List<EntityBase>();
            foreach (IShape shape in shapes)
            {
                if (shape.LabelEntity != null)
                {
                    createdEntities.Add(shape.LabelEntity);
                    if (SelectionManager.IsEntitySelectedOnLabel(shape.LabelEntity, LabelNumber, this.Region))
                    {
                        SelectTheShape(shape);
                    }
                }

                var shapeContainer = shape as IShapeContainer;
                if (shapeContainer != null)
                {
                    foreach (IShape innerShape in shapeContainer.Shapes)
                    {
                        if (innerShape.LabelEntity != null)
                        {
                            createdEntities.Add(innerShape.LabelEntity);
                            if (SelectionManager.IsEntitySelectedOnLabel(innerShape.LabelEntity, LabelNumber, Region))
                            {
                                SelectTheShape(innerShape);
                            }
                        }
                    }
                }
            }
            // createdEntities lists every entity that now has a shape, including those inside
            // containers. Selections outside this list are dropped.
            SelectionManager.CleanupSelectionList(createdEntities, LabelNumber, Region);
            RestoringVisualSelectionList = needToResetVisualSelectionStatus;
        }
        #endregion

        #region Event Triggers

        public void RaiseSelectionResizedEvent(IEnumerable<ResizedEntity> resizedObjects)
        {
            var args = new SelectionResizedEventArgs(SelectionResizedEvent, this, resizedObjects);
            RaiseEvent(args);
        }

        public void RaiseEndCloseEditingEvent()
        {
            var args = new EndCloseEditingEventArgs(EndCloseEditingEvent, this);
            RaiseEvent(args);
        }
        /// <summary>
        /// Raises the selection changed event.
        /// </summary>
        public void RaiseSelectionChangedEvent()
        {
            if (EditorSurfaceProperties.SelectionChangedController.AllowRaiseSelectionChangedEvent
                && !RestoringVisualSelectionList
                && !RebuildingShapeList)
            {
                RaiseEvent(new RoutedEventArgs(Label.SelectionChangedEvent, this));
            }
        }

        /// <summary>
        /// Raises the shape created event.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public void RaiseShapeCreatedEvent(IShape shape)
        {
            var args = new ShapeCreatedEventArgs(Label.ShapeCreatedEvent, shape);
            RaiseEvent(args);
        }

        public void RaiseShapeAddedToLabelEvent(IShape shape)
        {
            ShapeAddedToLabelEventArgs e = new ShapeAddedToLabelEventArgs(Label.ShapeAddedToLabelEvent, this);
            e.Source = shape;
            RaiseEvent(e);
        }

        public void RaiseShapeRemovingFromLabel(IShape shape)
        {
            var e = new RoutedEventArgs(ShapeRemovingFromLabelEvent, shape);
            RaiseEvent(e);
        }
        /// <summary>
        /// Raises the shape selected event.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public void RaiseShapeSelected(IShape shape)
        {
            if (!RestoringVisualSelectionList && !RebuildingShapeList)
            {
                var args = new RoutedEventArgs(Label.ShapeSelectedEvent, shape);
                RaiseEvent(args);
            }
        }

        /// <summary>
        /// Raises the shape deselected event.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public void RaiseShapeDeselected(IShape shape)
        {
            if (!RestoringVisualSelectionList && !RebuildingShapeList)
            {
                var args = new RoutedEventArgs(Label.ShapeDeselectedEvent, shape);
                RaiseEvent(args);
            }
        }
        /// <summary>
        /// Raises the label selected event.
        /// </summary>
        public void RaiseLabelSelected()
        {
            var args = new RoutedEventArgs(Label.LabelSelectedEvent, this);
            RaiseEvent(args);
        }

        public void RaiseLabelDeselected()
        {
            var args = new RoutedEventArgs(Label.LabelDeselectedEvent, this);
            RaiseEvent(args);
        }
        #endregion

        #region Bounds functions

        /// <summary>
        /// Determines whether the specified rect is inside a printable zone.
        /// </summary>
        /// <param name="theRect">The rect.</param>
        /// <returns>
        ///   <c>true</c> if the specified rect is printable; otherwise, <c>false</c>.
        /// </returns>
        public bool IsInsidePrintableZoneCompletely(Rect theRect)
        {
            // explicitly round the edges (otherwise we'll perpetually be a fraction of pixle off and we'll see constant movement towards the boundary)
            Rect roundedRect = theRect.Round(3);
            // Roughly a cut: returns false if the rect overlaps any print zone without lying fully
            // inside it. A rect that does not touch a print zone at all does not fail.
            foreach (ZoneItem zone in Zones)
            {
                if (zone.Type == ZoneType.Print)
                {
                    // Contains != IntersectsWith is true only when the rect intersects but is not
                    // contained. A rect wholly inside, or wholly outside, a zone gives false here.
                    var isOutside = zone.BoundsRect.Contains(roundedRect) != zone.BoundsRect.IntersectsWith(roundedRect);
                    if (isOutside)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified rect contains the given rect.
        /// </summary>
        /// <param name="theRect">The rect.</param>
        /// <returns>
        ///   <c>true</c> if the specified rect contains the given rect; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(Rect theRect)
        {
            // PercentageAllowedOffLabel lets a shape hang past the label by that share of its own
            // size. 10% on a 200-wide shape gives a 20-dot margin on each side.
            var marginPercent = EditorSurfaceProperties.SelectionProperties.PercentageAllowedOffLabel / 100;
            var HMargin = theRect.Width * marginPercent;
            var VMargin = theRect.Height * marginPercent;
            // The bounds grow by the margin on all four sides, so a rect may start at -HMargin.
            Rect labelBounds = new Rect(-HMargin, -VMargin, this.ActualWidth + HMargin * 2, this.ActualHeight + VMargin * 2);
            return labelBounds.Contains(theRect);
        }

        /// <summary>
        /// Determines whether the point is within the bounds of the label.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified rect is printable; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(Point point)
        {
            // A point is treated as a 1×1 rect so it uses the same margin rule. With a non-zero
            // percentage the margin is tiny, and a point is effectively checked against the plain
            // label.
            Rect pointRect = new Rect(point.X, point.Y, 1, 1);
            return Contains(pointRect);
        }

        /// <summary>
        /// Constrains the rect to the label.
        /// </summary>
        /// <param name="theRect">The rect.</param>
        /// <returns>the distance that the passed in rect has been shifted by</returns>
        public TranslateTransform ConstrainRectToLabel(Rect theRect)
        {
            TranslateTransform offset = new TranslateTransform(0, 0);

            var marginPercent = EditorSurfaceProperties.SelectionProperties.PercentageAllowedOffLabel / 100;
            var HMargin = theRect.Width * marginPercent;
            var VMargin = theRect.Height * marginPercent;

            if (!Contains(theRect) && ConstrainObjectsOnLabel)
            {
                // if the rect is off the label
                if (theRect.Left < -HMargin)
                {
                    // move the rect to the right
                    offset.X = (Math.Abs(theRect.Left)) - HMargin;
                }

                if (theRect.Top < -VMargin)
                {
                    // move the rect down
                    offset.Y = Math.Abs(theRect.Top) - VMargin;
                }

                // we need to fine tune the boundary otherwise the shape may go off the label, if we choose the boundary below (Right or Down)
                double fineValue = 0.01;
                if (theRect.Right > this.ActualWidth + HMargin)
                {
                    // if (proportional width (or height) > label width, then move rect left by the diff between right and label
                    if ((theRect.Width + fineValue) >= (this.ActualWidth + HMargin))
                    {
                        offset.X = -(theRect.Left);
                    }
                    else
                    {
                        // Shifts left so the right edge sits 0.01 inside the right margin. Label
                        // 300, margin 10 and right 330 give 300 - 0.01 - 330 + 10 = -20.01.
                        offset.X = this.ActualWidth - fineValue - theRect.Right + HMargin;
                    }
                }

                if (theRect.Bottom > this.ActualHeight + VMargin)
                {
                    // if (proportional width (or height) > label height, then move rect up by the diff between bottom and label
                    if ((theRect.Height + fineValue) >= (this.ActualHeight + VMargin))
                    {
                        offset.Y = -(theRect.Top);
                    }
                    else
                    {
                        // Same rule vertically for the bottom edge.
                        offset.Y = this.ActualHeight - fineValue - theRect.Bottom + VMargin;
                    }
                }
            }
            // return the distance the the passed in rect has been shifted right
            return offset;
        }
        public bool ZoneContains(Rect rectangle)
        {
            // Uses the print zone chosen for the rect and widens it by 0.01, so a shape placed
            // exactly on the right or bottom edge still counts after rounding.
            int closestZone = FindClosestPrintZoneAbsoluteIndex(rectangle);
            ZoneItem zoneItem = Zones[closestZone];
            double fineValue = 0.01;
            if (new Rect(zoneItem.BoundsRect.X, zoneItem.BoundsRect.Y, zoneItem.BoundsRect.Width + fineValue, zoneItem.BoundsRect.Height + fineValue)
                    .ContainsWithRound(rectangle, 3))
            {
                return true;
            }
            return false;
        }

        public bool ZoneContains(Point point)
        {
            int closestZone = this.FindClosestPrintZoneAbsoluteIndex(point);
            return Zones[closestZone].BoundsRect.ContainsWithRound(point, 3);
        }

        /// <summary>
        /// Constrains the point to label.
        /// </summary>
        /// <param name="thePoint">The point.</param>
        /// <returns></returns>
        public Point ConstrainPointToLabel(Point thePoint)
        {
            var marginPercent = EditorSurfaceProperties.SelectionProperties.PercentageAllowedOffLabel / 100;
            Rect labelBounds = new Rect(0, 0, this.ActualWidth , this.ActualHeight );
            if (!labelBounds.Contains(thePoint) && ConstrainObjectsOnLabel)
            {
                // figure out which point should be constrained
                double newX = Math.Min(thePoint.X, labelBounds.Right);
                double newY = Math.Min(thePoint.Y, labelBounds.Bottom);
 
                //if the rect is off the label
                newX = Math.Max(labelBounds.Left, newX);
 
                //if the rect is off the label
                newY = Math.Max(labelBounds.Top, newY);
                thePoint = new Point(newX, newY);
            }
            return thePoint;
        }

        /// <summary>
        /// Takes the point passed in and points it toward the closest grid intersect.
        /// </summary>
        /// <param name="thePoint">Point with x and y in dots.</param>
        /// <returns></returns>
        public Point SnapPointToGrid(Point thePoint)
        {
            if (EditorSurfaceProperties.SnapToGrid)
            {
                double x1;
                double y1;

                double x = thePoint.X;
                double y = thePoint.Y;


                if (EditorSurfaceProperties.UnitOfMeasure == RulerUnit.Inch)
                {
                    // convert dots to inches so we can find the closest approximation
                    var baseX = x.DotsToInches();
                    var baseY = y.DotsToInches();

                    // now figure out the closest grid interval
                    double gridSpacing = EditorSurfaceProperties.SnapSpacing;
                    // Spacing 0.125 inch and x = 0.3 inch give 0.3 / 0.125 = 2.4, rounding to 2,
                    // so the result is 0.25 inch.
                    x1 = (double)baseX / gridSpacing;
                    y1 = (double)baseY / gridSpacing;
                    // Math.Round rounds halves to even by default, so exactly 2.5 intervals goes
                    // to 2.
                    int x1A = (int)Math.Round(x1);
                    int y1A = (int)Math.Round(y1);
                    x1 = x1A * gridSpacing;
                    y1 = y1A * gridSpacing;

                    // convert back to dots
                    x = x1.InchesToDots();
                    y = y1.InchesToDots();
                }
                else
                {
                    double baseX;
                    double baseY;

                    // convert dots to mm so we can find the closest approximation
                    baseX = x.DotsToMM();
                    baseY = y.DotsToMM();

                    // now figure out the closest grid interval
                    double gridSpacingInInches = EditorSurfaceProperties.SnapSpacing;
                    double gridSpacing = gridSpacingInInches.InchesToMM();
                    // Spacings below 0.9 mm become 0.5 mm; others are rounded to whole mm. 0.0625
                    // inch ≈ 1.59 mm gives 2 mm.
                    gridSpacing = (gridSpacing < 0.9) ? 0.5d : gridSpacing.Round(0);
                    x1 = (double)baseX / gridSpacing;
                    y1 = (double)baseY / gridSpacing;
                    int x1A = (int)Math.Round(x1);
                    int y1A = (int)Math.Round(y1);
                    x1 = x1A * gridSpacing;
                    y1 = y1A * gridSpacing;

                    // convert back to dots
                    x = x1.MMToDots();
                    y = y1.MMToDots();
                }
                thePoint = new Point(x, y);
            }

            return thePoint;
        }
        #endregion

        #endregion

        #region Selection Manager Methods / selection manager proxies
        /// <summary>
        /// Selects the shape.
        /// </summary>
        /// <param name="selectedShape">The selected shape.</param>
        public void SelectTheShape (IShape selectedShape)
        {
            bool needToAdvanceFocus = false;
            if (!EditorSurfaceProperties.IsLineMode)
            {
                needToAdvanceFocus = SelectTheShapeInternal(selectedShape);
            }
            else
            {
                // gather up RTPs that are linked to one another
                var zoneContainer = selectedShape.ParentGroup?.LabelEntity as ZoneContainerEntity;
                var rtp = selectedShape.LabelEntity as RichTextEntity;

                // if it's a wiremark link it to other wiremarks
                if (zoneContainer != null && zoneContainer.IsWiremarked)
                {
                    // select the selected shape if not a generated wire marker
                    if (rtp != null && !rtp.IsWiremarkGenerated())
                    {
                        needToAdvanceFocus |= SelectTheShapeInternal(selectedShape);
                    }

                    // select the wiremark links
                    var selectedWiremarkEntity = zoneContainer.GetParentWiremarkedEntity(rtp);
                    var wireMarkedLinkEntites = zoneContainer.GetWiremarkedLinkedEntities(selectedWiremarkEntity);
                    foreach (var wmEntity in wireMarkedLinkEntites)
                    {
                        if (wmEntity != null && wmEntity.Value == selectedWiremarkEntity.Value)
                        {
                            needToAdvanceFocus |= SelectTheShapeInternal(FindShapeByLabelEntity(wmEntity));
                        }
                    }
                }
                else // otherwise just select the shape
                {
                    needToAdvanceFocus = SelectTheShapeInternal(selectedShape);
                }
            }

            // Redraw and handle layout run only if something was newly selected. Selecting an
            // already selected shape does nothing here.
            if (needToAdvanceFocus)
            {
                selectedShape.Draw();
                SelectionGroup.MoveAndDrawHandles();
                foreach (IShape shape in SelectionGroup.Shapes)
                {
                    if (!ReferenceEquals(shape, selectedShape))
                    {
                        shape.MoveAndDrawHandles();
                    }
                }

                var labelBounds = new Rect(0, 0, this.ActualWidth, this.ActualHeight);
                ((ShapeBase)selectedShape).CheckHandleOnLabel(labelBounds);
                RaiseSelectionChangedEvent();
            }
        }

        /// <summary>
        /// Selects the shape internal.
        /// </summary>
        /// <param name="theShape">The shape.</param>
        /// <returns></returns>
        internal bool SelectTheShapeInternal(IShape theShape)
        {
            if (theShape == null)
            {
                return false;
            }

            if (ReferenceEquals(theShape, SelectionGroup))
            {
                return false;
            }

            bool retVal = false;
            // add it to the selection list so that we don't keep adding it
            if (!SelectionGroup.Shapes.Contains(theShape))
            {
                SelectionGroup.AddShape(theShape);
                theShape.Select();
                SelectionGroup.Select();
                if (theShape.LabelEntity != null)
                {
                    SelectionManager.SelectLabelEntity(theShape.LabelEntity, LabelNumber, Region);
                }
                retVal = true;
                RaiseShapeSelected(theShape);
            }
            return retVal;
        }

        /// <summary>
        /// Same swap and unit conversion as CalculateLabelSize, but ignores any per-label override.
        /// </summary>
        internal static Size CalculateOrientedLabelSize(LabelPartInfo partInfo)
        {
            bool invertMeasurements = (partInfo.OutputOrientation == LabelOutputOrientation.Portrait);
            double width = (invertMeasurements) ? partInfo.Width : partInfo.Height;
            double height = (invertMeasurements) ? partInfo.Height : partInfo.Width;
            // convert to inches
            width = (width / 10000d).InchesToDots();
            height = (height / 10000d).InchesToDots();
            return new Size(
                    width,
                    height);
        }

        /// <summary>
        /// Deselects the shape.
        /// </summary>
        public void DeselectTheShape (IShape theShape)
        {
            bool needToDeselect = false;
            if (!EditorSurfaceProperties.IsLineMode)
            {
                needToDeselect |= DeselectTheShapeInternal(theShape);
            }
            else
            {
                if (theShape is IStackedTextShape)
                {
                    needToDeselect |= DeselectTheShapeInternal(theShape);
                }
                else if (theShape.ParentGroup is StackedTextShape parentGroup)
                {
                    if (parentGroup.IsWiremarkMode)
                    {
                        // deselect all shapes involved in the wiremark
                        var selectedEntity = theShape.LabelEntity as RichTextEntity;
                        var zoneContainer = parentGroup.GetZoneContainer();
                        var linkedEntities = zoneContainer.GetWiremarkedLinkedEntities(selectedEntity);
                        foreach (var entity in linkedEntities)
                        {
                            var shapeToDeselect = GetShapeByEntityID(entity.ID);
                            needToDeselect |= DeselectTheShapeInternal(shapeToDeselect);
                        }
                    }

                    if (theShape.IsSelected)
                    {
                        needToDeselect |= DeselectTheShapeInternal(theShape);
                    }
                }
            }

            if (needToDeselect)
            {
                SelectionGroup.Draw();
                theShape.Draw();
                SelectionGroup.MoveAndDrawHandles();
                foreach (IShape shape in SelectionGroup.Shapes)
                {
                    if (!ReferenceEquals(shape, theShape))
                    {
                        shape.MoveAndDrawHandles();
                    }
                }
                RaiseSelectionChangedEvent();
            }
        }

        /// <summary>
        /// Deselects the shape internal.
        /// </summary>
        /// <param name="theShape">The shape.</param>
        /// <returns></returns>
        internal bool DeselectTheShapeInternal(IShape theShape)
        {
            bool retval = false;
            if (SelectionGroup.Shapes.Contains(theShape))
            {
                // With one shape left the group itself is deselected before the shape, so no empty
                // group keeps handles.
                if (SelectionGroup.Shapes.Count < 2)
                {
                    SelectionGroup.Deselect();
                }
                theShape.Deselect();

                // remove it from the selection list
                if (theShape.LabelEntity != null)
                {
                    SelectionManager.DeselectLabelEntity(theShape.LabelEntity, LabelNumber, Region);
                }
                SelectionGroup.RemoveShape(theShape);

                retval = true;
                RaiseShapeDeselected(theShape);
            }
            return retval;
        }

        /// <summary>
        /// Deselects all shapes.
        /// </summary>
        public void DeselectAllShapes()
        {
            if (SelectionGroup.Shapes.Count > 0)
            {
                var shapes = SelectionGroup.Shapes;
                // ToList takes a copy; the list is then cleared in one step after the loops.
                foreach (IShape currentShape in shapes.ToList())
                {
                    currentShape.Deselect();
                    currentShape.SelectionGroup = null;
                    currentShape.Draw();
                }
                if (!RebuildingShapeList)
                {
                    // remove it from the selection list
                    SelectionManager.DeselectAllEntitiesOnLabel(LabelNumber, Region);
                }

                foreach (IShape shape in SelectionGroup.Shapes)
                {
                    RaiseShapeDeselected(shape);
                }

                SelectionGroup.Shapes.Clear();
                SelectionGroup.Deselect();
                RaiseSelectionChangedEvent();
            }
        }
        #endregion

        #region Label Manipulation Methods
        /// <summary>
        /// Refreshes the label shapes.
        /// </summary>
        public void RefreshLabelShapes()
        {
            bool needToResetRebuildState = RebuildingShapeList;
            RebuildingShapeList = true;

            DeselectAllShapes();

            bool savedDirtyBitStatus = DirtyBit;
            var shapesArray = GetShapes().ToList();

            foreach (IShape shape in shapesArray)
            {
                RemoveVisualFromLabel(shape as UIElement);
            }
            CreateShapeUsingLabelEntities();
            // If the line-mode resize ran, it already updated the zones.
            if (!ResizeContinuousLineModeLabelToFitStackedTextShape())
            {
                UpdateZones();
            }

            DirtyBit = savedDirtyBitStatus;
            RebuildingShapeList = needToResetRebuildState;
            RaiseEvent(new RoutedEventArgs(DrawObjectAddRemovedEvent, this));
        }

        /// <summary>
        /// Same as RefreshLabelShapes without the add/remove notification.
        /// </summary>
        public void RefreshLabelShapesNoNotify()
        {
            bool needToResetRebuildState = RebuildingShapeList;
            RebuildingShapeList = true;

            DeselectAllShapes();

            bool savedDirtyBitStatus = DirtyBit;
            var shapesArray = GetShapes().ToList();

            foreach (IShape shape in shapesArray)
            {
                RemoveVisualFromLabel(shape as UIElement);
            }
            CreateShapeUsingLabelEntities();
            if (!ResizeContinuousLineModeLabelToFitStackedTextShape())
            {
                UpdateZones();
            }

            DirtyBit = savedDirtyBitStatus;
            RebuildingShapeList = needToResetRebuildState;
        }

        public void ScaleShapes (double scaleFactor)
        {
            foreach (IShape shape in GetShapes())
            {
                shape.ScaleShape(scaleFactor);
            }
        }

        public void RedrawAllShapes()
        {
            foreach (IShape shape in GetShapes())
            {
                shape.Draw();
            }
        }

        /// <summary>
        /// Turns a preview shape into a finished shape and it to the label
        /// </summary>
        /// <param name="newShape">The new shape.</param>
        public void AddShapeToLabel(IShape newShape)
        {
            AddVisualToLabel(newShape as UIElement);

            if (newShape.LabelEntity != null)
            {
                this.Region.AddLabelEntity(newShape.LabelEntity, LabelNumber, LabelNumber);
                ((ShapeBase)newShape).InvalidateZOrder();
            }
            DirtyBit = true;
            newShape.Draw();
            if (ParentLabelSurface != null)
            {
                ParentLabelSurface.SetPrintableVisual();
            }
            newShape.ShapeAddedToLabel();
            RaiseShapeAddedToLabelEvent(newShape);
            this.RaiseEvent(new RoutedEventArgs(DrawObjectAddRemovedEvent, this));
        }

        /// <summary>
        /// Used to trigger re-ordering the z-order of all labels
        /// </summary>
        public void InvalidateZOrders()
        {
            List<ShapeBase> sbs = GetShapes().OfType<ShapeBase>().ToList();
            sbs.ForEach(s => s.InvalidateZOrder());
        }

        /// <summary>
        /// Finishes the shape preview.
        /// </summary>
        /// <param name="shapePreview">The shape preview.</param>
        /// <param name="shape">The shape.</param>
        /// <returns></returns>
        public bool FinishShapePreview(IShapePreview shapePreview, IShape shape)
        {
            // The preview is removed before the real shape is added, so the two never sit on the
            // label together.
            if (shapePreview != null)
            {
                RemoveVisualFromLabel(shapePreview as UIElement);
            }

            RaiseShapeCreatedEvent(shape);
         
            AddShapeToLabel(shape);
            SelectTheShape(shape);
            return true;
        }

        public void AddPreviewShape(IShapePreview shapePreview)
        {
            var child = shapePreview as UIElement;
            if (child != null)
            {
                if (shapePreview.LabelEntity != null)
                {
                    // Fractional ZOrder is scaled by 10000 to fit Panel's int z-index: 0.0123
                    // gives 123. Previews without an entity go on top.
                    Panel.SetZIndex(child, (int)(shapePreview.LabelEntity.ZOrder * 10000d));
                }
                else
                {
                    Panel.SetZIndex(child, int.MaxValue);
                }
                if (!Children.Contains(child))
                {
                    AddVisualToLabel(child);
                }
            }
            shapePreview.Draw();
        }

        public void UpdatePrintableVisual()
        {
            if (ParentLabelSurface != null)
            {
                ParentLabelSurface.SetPrintableVisual();
            }
        }
        /// <summary>
        /// Removes the shape from label.
        /// </summary>
        /// <param name="shape">The shape.</param>
        public void RemoveShapeFromLabel(IShape shape)
        {

            // Deselected first so selection state is cleared before the visual and entity go away.
            if (shape.IsSelected)
            {
                DeselectTheShape(shape);
            }

            RemoveVisualFromLabel(shape as UIElement);
            Region.RemoveLabelEntity(shape.LabelEntity, LabelNumber, true, false);
            DirtyBit = true;
            RaiseEvent(new RoutedEventArgs(DrawObjectAddRemovedEvent, this));
        }

        /// <summary>
        /// move the selected shapes to be aligned to their bounding box top, bottom, etc.
        /// </summary>
        /// <returns></returns>
        public void AlignShapes(Alignment alignType)
        {
            //the first shape should be the boundaing box always in the Sections. Start with its bouding rect
            Rect controllingRect = SelectionGroup.Shapes[0].RotatedBoundsInDots;
            var labelRotationHelper = new LabelRotationHelper(this);

            // The change block groups all moves into one editor change.
            using (EditorSurfaceProperties.DeclareChangeBlock())
            {
                // now go through the shapes and align them
                foreach (IShape shape in SelectionGroup.Shapes)
                {
                    DirtyBit = true;
                    Rect currentRect = shape.RotatedBoundsInDots;
                    Rect controllingRectHelper = controllingRect;

                    // Both rectangles are rotated the same way so edges compare as the user sees
                    // them. The move is rotated back before it is applied.
                    labelRotationHelper.ApplyRotationAtLabelCenter(ref currentRect);
                    labelRotationHelper.ApplyRotationAtLabelCenter(ref controllingRectHelper);

                    Vector vec = new Vector();

                    switch (alignType)
                    {
                        case Alignment.Bottom:
                            vec.Y = controllingRectHelper.Bottom - currentRect.Bottom;
                            break;

                        case Alignment.Top:
                            vec.Y = controllingRectHelper.Top - currentRect.Top;
                            break;

                        case Alignment.Middle:
                            // Averages the top and bottom gaps, which equals the gap between
                            // centres. Tops 10 versus 30 and bottoms 50 versus 60 give
                            // ((10-30)+(50-60)) / 2 = -15.
                            vec.Y = (controllingRectHelper.Top - currentRect.Top) + controllingRectHelper.Bottom - currentRect.Bottom;
                            vec.Y = vec.Y / 2;
                            break;

                        case Alignment.Right:
                            vec.X = controllingRectHelper.Right - currentRect.Right;
                            break;

                        case Alignment.Left:
                            vec.X = controllingRectHelper.Left - currentRect.Left;
                            break;

                        case Alignment.Center:
                            // Same averaging on X, which yields the difference between horizontal
                            // centres.
                            vec.X = controllingRectHelper.Left - currentRect.Left + controllingRectHelper.Right - currentRect.Right;
                            vec.X = vec.X / 2;
                            break;
                    }

                    labelRotationHelper.CompensateRotation(ref vec);

                    // The vector is added to the unrotated bounds because MoveShape works in
                    // entity space.
                    Point newPoint = shape.BoundsInDots.TopLeft + vec;

                    shape.MoveShape(newPoint, false);
                    shape.Draw();
                    shape.MoveAndDrawHandles();
                }
            }

            SelectionGroup.MoveAndDrawHandles();
        }

        public void CenterShape(CenterObject centerType, IShape shape)
        {
            AlignObject(centerType, shape);
        }

        public void CenterObjects(CenterObject centerType)
        {
            AlignObject(centerType, SelectionGroup);
        }

        /// <summary>
        /// Selects this label
        /// </summary>
        public void SelectLabel()
        {
            IsSelected = true;
            UpdateBackgroundRectangle();
            RaiseLabelSelected();
            EnsureLastPrintableNumber();
        }

        /// <summary>
        /// Deselects this label
        /// </summary>
        public void DeselectLabel()
        {
            IsSelected = false;
            UpdateBackgroundRectangle();
            DeselectAllShapes();
            // Deselection raises per-shape events before the label deselected event.
            RaiseLabelDeselected();

            // The last-printable marker is refreshed only when this label is at or past the
            // current last printable label.
            if (this.LabelNumber >= this.Region.LabelContents.LastPrintableLabelNbr)
            {
                EnsureLastPrintableNumber();
            }
        }

        /// <summary>
        /// Selects the shape on this label based on the direction (top, bottom, left, right, first, last)
        /// </summary>
        /// <param name="location">Direction</param>
        public void SelectTheShape(ShapeDirection location)
        {
            double locationValue = -1;
            IShape validShape = null;
            switch (location)
            {
                case ShapeDirection.First:
                    foreach (var shape in GetShapes())
                    {
                        if (shape.CanSelect)
                        {
                            validShape = shape;
                            break;
                        }
                    }
                    break;

                case ShapeDirection.Last:
                    foreach (var shape in GetShapes().Reverse())
                    {
                        if (shape.CanSelect)
                        {
                            validShape = shape;
                            break;
                        }
                    }
                    break;

                case ShapeDirection.Top:
                    locationValue = Double.MaxValue;
                    foreach (var shape in GetShapes())
                    {
                        if (shape.BoundsInInches.Y < locationValue && shape.CanSelect)
                        {
                            locationValue = shape.BoundsInInches.Y;
                            validShape = shape;
                        }
                    }
                    break;

                case ShapeDirection.Bottom:
                    // Bottom and Right start at -1, below any real position, so the first
                    // selectable shape always beats it.
                    foreach (var shape in GetShapes())
                    {
                        if (shape.BoundsInInches.Y > locationValue && shape.CanSelect)
                        {
                            locationValue = shape.BoundsInInches.Y;
                            validShape = shape;
                        }
                    }
                    break;

                case ShapeDirection.Left:
                    locationValue = Double.MaxValue;
                    foreach (var shape in GetShapes())
                    {
                        if (shape.BoundsInInches.X < locationValue && shape.CanSelect)
                        {
                            locationValue = shape.BoundsInInches.X;
                            validShape = shape;
                        }
                    }
                    break;

                case ShapeDirection.Right:
                    foreach (var shape in GetShapes())
                    {
                        if (shape.BoundsInInches.X > locationValue && shape.CanSelect)
                        {
                            locationValue = shape.BoundsInInches.X;
                            validShape = shape;
                        }
                    }
                    break;
            }

            if (validShape != null)
            {
                SelectTheShape(validShape);
            }
        }

        public void NotifyAllShapesAddedToLabel()
        {
            foreach (var shape in GetShapes())
            {
                RaiseShapeAddedToLabelEvent(shape);
            }
        }

        public void NotifyAllShapesRemovingFromLabel()
        {
            foreach (var shape in GetShapes())
            {
                RaiseShapeRemovingFromLabel(shape);
            }
        }

        public bool CanMoveToNextElement(IShape currentElement)
        {
            if (currentElement == null)
                return false;

            // Next and previous follow child order (z-order), not position. Children that are not
            // shapes, such as zones or grids, are skipped. A shape not among the children gives
            // IndexOf -1, so the search starts at index 0.
            int index = Children.IndexOf(currentElement as UIElement) + 1;
            IShape nextShape = null;
            while (nextShape == null && index < Children.Count)
            {
                if (Children[index] as IShape != null)
                {
                    nextShape = Children[index] as IShape;
                }
                index++;
            }

            if (nextShape != null)
            {
                return true;
            }
            return false;
        }

        public bool MoveToNextElement(IShape currentElement)
        {
            if (currentElement == null)
                return false;

            int index = Children.IndexOf(currentElement as UIElement) + 1;
            IShape nextShape = null;
            while (nextShape == null && index < Children.Count)
            {
                if (Children[index] as IShape != null)
                {
                    nextShape = Children[index] as IShape;
                }

                index++;
            }

            if (nextShape != null)
            {
                DeselectTheShape(currentElement);
                SelectTheShape(nextShape);
                return true;
            }
            return false;
        }

        public bool CanMoveToPreviousElement(IShape currentElement)
        {
            if (currentElement == null)
                return false;

            int index = Children.IndexOf(currentElement as UIElement) - 1;
            IShape previousShape = null;
            while (previousShape == null && index >= 0)
            {
                if (Children[index] as IShape != null)
                {
                    previousShape = Children[index] as IShape;
                }
                index--;
            }

            if (previousShape != null)
            {
                return true;
            }
            return false;
        }

        public bool MoveToPreviousElement(IShape currentElement)
        {
            if (currentElement == null)
                return false;

            int index = Children.IndexOf(currentElement as UIElement) - 1;
            IShape previousShape = null;
            while (previousShape == null && index >= 0)
            {
                if (Children[index] as IShape != null)
                {
                    previousShape = Children[index] as IShape;
                }

                index--;
            }

            if (previousShape != null)
            {
                DeselectTheShape(currentElement);
                SelectTheShape(previousShape);
                return true;
            }
            return false;
        }

        public bool MoveToElementAbove(IShape currentShape)
        {
            if (currentShape == null)
                return false;

            double closestVerticalDistance = double.MaxValue;
            IShape closestShape = null;

            foreach (var shape in GetShapes())
            {
                if (!ReferenceEquals(shape, currentShape) && shape.CanSelect)
                {
                    // calculate the vertical distance between the shapes
                    double distance = currentShape.BoundsInInches.Y - shape.BoundsInInches.Y;
                    if (distance > 0 && distance < closestVerticalDistance)
                    {
                        closestVerticalDistance = distance;
                        closestShape = shape;
                    }
                }
            }

            if (closestShape != null)
            {
                DeselectAllShapes();
                SelectTheShape(closestShape);
                return true;
            }
            return false;
        }


        public bool MoveToElementBelow(IShape currentShape)
        {
            if (currentShape == null)
                return false;

            double closestVerticalDistance = double.MaxValue;
            IShape closestShape = null;

            foreach (var shape in GetShapes())
            {
                if (!ReferenceEquals(shape, currentShape) && shape.CanSelect)
                {
                    // calculate the vertical distance between the shapes
                    double distance = shape.BoundsInInches.Y - currentShape.BoundsInInches.Y;
                    if (distance > 0 && distance < closestVerticalDistance)
                    {
                        closestVerticalDistance = distance;
                        closestShape = shape;
                    }
                }
            }

            if (closestShape != null)
            {
                DeselectAllShapes();
                SelectTheShape(closestShape);
                return true;
            }
            return false;
        }

        public bool MoveToElementAtLeft(IShape currentShape)
        {
            if (currentShape == null)
                return false;

            double closestHorizontalDistance = double.MaxValue;
            IShape closestShape = null;

            foreach (var shape in GetShapes())
            {
                if (!ReferenceEquals(shape, currentShape) && shape.CanSelect)
                {
                    // calculate the horizontal distance between the shapes
                    double distance = currentShape.BoundsInInches.X - shape.BoundsInInches.X;
                    if (distance > 0 && distance < closestHorizontalDistance)
                    {
                        closestHorizontalDistance = distance;
                        closestShape = shape;
                    }
                }
            }

            if (closestShape != null)
            {
                DeselectAllShapes();
                SelectTheShape(closestShape);
                return true;
            }

            return false;
        }

        public bool MoveToElementAtRight(IShape currentShape)
        {
            if (currentShape == null)
                return false;

            double closestHorizontalDistance = double.MaxValue;
            IShape closestShape = null;

            foreach (var shape in GetShapes())
            {
                if (!ReferenceEquals(shape, currentShape) && shape.CanSelect)
                {
                    // calculate the horizontal distance between the shapes
                    double distance = shape.BoundsInInches.X - currentShape.BoundsInInches.X;
                    if (distance > 0 && distance < closestHorizontalDistance)
                    {
                        closestHorizontalDistance = distance;
                        closestShape = shape;
                    }
                }
            }

            if (closestShape != null)
            {
                DeselectAllShapes();
                SelectTheShape(closestShape);
                return true;
            }
            return false;
        }

        public void EnsureLastPrintableNumber()
        {
            EditorSurfaceProperties.SetAllPrintableVisuals();
        }

        /// <summary>
        /// Returns the index among print zones only (unprintable zones are skipped). The first zone
        /// that contains the rect wins. If none contains it, the zone with the least overlap area
        /// is picked. -1 means there is no print zone.
        /// </summary>
        public int FindClosestPrintZoneRelativeIndex(Rect boundRect)
        {
            double closestLength = double.MaxValue;
            int targetIndex = -1;
            // find the Zone that holds the most of this rect (fallback on the zone that contains the smallest portion of this bounds)
            int relativeIndex = -1;
            foreach (ZoneItem zone in Zones)
            {
                if (zone.Type == ZoneType.Print)
                {
                    // Counted before the checks, so the index matches
                    // GetPrintableZoneByRelativeIndex.
                    relativeIndex++;
                    // first look to see if one of the zones contains the whole rect
                    if (zone.BoundsRect.ContainsWithRound(boundRect, 3))
                    {
                        targetIndex = relativeIndex;
                        break;
                    }

                    // second, look for the zone that has the least amount of overlap with this rect
                    Rect overlapRect = Rect.Intersect(zone.BoundsRect, boundRect);
                    // now look at the area of the overlap rect
                    double overlapArea = overlapRect.Width * overlapRect.Height;
                    // see if this is the smallest we've come across
                    if (overlapArea < closestLength)
                    {
                        // stash the new poiner to the smallest zone that we've seen so far
                        closestLength = overlapArea;
                        targetIndex = relativeIndex;
                    }
                }
            }

            return targetIndex;
        }

        /// <summary>
        /// Zone containers are counted in entity order on this label.
        /// </summary>
        public ZoneContainerEntity GetZoneContainerByIndex(int index)
        {
            var labelContent = Region.LabelContents.Find(LabelNumber);
            if (labelContent != null)
            {
                var relativeIndex = 0;

                foreach (ZoneContainerEntity zoneContainer in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
                {
                    if (index == relativeIndex)
                    {
                        return zoneContainer;
                    }
                    relativeIndex++;
                }
            }

            return null;
        }

        /// <summary>
        /// The index counts print zones only; it returns null when there are fewer.
        /// </summary>
        public ZoneItem GetPrintableZoneByRelativeIndex(int index)
        {
            ZoneItem retval = null;
            int relativeIndex = 0;
            foreach (ZoneItem zone in Zones)
            {
                if (zone.Type == ZoneType.Print)
                {
                    if (relativeIndex == index)
                    {
                        retval = zone;
                        break;
                    }
                    relativeIndex++;
                }
            }
            return retval;
        }

        /// <summary>
        /// Creates the content and zone containers if missing, then links lines of equal line
        /// number between the first two zone containers. Each RTP stores its partner's ID.
        /// </summary>
        private void EnsureMirrorLinkingForNewLabels()
        {
            var content = Region.LabelContents.Where(e => e.LabelNumber == this.LabelNumber).FirstOrDefault();
            if (content == null)
            {
                Region.LabelContents.Add(new LabelContent(LabelNumber));
                content = Region.LabelContents.Where(e => e.LabelNumber == this.LabelNumber).FirstOrDefault();
            }

            var zoneContainer = content.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault();
            if (zoneContainer == null)
            {
                CreateLabelDrawingParts();
                RefreshLabelShapes();
            }

            var bottomZone = GetZoneContainerByIndex(0);
            var topZone = GetZoneContainerByIndex(1);
            for (int i = 0; i < bottomZone.LabelEntities.OfType<RichTextEntity>().Count(); ++i)
            {
                var bottomRtp = bottomZone != null ? bottomZone.LabelEntities.OfType<RichTextEntity>().Where(a => a.LineNumber == i).FirstOrDefault() : null;
                var topRtp = topZone != null ? topZone.LabelEntities.OfType<RichTextEntity>().Where(a => a.LineNumber == i).FirstOrDefault() : null;

                if (bottomRtp != null && topRtp != null)
                {
                    bottomRtp.SetProperty(ZoneContainerEntity.MirrorLinksToEntitiesKey, topRtp.ID.ToString());
                    topRtp.SetProperty(ZoneContainerEntity.MirrorLinksToEntitiesKey, bottomRtp.ID.ToString());
                }
            }
        }

        private void RotateNewLabelBottomZone()
        {
            bool isRotated = EditorSurfaceProperties.IsRotateEnds;
            if (isRotated)
            {
                var content = Region.LabelContents.Where(e => e.LabelNumber == LabelNumber).FirstOrDefault();
                if (content == null)
                {
                    Region.LabelContents.Add(new LabelContent(LabelNumber));
                    content = Region.LabelContents.Where(e => e.LabelNumber == LabelNumber).FirstOrDefault();
                }

                var zoneContainer = content.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault();
                if (zoneContainer == null)
                {
                    CreateLabelDrawingParts();
                    RefreshLabelShapes();
                }

                RotateBottomZoneLabelContents(content);
            }
        }

        /// <summary>
        /// Works only with exactly two zone containers. The one with the smaller top is rotated 180
        /// degrees, whatever order they were stored in.
        /// </summary>
        private void RotateBottomZoneLabelContents(LabelContent labelContent)
        {
            if (labelContent != null)
            {
                var zoneContainers = labelContent.LabelEntities.OfType<ZoneContainerEntity>();
                if (zoneContainers.Count() != 2)
                {
                    return;
                }

                var bottomZone = zoneContainers.FirstOrDefault();
                var topZone = zoneContainers.LastOrDefault();
                if (bottomZone.ZoneBounds.Top > topZone.ZoneBounds.Top)
                {
                    bottomZone = zoneContainers.LastOrDefault();
                    topZone = zoneContainers.FirstOrDefault();
                }

                topZone.Rotation = 180.0;
            }
        }

        /// <summary>
        /// Snap A Preview Shape's top to other shape tops, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">Our current location for the preview.</param>
        /// <returns></returns>
        private bool SnapTopsIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            // if the tops of the bounding boxes are close
            if (Math.Abs(shape.BoundsInDots.Top - previewShape.Position.Y) <= TransformedAlignDistance())
            {
                // make sure we aren't still aligned already
                if (!AreDoneAligning(previewShape, currentPoint, true))
                {
                    // fix the position of the preview
                    previewShape.Position = new Point(previewShape.Position.X, shape.BoundsInDots.Top);

                    // draw an alignment line
                    var alignmentLine = new AlignmentLine(
                            Math.Min(
                                    shape.BoundsInDots.Left,
                                    previewShape.Position.X),
                            shape.BoundsInDots.Top,
                            Math.Max(
                                    shape.BoundsInDots.Left + shape.BoundsInDots.Width,
                                    previewShape.Position.X + previewShape.Width),
                            shape.BoundsInDots.Top);
                    AddAlignLineToLabel(alignmentLine);

                    retVal = true;
                }
                else
                {
                    // keep the old position by offsetting the current position by the change in position
                    previewShape.Position = new Point(previewShape.Position.X, previewShape.Position.Y - (previewShape.alignmentAnchor.Y - currentPoint.Y));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Snap A Preview Shape's bottom to other shape bottoms, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        private bool SnapBottomsIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            // if the bottoms of the bounding boxes are close
            if (Math.Abs(shape.BoundsInDots.Bottom - previewShape.Bounds.Bottom) <= TransformedAlignDistance())
            {
                // make sure we aren't still aligned already
                if (!AreDoneAligning(previewShape, currentPoint, true))
                {
                    // fix the position of the preview
                    previewShape.Position = new Point(previewShape.Position.X, shape.BoundsInDots.Bottom - previewShape.Bounds.Height);

                    // draw an alignment line
                    var alignmentLine = new AlignmentLine(
                            Math.Min(
                                    shape.BoundsInDots.Left,
                                    previewShape.Position.X),
                            shape.BoundsInDots.Bottom,
                            Math.Max(
                                    shape.BoundsInDots.Left + shape.BoundsInDots.Width,
                                    previewShape.Position.X + previewShape.Width),
                            shape.BoundsInDots.Bottom);
                    AddAlignLineToLabel(alignmentLine);

                    retVal = true;
                }
                else
                {
                    // keep the old position by offsetting the current position by the change in position
                    previewShape.Position = new Point(previewShape.Position.X, previewShape.Position.Y - (previewShape.alignmentAnchor.Y - currentPoint.Y));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Snap A Preview Shape's left side to other shape left sides, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        private bool SnapLeftsIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            // if the lefts of the bounding boxes are close
            if (Math.Abs(shape.BoundsInDots.Left - previewShape.Position.X) <= TransformedAlignDistance())
            {
                // make sure we aren't still aligned already
                if (!AreDoneAligning(previewShape, currentPoint, false))
                {
                    // fix the position of the preview
                    previewShape.Position = new Point(shape.BoundsInDots.Left, previewShape.Position.Y);

                    // draw an alignment line
                    var alignmentLine = new AlignmentLine(
                            shape.BoundsInDots.Left,
                            Math.Min(
                                    shape.BoundsInDots.Top,
                                    previewShape.Position.Y),
                            shape.BoundsInDots.Left,
                            Math.Max(
                                    shape.BoundsInDots.Top + shape.BoundsInDots.Height,
                                    previewShape.Position.Y + previewShape.Height));
                    AddAlignLineToLabel(alignmentLine);

                    retVal = true;
                }
                else
                {
                    // keep the old position by offsetting the current position by the change in position
                    previewShape.Position = new Point(previewShape.Position.X - (previewShape.alignmentAnchor.X - currentPoint.X), previewShape.Position.Y);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Snap A Preview Shape's right side to other shape right sides, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        private bool SnapRightsIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            // if the rights of the bounding boxes are close
            if (Math.Abs(shape.BoundsInDots.Right - previewShape.Bounds.Right) <= TransformedAlignDistance())
            {
                // make sure we aren't still aligned already
                if (!AreDoneAligning(previewShape, currentPoint, false))
                {
                    // fix the position of the preview
                    previewShape.Position = new Point(shape.BoundsInDots.Right - previewShape.Bounds.Width, previewShape.Position.Y);

                    // draw an alignment line
                    var alignmentLine = new AlignmentLine(
                            shape.BoundsInDots.Right,
                            Math.Min(
                                    shape.BoundsInDots.Top,
                                    previewShape.Position.Y),
                            shape.BoundsInDots.Right,
                            Math.Max(
                                    shape.BoundsInDots.Top + shape.BoundsInDots.Height,
                                    previewShape.Position.Y + previewShape.Height));
                    AddAlignLineToLabel(alignmentLine);
                    retVal = true;
                }
                else
                {
                    // keep the old position by offsetting the current position by the change in position
                    previewShape.Position = new Point(previewShape.Position.X - (previewShape.alignmentAnchor.X - currentPoint.X), previewShape.Position.Y);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Snap A Preview Shape's vertical to other shape verticals, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        private bool SnapYMiddlesIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            // find middles
            double middleYShape = (shape.BoundsInDots.Height / 2) + shape.BoundsInDots.Top;
            double middleYPreview = (previewShape.Bounds.Height / 2) + previewShape.Bounds.Top;

            // if the middles are close
            if (Math.Abs(middleYShape - middleYPreview) <= TransformedAlignDistance())
            {
                // make sure we aren't still aligned already
                if (!AreDoneAligning(previewShape, currentPoint, true))
                {
                    // fix the position of the preview
                    previewShape.Position = new Point(
                            previewShape.Position.X, middleYShape - previewShape.Height / 2);

                    // draw an alignment line
                    var alignmentLine = new AlignmentLine(
                            Math.Min(
                                    shape.BoundsInDots.Left,
                                    previewShape.Position.X),
                            middleYShape,
                            Math.Max(
                                    shape.BoundsInDots.Left + shape.BoundsInDots.Width,
                                    previewShape.Position.X + previewShape.Width),
                            middleYShape);
                    AddAlignLineToLabel(alignmentLine);

                    retVal = true;
                }
                else
                {
                    // keep the old position by offsetting the current position by the change in position
                    previewShape.Position = new Point(previewShape.Position.X, previewShape.Position.Y - (previewShape.alignmentAnchor.Y - currentPoint.Y));
                }
            }
            return retVal;
        }

        /// <summary>
        /// Snaps the rich text a preview shape baseline to other shape tops using RichText y offset, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        private bool SnapRichTextYBaseLinesIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            double shapeBaseLine = 0;
            double previewBaseLine = 0;

            RichTextShapePreview richTextPreviewShape = previewShape as RichTextShapePreview;
            RichTextShape richTextShape = shape as RichTextShape;
            // Only snap alignment with another RichTextShape
            if (richTextPreviewShape != null && richTextShape != null)
            {
                var TLShape = richTextShape.UdfRichText.Position.InchesToDots();
                var flowDoc = richTextShape.UdfRichText.Value.ToFlowDocument(); //flowDoc is the RichText
                var range = new TextRange(flowDoc.ContentStart, flowDoc.ContentEnd);

                // Font
                var fontFamilyObject = range.GetPropertyValue(TextElement.FontFamilyProperty);
                var fontFamily = fontFamilyObject as FontFamily;

                // Font Size
                var fontSize = range.GetPropertyValue(TextElement.FontSizeProperty);

                // Font checks
                if ((fontSize == DependencyProperty.UnsetValue) || (fontFamily == DependencyProperty.UnsetValue) || fontFamily == null)
                {
                    return false;
                }

                var fontSizePoints = (double)fontSize;
                FontFamily fontUsed = fontFamily;
                VerticalAlignment vAlign = richTextShape.VerticleTextAlignment;

                //Convert to inches
                fontSizePoints /= 96d;

                //Convert to dots
                fontSizePoints = fontSizePoints.InchesToDots();

                //Multiply points by the fontFamily lineSpacing
                double lineHeight = fontSizePoints * (fontUsed.LineSpacing);

                //Multiply points by the fontfamily Baseline. When you are creating a new RichText it will start from the point y and it will not start from the Baseline
                //that is why we need to add this offset.
                double baseLineOffset = fontSizePoints * fontUsed.Baseline;

                //Get the height of the textBox
                Double regionHeight = richTextShape.UdfRichText.Height;
                Point rect = new Point(richTextShape.UdfRichText.Width, regionHeight).InchesToDots();
                rect.X += TLShape.X;
                rect.Y += TLShape.Y;

                // Line count is newlines + 1. It feeds the Center and Bottom cases, where the text
                // block height is lines × line height.
                int countBreaklines = richTextShape.UdfRichText.Value.Text.Count(x => x == '\n') + 1;

                switch (vAlign)
                {
                    case VerticalAlignment.Top:
                        shapeBaseLine = TLShape.Y + baseLineOffset;
                        break;

                    case VerticalAlignment.Center:
                        // For centred text the block starts at box centre minus half the block
                        // height. Top 0, box bottom 100, line height 20 and 2 lines give 50 - 20 =
                        // 30, then the baseline offset is added.
                        shapeBaseLine = (TLShape.Y + rect.Y) / 2 - (lineHeight * countBreaklines) / 2 + baseLineOffset;
                        break;

                    case VerticalAlignment.Bottom:
                        // For bottom-aligned text the block starts at box bottom minus its full
                        // height.
                        shapeBaseLine = (rect.Y) - (lineHeight * countBreaklines) + baseLineOffset;
                        break;
                }

                //calculate the baseline
                Point TLPreview = richTextPreviewShape.UdfRichText.Position.InchesToDots();
                // Selection font settings can lack a family; without one the preview baseline
                // cannot be computed.
                if (((FontProperties)EditorSurfaceProperties.SelectionProperties.FontProperties).FontFamily == null)
                {
                    return false;
                }
                FontFamily fontFamilyProp = new FontFamily(((FontProperties)EditorSurfaceProperties.SelectionProperties.FontProperties).FontFamily);
                if (((FontProperties)EditorSurfaceProperties.SelectionProperties.FontProperties).FontFamily == null)
                {
                    return false;
                }
                // The selection size is in points (1/72 inch), hence 72 here rather than 96. A
                // missing size defaults to 12 pt.
                var fontSizeProperty = ((FontProperties)EditorSurfaceProperties.SelectionProperties.FontProperties).FontSize ?? 12d;
                //Convert to inches
                fontSizeProperty /= 72;

                //Convert to dots
                fontSizeProperty = fontSizeProperty.InchesToDots();

                //Multiply points by the fontFamily lineSpacing
                double fontPreviewLineHeight = fontSizeProperty * (fontFamilyProp.LineSpacing);

                var VAlignPreview = richTextPreviewShape.UdfRichText.VerticalTextAlignment;

                //Multiply the font size in dots by the font family baseline to get the baseline offset.
                double fontPreviewBaseLineOffset = fontSizeProperty * fontFamilyProp.Baseline;

                //Get the height of the textBox
                Double regionPreviewHeight = richTextPreviewShape.UdfRichText.Height;
                Point rectPreview = new Point(richTextPreviewShape.UdfRichText.Width, regionPreviewHeight).InchesToDots();
                rectPreview.X += TLPreview.X;
                rectPreview.Y += TLPreview.Y;

                int countBreaklineFont = richTextPreviewShape.UdfRichText.Value.Text.Count(x => x == '\n') + 1;
                switch (VAlignPreview)
                {
                    //Find the new valod for the BaseLine(lower part of the "E") for the font
                    case VerticalAlignment.Top:
                        previewBaseLine = TLPreview.Y + fontPreviewBaseLineOffset;
                        break;

                    case VerticalAlignment.Center:
                        previewBaseLine = (TLPreview.Y + rectPreview.Y) / 2 - ((fontPreviewLineHeight * countBreaklineFont) / 2) + fontPreviewBaseLineOffset;
                        break;

                    case VerticalAlignment.Bottom:
                        previewBaseLine = (rectPreview.Y) - (fontPreviewLineHeight * countBreaklineFont) + fontPreviewBaseLineOffset;
                        break;
                }

                // if the YBaseLines are close
                if (Math.Abs(shapeBaseLine - previewBaseLine) <= TransformedAlignDistance())
                {
                    // make sure we aren't still aligned already
                    if (!AreDoneAligning(previewShape, currentPoint, true))
                    {
                        // fix the position of the preview
                        previewShape.Position = new Point(
                                previewShape.Position.X,
                                shapeBaseLine - (previewBaseLine - TLPreview.Y));

                        // draw an alignment line
                        var alignmentLine = new AlignmentLine(
                                Math.Min(
                                        TLShape.X,
                                        TLPreview.X),
                                shapeBaseLine,
                                Math.Max(
                                        rect.X,
                                        rectPreview.X),
                                shapeBaseLine);
                        AddAlignLineToLabel(alignmentLine);

                        retVal = true;
                    }
                    else
                    {
                        // keep the old position by offsetting the current position by the change in position
                        previewShape.Position = new Point(
                                previewShape.Position.X,
                                shapeBaseLine - (previewBaseLine - TLPreview.Y) - (previewShape.alignmentAnchor.Y - currentPoint.Y));
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Snap A Preview Shape's horizontal to other shape horizontals, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        private bool SnapXMiddlesIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            // if the middles are close
            if (Math.Abs(
                    shape.BoundsInDots.MiddleX() -
                    previewShape.Bounds.MiddleX()) <= TransformedAlignDistance())
            {
                // make sure we aren't still aligned already
                if (!AreDoneAligning(previewShape, currentPoint, false))
                {
                    // fix the position of the preview
                    previewShape.Position = new Point(
                            shape.BoundsInDots.MiddleX() - previewShape.Width / 2,
                            previewShape.Position.Y);

                    // draw an alignment line
                    var alignmentLine = new AlignmentLine(
                            shape.BoundsInDots.MiddleX(),
                            Math.Min(
                                    shape.BoundsInDots.Top,
                                    previewShape.Position.Y),
                            shape.BoundsInDots.MiddleX(),
                            Math.Max(
                                    shape.BoundsInDots.Top + shape.BoundsInDots.Height,
                                    previewShape.Position.Y + previewShape.Height));
                    AddAlignLineToLabel(alignmentLine);

                    retVal = true;
                }
                else
                {
                    // keep the old position by offsetting the current position by the change in position
                    previewShape.Position = new Point(previewShape.Position.X - (previewShape.alignmentAnchor.X - currentPoint.X), previewShape.Position.Y);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Snap A Preview Shape's bottom side to other shape bottom sides while resizing, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        private bool SnapResizedBottomsIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            bool isOutsideUnstickZone = false;

            if (shape.BoundsInDots.Height < 0 || shape.BoundsInDots.Width < 0)
            {
                ProxyLogger.Instance.Error(string.Format("IShape object's Height or Width value is invalid. Height: {0} Width: {1}", shape.BoundsInDots.Height, shape.BoundsInDots.Width));
                return retVal;
            }

            // if the Bottoms of the bounding boxes are close
            if (Math.Abs(shape.BoundsInDots.Bottom - previewShape.Bounds.Bottom) <= TransformedResizedDistance())
            {
                // If we have already snapped, is the mouse within an "unstick" distance
                //  of the original snapping?
                if (Math.Abs(shape.BoundsInDots.Bottom - currentPoint.Y) <= TransformedResizingUnstickDistance())
                {
                    // From here on out, we need to keep resizing correctly
                    if (previewShape.resizedAnchorBottom == NO_RESIZING_ANCHOR)
                    {
                        isOutsideUnstickZone = false;
                    }
                    else if (Math.Abs(previewShape.resizedAnchorBottom - currentPoint.Y) > TransformedResizingUnstickDistance())
                    {
                        isOutsideUnstickZone = true;
                    }
                    if (!isOutsideUnstickZone)
                    {
                        // resize the preview
                        var width = previewShape.Bounds.Bottom - previewShape.Bounds.Top;
                        var newWidth = shape.BoundsInDots.Bottom - previewShape.Bounds.Top;
                        previewShape.Resize(1.0, newWidth / width, previewShape.Position);

                        // draw an alignment line
                        var alignmentLine = new AlignmentLine(
                                Math.Min(
                                        shape.BoundsInDots.Left,
                                        previewShape.Position.X),
                                shape.BoundsInDots.Bottom,
                                Math.Max(
                                        shape.BoundsInDots.Left + shape.BoundsInDots.Width,
                                        previewShape.Position.X + previewShape.Width),
                                shape.BoundsInDots.Bottom);
                        AddAlignLineToLabel(alignmentLine);

                        retVal = true;
                    }
                    else
                    {
                        //Need to stop resizing and maintain the height that was on the screen
                        //  when we STOPPED resizing...
                        var OldBottomY = previewShape.Bounds.Bottom;
                        // Past the unstick range the height follows the mouse offset from the
                        // anchor. It is kept at least 1 so the scale never reaches zero or goes
                        // negative.
                        var newHeight = previewShape.Bounds.Bottom + (currentPoint.Y - previewShape.resizedAnchorBottom) - previewShape.Bounds.Top;
                        if (newHeight < 1)
                        {
                            newHeight = 1;
                        }
                        var width = OldBottomY - previewShape.Bounds.Top;
                        previewShape.Resize(1.0, newHeight / width, previewShape.Position);
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Snap A Preview Shape's right side to other shape right sides while resizing, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        private bool SnapResizedRightsIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            bool isOutsideUnstickZone = false;

            // if the rights of the bounding boxes are close
            if (Math.Abs(shape.BoundsInDots.Right - previewShape.Bounds.Right) <= TransformedResizedDistance())
            {
                if (Math.Abs(shape.BoundsInDots.Right - currentPoint.X) <= TransformedResizingUnstickDistance())
                {
                    if (previewShape.resizedAnchorRight == NO_RESIZING_ANCHOR)
                    {
                        isOutsideUnstickZone = false;
                    }
                    else if (Math.Abs(previewShape.resizedAnchorRight - currentPoint.X) > TransformedResizingUnstickDistance())
                    {
                        isOutsideUnstickZone = true;
                    }

                    if (!isOutsideUnstickZone)
                    {
                        // resize the preview
                        var width = previewShape.Bounds.Right - previewShape.Bounds.Left;
                        // Scale X = (other right - preview left) / current width, with the left
                        // edge fixed.
                        var newWidth = shape.BoundsInDots.Right - previewShape.Bounds.Left;
                        previewShape.Resize(newWidth / width, 1.0, previewShape.Position);

                        // draw an alignment line
                        var alignmentLine = new AlignmentLine(
                                shape.BoundsInDots.Right,
                                Math.Min(
                                        shape.BoundsInDots.Top,
                                        previewShape.Position.Y),
                                shape.BoundsInDots.Right,
                                Math.Max(
                                        shape.BoundsInDots.Top + shape.BoundsInDots.Height,
                                        previewShape.Position.Y + previewShape.Height));
                        AddAlignLineToLabel(alignmentLine);
                        retVal = true;
                    }
                    else
                    {
                        //Need to stop resizing and maintain the width that was on the screen
                        //  when we STOPPED resizing...
                        var OldRightX = previewShape.Bounds.Right;
                        var newWidth = previewShape.Bounds.Right + (currentPoint.X - previewShape.resizedAnchorRight) - previewShape.Bounds.Left;
                        if (newWidth < 1)
                        {
                            newWidth = 1;
                        }
                        var width = OldRightX - previewShape.Bounds.Left;
                        previewShape.Resize(newWidth / width, 1.0, previewShape.Position);
                        // Clearing the anchor after release allows the right edge to catch again
                        // on a later move.
                        previewShape.resizedAnchorRight = NO_RESIZING_ANCHOR;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Snap A Preview Shape's top side to other shape top sides while resizing, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        private bool SnapResizedTopsIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            bool isOutsideUnstickZone = false;

            // if the tops of the bounding boxes are close
            if (Math.Abs(shape.BoundsInDots.Top - previewShape.Bounds.Top) <= TransformedResizedDistance())
            {
                // If we have already snapped, is the mouse within an "unstick" distance
                //  of the original snapping?
                if (Math.Abs(shape.BoundsInDots.Top - currentPoint.Y) <= TransformedResizingUnstickDistance())
                {
                    // From here on out, we need to keep resizing correctly
                    if (previewShape.resizedAnchorTop == NO_RESIZING_ANCHOR)
                    {
                        isOutsideUnstickZone = false;
                    }
                    else if (Math.Abs(previewShape.resizedAnchorTop - currentPoint.Y) > TransformedResizingUnstickDistance())
                    {
                        isOutsideUnstickZone = true;
                    }
                    if (!isOutsideUnstickZone)
                    {
                        // resize the preview
                        var deltaHeight = previewShape.Bounds.Bottom - previewShape.Bounds.Top;
                        // Dragging the top keeps the bottom fixed. New height = bottom - other
                        // top. The preview is then moved so its top sits on the other top.
                        var newHeight = previewShape.Bounds.Bottom - shape.BoundsInDots.Top;
                        previewShape.Resize(1.0, newHeight / deltaHeight, previewShape.Position);

                        // move because we resized from the top
                        previewShape.Move(new Point(previewShape.Position.X, shape.BoundsInDots.Top));

                        // draw an alignment line
                        var alignmentLine = new AlignmentLine(
                                Math.Min(
                                        shape.BoundsInDots.Left,
                                        previewShape.Position.X),
                                shape.BoundsInDots.Top,
                                Math.Max(
                                        shape.BoundsInDots.Left + shape.BoundsInDots.Width,
                                        previewShape.Position.X + previewShape.Width),
                                shape.BoundsInDots.Top);
                        AddAlignLineToLabel(alignmentLine);

                        retVal = true;
                    }
                    else
                    {
                        // After unsticking, the top follows the mouse but is kept at Y >= 0 and
                        // height >= 1. The move happens before the resize, so the scale is applied
                        // from the new top.
                        var newPosY = previewShape.Bounds.Top + (currentPoint.Y - previewShape.resizedAnchorTop);

                        if (newPosY < 0)
                        {
                            newPosY = 0;
                        }

                        var newHeight = previewShape.Bounds.Bottom - newPosY;
                        if (newHeight < 1)
                        {
                            newHeight = 1;
                        }
                        var deltaHeight = previewShape.Bounds.Bottom - previewShape.Bounds.Top;

                        // move because we resized from the top
                        previewShape.Move(new Point(previewShape.Position.X, newPosY));
                        previewShape.Resize(1.0, newHeight / deltaHeight, previewShape.Position);
                        previewShape.resizedAnchorTop = NO_RESIZING_ANCHOR;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Snap A Preview Shape's left side to other shape left sides while resizing, if close.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="shape">The shape.</param>
        /// <param name="currentPoint">The current point.</param>
        /// <returns></returns>
        private bool SnapResizedLeftsIfClose(IShapePreview previewShape, IShape shape, Point currentPoint)
        {
            bool retVal = false;
            bool isOutsideUnstickZone = false;

            // if the lefts of the bounding boxes are close
            if (Math.Abs(shape.BoundsInDots.Left - previewShape.Bounds.Left) <= TransformedResizedDistance())
            {
                if (Math.Abs(shape.BoundsInDots.Left - currentPoint.X) <= TransformedResizingUnstickDistance())
                {
                    if (previewShape.resizedAnchorLeft == NO_RESIZING_ANCHOR)
                    {
                        isOutsideUnstickZone = false;
                    }
                    else if (Math.Abs(previewShape.resizedAnchorLeft - currentPoint.X) > TransformedResizingUnstickDistance())
                    {
                        isOutsideUnstickZone = true;
                    }
                    if (!isOutsideUnstickZone)
                    {
                        // resize the preview
                        var deltaWidth = previewShape.Bounds.Right - previewShape.Bounds.Left;
                        // Mirror of the top case for the left edge: the right stays fixed, and the
                        // preview is moved to the other left after scaling.
                        var newWidth = previewShape.Bounds.Right - shape.BoundsInDots.Left;
                        previewShape.Resize(newWidth / deltaWidth, 1.0, previewShape.Position);

                        // move because we resized from the left
                        previewShape.Move(new Point(shape.BoundsInDots.Left, previewShape.Position.Y));

                        // draw an alignment line
                        var alignmentLine = new AlignmentLine(
                                shape.BoundsInDots.Left,
                                Math.Min(
                                        shape.BoundsInDots.Top,
                                        previewShape.Position.Y),
                                shape.BoundsInDots.Left,
                                Math.Max(
                                        shape.BoundsInDots.Top + shape.BoundsInDots.Height,
                                        previewShape.Position.Y + previewShape.Height));
                        AddAlignLineToLabel(alignmentLine);

                        retVal = true;
                    }
                    else
                    {
                        // X is kept at 0 or more and width at 1 or more.
                        var newPosX = previewShape.Bounds.Left + (currentPoint.X - previewShape.resizedAnchorLeft);
                        if (newPosX < 0)
                        {
                            newPosX = 0;
                        }
                        var newWidth = previewShape.Bounds.Right - newPosX;
                        if (newWidth < 1)
                        {
                            newWidth = 1;
                        }
                        var deltaWidth = previewShape.Bounds.Right - previewShape.Bounds.Left;

                        // move because we resized from the left
                        previewShape.Move(new Point(newPosX, previewShape.Position.Y));
                        previewShape.Resize(newWidth / deltaWidth, 1.0, previewShape.Position);
                        previewShape.resizedAnchorLeft = NO_RESIZING_ANCHOR;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// See if we need to stop snapping because we have moved the mouse too far away.
        /// </summary>
        /// <param name="previewShape">The preview shape.</param>
        /// <param name="currentMovePoint">The current move point.</param>
        /// <param name="isY">if set to <c>true</c> [is Y].</param>
        /// <returns></returns>
        private bool AreDoneAligning(IShapePreview previewShape, Point currentMovePoint, bool isY)
        {
            var retVal = false;

            if (isY)
            {
                // if we have not found at least one alignment, then we must not be finished
                if (previewShape.alignmentAnchor.Y == NO_ALIGNMENT_ANCHOR)
                {
                    retVal = false;
                }
                else if (Math.Abs(previewShape.alignmentAnchor.Y - currentMovePoint.Y) > TransformedAlignUnstickDistance())
                {
                    retVal = true;
                }
            }
            else
            {
                // if we have not found at least one alignment, then we must not be finished
                if (previewShape.alignmentAnchor.X == NO_ALIGNMENT_ANCHOR)
                {
                    retVal = false;
                }
                else if (Math.Abs(previewShape.alignmentAnchor.X - currentMovePoint.X) > TransformedAlignUnstickDistance())
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Transforms the align distance. Since we only have the align distance constant,
        /// and there are different zoom levels.  This will fix the align distance to
        /// act the same as if the zoom level was 100%
        /// </summary>
        /// <returns></returns>
        private double TransformedAlignDistance()
        {
            // ZoomFactor is a percent. At 150, 3 / 1.5 = 2 units. A ZoomFactor of 0 would divide
            // by zero.
            return (ALIGNMENT_DIST /
                    (EditorSurfaceProperties.ZoomFactor / 100d));
        }

        /// <summary>
        /// Transforms the resized distance. Since we only have the resized distance constant,
        /// and there are different zoom levels.  This will fix the resized distance to
        /// act the same as if the zoom level was 100%
        /// </summary>
        /// <returns></returns>
        private double TransformedResizedDistance()
        {
            return (RESIZING_SNAP_DIST /
                    (EditorSurfaceProperties.ZoomFactor / 100d));
        }

        /// <summary>
        /// Transforms the align unstick distance.
        /// </summary>
        /// <returns></returns>
        private double TransformedAlignUnstickDistance()
        {
            return (ALIGN_UNSTICK_DIST /
                    (EditorSurfaceProperties.ZoomFactor / 100d));
        }

        /// <summary>
        /// Transforms the resizing unstick distance.
        /// </summary>
        /// <returns></returns>
        private double TransformedResizingUnstickDistance()
        {
            return (RESIZING_UNSTICK_DIST /
                    (EditorSurfaceProperties.ZoomFactor / 100d));
        }

        /// <summary>
        /// Centres one shape or the whole selection group inside its closest print zone. It records
        /// an undo item holding before and after properties, then centres linked copies on other
        /// labels.
        /// </summary>
        private void AlignObject(CenterObject centerType, IShape shape)
        {
            Vector vector = new Vector();
            LabelRotationHelper rotationHelper = new LabelRotationHelper(this);
            var shapeRect = shape.RotatedBoundsInDots;
            // Bounds are rotated to how the label is shown, so "horizontal" follows the screen
            // when the label view is rotated.
            rotationHelper.ApplyRotationAtLabelCenter(ref shapeRect);
            // locate the zone in which this object will be centered
            ZoneItem destinationZone = FindClosestPrintZone(shapeRect);
            switch (centerType)
            {
                case CenterObject.Horizontally:
                    if (destinationZone == null)
                    {
                        // no zone to center the object within
                        vector = new Vector((ActualWidth - shapeRect.Width) / 2 - shapeRect.Left, 0);
                    }
                    else
                    {
                        double zoneMiddleX = destinationZone.BoundsRect.X + (destinationZone.BoundsRect.Width / 2);
                        double shapeMiddleX = shapeRect.X + (shapeRect.Width / 2);
                        vector = new Vector(zoneMiddleX - shapeMiddleX, 0);
                    }
                    break;

                case CenterObject.Vertically:
                    if (destinationZone == null)
                    {
                        vector = new Vector(0, (ActualHeight - shapeRect.Height) / 2 - shapeRect.Top);
                    }
                    else
                    {
                        double zoneMiddleY = destinationZone.BoundsRect.Y + (destinationZone.BoundsRect.Height / 2);
                        double shapeMiddleY = shapeRect.Y + (shapeRect.Height / 2);
                        vector = new Vector(0, zoneMiddleY - shapeMiddleY);
                    }
                    break;
            }

            // short-circut if the shape is already where it belongs
            if (vector.Length == 0)
            {
                return;
            }

            // compensate the translation vector for the label rotation
            rotationHelper.CompensateRotation(ref vector);
            var shapeBounds = shape.BoundsInDots;
            Point offsetPoint = shapeBounds.TopLeft + vector;

            // save the original location and properties
            var origPropertyDict = new Dictionary<EntityBase, PrintEngine.LabelProperties.IEntityProperties>();
            var newPropertyDict = new Dictionary<EntityBase, PrintEngine.LabelProperties.IEntityProperties>();
            
            var cloner = new PropertiesStorage();
            var affectedEntities = new List<EntityBase>();
            // For a selection group, each member's entity state is stored. The group itself has no
            // entity of its own to record.
            if (shape is SelectionShape grouping)
            {
                foreach (ShapeBase shaper in grouping.Shapes)
                {
                    if(shaper.LabelEntity != null)
                    {
                        cloner.LoadFrom(shaper.LabelEntity);
                        var clonedProperties = new CompositeLabelEntityProperties();
                        // State is cloned before the move so undo has the old position. The same
                        // cloner is reloaded for each entity.
                        foreach (var holder in cloner.PropertyHolders)
                            clonedProperties.Add(holder.CloneOriginalState());
                        origPropertyDict.Add(shaper.LabelEntity, clonedProperties);
                    }
                }
            }
            else if(shape.LabelEntity != null)
            {
                cloner.LoadFrom(shape.LabelEntity);
                var clonedProperties = new CompositeLabelEntityProperties();
                foreach (var holder in cloner.PropertyHolders)
                    clonedProperties.Add(holder.CloneOriginalState());           
                origPropertyDict.Add(shape.LabelEntity, clonedProperties);
            }

            // now actually move the shape and save the state
            shape.MoveShape(offsetPoint, false);
            if (shape is SelectionShape selectionShape)
            {
                foreach (ShapeBase shaper in selectionShape.Shapes)
                {
                    if (shaper.LabelEntity != null)
                    {
                        cloner.LoadFrom(shaper.LabelEntity);
                        var clonedProperties = new CompositeLabelEntityProperties();
                        foreach (var holder in cloner.PropertyHolders)
                            clonedProperties.Add(holder.CloneOriginalState());
                        newPropertyDict.Add(shaper.LabelEntity, clonedProperties);
                        affectedEntities.Add(shaper.LabelEntity);
                    }
                }
            }
            else if (shape.LabelEntity != null)
            {
                cloner.LoadFrom(shape.LabelEntity);
                var clonedProperties = new CompositeLabelEntityProperties();
                foreach (var holder in cloner.PropertyHolders)
                    clonedProperties.Add(holder.CloneOriginalState());
                newPropertyDict.Add(shape.LabelEntity, clonedProperties);
                affectedEntities.Add(shape.LabelEntity);
            }
            PropertiesChangedHistoryItem historyItem = new PropertiesChangedHistoryItem(
                    this.EditorSurfaceProperties,
                    affectedEntities.Distinct(),
                    origPropertyDict,
                    newPropertyDict);
            this.EditorSurfaceProperties.PushUndoItem(historyItem);

            // align related information on other labels
            AlignRelatedObjects(centerType, shape);

            // redraw shapes and handles
            shape.Draw();
            shape.MoveAndDrawHandles();

            // set the dirty bit
            DirtyBit = true;
        }


        /// <summary>
        /// <para>
        /// Aligns all shapes which are in the same data bound group as the <i>shape</i> parameter.
        /// If the <i>shape</i> parameter shape belongs to a data bound group it will always be aligned using the data coulmn
        /// - i.e. the shape will be aligned along some zone's center when the shape has it's <i>IDataBoundShape.IsUnique</i> property set to true, or the shape will be aligned
        /// along some zone's center when the shape has it's <i>IDataBoundShape.IsUnique</i> property set to false. 
        /// However this method ensure the behavior described with the above sentence will be applied on all other
        /// shapes inside the data bound group centering it's position based on the choosen horizontal or vertical alignment type.
        /// </para>
        /// </summary>
        /// <param name="centerType">Defines type of the form: Horizontal or Vertical.</param>
        /// <param name="shape">ShapeObject.</param>
        /// <param name="potentiallyRelatedSelectedShapes">This parameter should be null when we attempt to center just one object (the <i>shape</i> parameter) (which does not mean
        /// the current shape is not related with the other shapes inside the data bound group). Otherwise this paramater should be set to the IEnumerable of IShape which may be
        /// in the nighbource of the <i>shape</i> (<b>S1</b>) parameter shape - i.e. gets all label content entities witch placed on the same label as the shape <b>S1</b> (<i>shape</i>) - and also are
        /// data bound with the <b>S1</b> (<i>shape</i>).</param>
        private void AlignRelatedObjects (CenterObject centerType,
                        IShape shape,
                        IEnumerable<IShape> potentiallyRelatedSelectedShapes = null)
        {
            // A container delegates to its first child. The other children are passed as
            // neighbours whose own linked copies are moved together with it on each label.
            IShapeContainer shapeContainer = shape as IShapeContainer;
            if (shapeContainer != null)
            {
                var firstShape = shapeContainer.Shapes.FirstOrDefault();
                AlignRelatedObjects (
                        centerType,
                        firstShape, 
                        (from x in shapeContainer.Shapes
                         where x.LabelEntity.ID != firstShape.LabelEntity.ID 
                         select x));

                return;
            }

            var srcRotatedRect = shape.RotatedBoundsInDots;
            LabelRotationHelper rotationHelper = new LabelRotationHelper(this);
            rotationHelper.ApplyRotationAtLabelCenter(ref srcRotatedRect);

            IEnumerable<EntityBase> relatedEntities = new List<EntityBase>();
            var affectedEntities = new List<EntityBase>();
            var srcPropertyDict = new Dictionary<EntityBase, PrintEngine.LabelProperties.IEntityProperties>();
            var newPropertyDict = new Dictionary<EntityBase, PrintEngine.LabelProperties.IEntityProperties>();
            // Related entities are found in priority order. First come non-unique data-bound
            // entities sharing the same scheme, column and format index. Then object copies. Then
            // copies across zones with the same copy id. Only the first matching kind is used.
            if (shape.LabelEntity is IDataBoundEntity dBoundEntity && dBoundEntity.IsDataBound && !dBoundEntity.IsUnique)
            {
                relatedEntities = shape.Region.GetDataAllBoundEntities(
                        dBoundEntity.DataSchemeId,
                        dBoundEntity.DataColumn,
                        dBoundEntity.ColumnFormatIndex,
                        FilterExceptIsUnique);
            }
            else if (shape.LabelEntity.IsEntityObjectCopied())
            {
                relatedEntities = ObjectCopiesHelper.GetRelatedEntities(shape.LabelEntity);
            }
            else if (shape.LabelEntity.IsEntityObjectCopyAcrossZones())
            {
                relatedEntities = shape.Region.LabelEntities
                    .Where(l => l.IsEntityObjectCopyAcrossZones() &&
                        l.GetAcrossZonesObjectCopyId() == shape.LabelEntity.GetAcrossZonesObjectCopyId());
            }

            List<EntityBase> currentShapesConnectedEntities = new List<EntityBase>();

            if (potentiallyRelatedSelectedShapes != null)
            {
                foreach (var currentLShape in potentiallyRelatedSelectedShapes)
                {
                    IDataBoundEntity currentLDBoundEntity = currentLShape.LabelEntity as IDataBoundEntity;
                    if (currentLDBoundEntity != null && currentLDBoundEntity.IsDataBound && !currentLDBoundEntity.IsUnique)
                    {
                        currentShapesConnectedEntities.AddRange(currentLShape.Region.GetDataAllBoundEntities(
                            currentLDBoundEntity.DataSchemeId,
                            currentLDBoundEntity.DataColumn,
                            currentLDBoundEntity.ColumnFormatIndex,
                            FilterExceptIsUnique));
                    }
                    else if (currentLShape.LabelEntity.IsEntityObjectCopied())
                    {
                        currentShapesConnectedEntities.AddRange(ObjectCopiesHelper.GetRelatedEntities(currentLShape.LabelEntity));
                    }
                    else if (currentLShape.LabelEntity.IsEntityObjectCopyAcrossZones())
                    {
                        currentShapesConnectedEntities.AddRange(currentLShape.Region.LabelEntities
                            .Where(l => l.IsEntityObjectCopyAcrossZones() &&
                                    l.GetAcrossZonesObjectCopyId() == currentLShape.LabelEntity.GetAcrossZonesObjectCopyId()));
                    }
                }
            }

            IEnumerable<LabelContent> relatedLabelContents;
            var occurredEntity = shape;
            foreach (var currentEntity in relatedEntities)
            {
                // The source entity itself is skipped. It has already been moved by AlignObject.
                if (currentEntity != occurredEntity.LabelEntity)
                {
                    relatedLabelContents = shape.Region.LabelContents.FindLabelEntityContents(currentEntity);
                    foreach (var content in relatedLabelContents)
                    {
                        var labelRelatedShapes = new List<IShape>();
                        var currentRelatedShape = ShapeFactory.GetShape(currentEntity.TypeId, currentEntity, content.LabelNumber);
                        // The union starts from Rect.Empty, so the first shape's rotated bounds
                        // become the group bounds.
                        Rect labelSize = Rect.Empty;
                        if (currentRelatedShape != null)
                            labelRelatedShapes.Add(currentRelatedShape);

                        foreach (EntityBase entityBase in currentShapesConnectedEntities)
                        {
                            if (entityBase.Contents.Any(x => x.LabelNumber == content.LabelNumber))
                            {
                                var someIShape = ShapeFactory.GetShape(entityBase.TypeId, entityBase, content.LabelNumber);
                                labelRelatedShapes.Add(someIShape);
                            }
                        }

                        foreach (IShape js in labelRelatedShapes)
                        {
                            // Rect is a struct and the loop variable is the local labelSize, so
                            // Union updates the accumulated bounds in place.
                            labelSize.Union(js.RotatedBoundsInDots);
                        }

                        // The group bounds are rotated into view space around the label centre
                        // before the zone and the middle are chosen. The result is then turned
                        // back into an entity-space move by CompensateRotation.
                        rotationHelper.ApplyRotationAtLabelCenter(ref labelSize);

                        Vector vector = new Vector(0, 0);
                        ZoneItem destinationZone = FindClosestPrintZone(labelSize);
                        switch (centerType)
                        {
                            case CenterObject.Horizontally:
                                if (destinationZone == null)
                                {
                                    // no zone to center the object within
                                    vector = new Vector((ActualWidth - labelSize.Width) / 2 - labelSize.Left, 0);
                                }
                                else
                                {
                                    // The zone middle minus the group middle moves the whole
                                    // group. Shapes on the same label keep their spacing from each
                                    // other.
                                    double zoneMiddleX = destinationZone.BoundsRect.X + (destinationZone.BoundsRect.Width / 2);
                                    double shapeMiddleX = labelSize.X + (labelSize.Width / 2);
                                    vector = new Vector(zoneMiddleX - shapeMiddleX, 0);
                                }
                                break;

                            case CenterObject.Vertically:
                                if (destinationZone == null)
                                {
                                    vector = new Vector(0, (ActualHeight - labelSize.Height) / 2 - labelSize.Top);
                                }
                                else
                                {
                                    double zoneMiddleY = destinationZone.BoundsRect.Y + (destinationZone.BoundsRect.Height / 2);
                                    double shapeMiddleY = labelSize.Y + (labelSize.Height / 2);
                                    vector = new Vector(0, zoneMiddleY - shapeMiddleY);
                                }
                                break;
                        }

                        if (vector.Length != 0)
                        {
                            // compensate the translation vector for the label rotation
                            rotationHelper.CompensateRotation(ref vector);

                            // Now move
                            ApplyOffsetToRelatedShapes(labelRelatedShapes, vector, ref srcPropertyDict, ref newPropertyDict, ref affectedEntities);
                        }
                    }
                }
            }

            // Pushed even when nothing moved; the item then holds empty dictionaries.
            PropertiesChangedHistoryItem item = new PropertiesChangedHistoryItem(
                    this.EditorSurfaceProperties,
                    affectedEntities.Distinct(),
                    srcPropertyDict,
                    newPropertyDict);
            this.EditorSurfaceProperties.PushUndoItem(item);
        }

        /// <summary>
        /// From the provided List&lt;IShape&gt; starting with the provided ShapeBase.Position, this method will
        /// apply the deltaOffset to each Shape - moving each Shape deltaOffset.
        /// </summary>
        /// <param name="relatedShapes">List of shapes to apply the deltaOffset too</param>
        /// <param name="offset">offset to apply from the given ShapBase.Position</param>
        /// <param name="previousState">Ref - Dictionary of EntityBase to BasePropeties - used for Undo History</param>
        /// <param name="newState">Ref - Dictionary of EntityBase to BasePropeties - used for Redo History</param>
        /// <param name="affectedEntities"></param>
        private void ApplyOffsetToRelatedShapes(List<IShape> relatedShapes, Vector offset, ref Dictionary<EntityBase, IEntityProperties> previousState, ref Dictionary<EntityBase, IEntityProperties> newState, ref List<EntityBase> affectedEntities)
        {
            // Moves each shape by the same offset and records undo and redo state. The "before"
            // entry is added only once per entity, while the "after" entry is overwritten. This
            // keeps repeated calls in one pass consistent.
            foreach (IShape shape in relatedShapes)
            {
                Point moveShape = shape.BoundsInDots.TopLeft + offset;

                // save the original location and properties
                var cloner = new PropertiesStorage();
                cloner.LoadFrom(shape.LabelEntity);
                var cloneProperties = new CompositeLabelEntityProperties();
                foreach (var holder in cloner.PropertyHolders)
                    cloneProperties.Add(holder.CloneOriginalState());

                // A later pass must not replace the state captured before the first move.
                if (!previousState.ContainsKey(shape.LabelEntity))
                {
                    previousState.Add(shape.LabelEntity, cloneProperties);
                }

                shape.MoveShape(moveShape, false);

                // save the orig. original location and properties
                cloner.LoadFrom(shape.LabelEntity);
                cloneProperties = new CompositeLabelEntityProperties();
                foreach (var holder in cloner.PropertyHolders)
                    cloneProperties.Add(holder.CloneOriginalState());

                if (newState.ContainsKey(shape.LabelEntity))
                {
                    newState.Remove(shape.LabelEntity);
                }

                newState.Add(shape.LabelEntity, cloneProperties);

                affectedEntities.Add(shape.LabelEntity);
            }
        }

        /// <summary>
        /// Aligns all shapes which are in the same data bound group as the <i>shape</i> parameter.
        /// If the <i>shape</i> parameter shape belongs to a data bound group it will always be aligned using the data coulmn
        /// - i.e. the shape will be aligned along the top, left, right, bottom, etc. when the shape has it's <i>IDataBoundShape.IsUnique</i> property set to true, or the shape will be aligned
        /// along the top, left, right, bottom, etc. where all other shapes inside the same data bound group are located
        /// EXCEPT the <i>shape</i> shape when the shape has it's <i>IDataBoundShape.IsUnique</i> property set to false (The effect of this parameter is similar to "Align To Group Bound" option in Nicelabel)..
        /// However this method ensure the behavior described with the above sentence will be applied on all other
        /// shapes inside the data bound group calculating the position must to be changed respectable to the <paramref name="alginType"/>.
        /// </summary>
        /// <param name="alginType">Defines the position - Horizontal, Vertical -That willl be used to align the shape</param>
        /// <param name="shape">ShapeObject</param>
        /// <param name="potentiallyRelatedSelectedShapes">This parameter should be null when we attempt to align just one object (the <i>shape</i> parameter) (which does not mean
        /// the current shape is not related with the other shapes inside the data bound group). Otherwise this paramater should be set to the IEnumerable of IShape which may be
        /// in the nighbource of the <i>shape</i> (<b>S1</b>) parameter shape - i.e. gets all label content entities witch placed on the same label as the shape <b>S1</b> (<i>shape</i>) - and also are
        /// data bound with the <b>S1</b> (<i>shape</i>).</param>
        /// <param name="anchorPoint">This parameter should be provided when we unique shape (Data bound (the IDataBoundEntity.IsUnique is false)). Note that the anchorpoint is
        /// calculated by the direction the user wants to do the alignment. For example when we align the entities to the right, then the anchor point should be assigned respectable
        /// to the right most handle of the selection boundes. In our case we need the iX (Left) and the iY (Top) respectable to the most right handle.</param>
        internal void AlignRelatedObjects(Alignment alginType, IShape shape, IEnumerable<IShape> potentiallyRelatedSelectedShapes = null, Point? anchorPoint = null)
        {
            // A container is not aligned itself. Its first child stands in, the remaining children
            // are passed as related shapes, and the anchor comes from the whole container's
            // bounds. The children then line up with the group edge rather than with the first
            // child's own edge.
            IShapeContainer shapeContainer = shape as IShapeContainer;
            if (shapeContainer != null)
            {
                var firstShape = shapeContainer.Shapes.FirstOrDefault();
                if (firstShape != null)
                {
                    AlignRelatedObjects(
                            alginType,
                            firstShape,
                            (from x in shapeContainer.Shapes
                             where x.LabelEntity.ID != firstShape.LabelEntity.ID
                             select x),
                            anchorPoint: GetPseudoAnchorPoint(alginType, shapeContainer));
                }

                return;
            }

            var srcRotatedRect = shape.RotatedBoundsInDots;
            LabelRotationHelper rotationHelper = new LabelRotationHelper(this);
            rotationHelper.ApplyRotationAtLabelCenter(ref srcRotatedRect);

            IEnumerable<EntityBase> relatedEntities = new List<EntityBase>();
            List<EntityBase> affectedEntities = new List<EntityBase>();
            var srcPropertyDict = new Dictionary<EntityBase, IEntityProperties>();
            var newPropertyDict = new Dictionary<EntityBase, IEntityProperties>();

            if (shape.LabelEntity is IDataBoundEntity dBoundEntity && dBoundEntity.IsDataBound && !dBoundEntity.IsUnique)
            {
                relatedEntities = shape.Region.GetDataAllBoundEntities(
                        dBoundEntity.DataSchemeId,
                        dBoundEntity.DataColumn,
                        dBoundEntity.ColumnFormatIndex,
                        FilterExceptIsUnique);
            }
            else if (shape.LabelEntity.IsEntityObjectCopied())
            {
                relatedEntities = ObjectCopiesHelper.GetRelatedEntities(shape.LabelEntity);
            }
            else if (shape.LabelEntity.IsEntityObjectCopyAcrossZones())
            {
                relatedEntities = shape.Region.LabelEntities
                    .Where(l => l.IsEntityObjectCopyAcrossZones() &&
                        l.GetAcrossZonesObjectCopyId() == shape.LabelEntity.GetAcrossZonesObjectCopyId());
            }

            List<EntityBase> allShapesRelatedEntities = new List<EntityBase>();
            if (potentiallyRelatedSelectedShapes != null)
            {
                foreach (var potentiallyRelatedShape in potentiallyRelatedSelectedShapes)
                {
                    var potentiallyRelatedDBoundEntity = potentiallyRelatedShape.LabelEntity as IDataBoundEntity;
                    if (potentiallyRelatedDBoundEntity != null && potentiallyRelatedDBoundEntity.IsDataBound && !potentiallyRelatedDBoundEntity.IsUnique)
                    {
                        allShapesRelatedEntities.AddRange(potentiallyRelatedShape.Region.GetDataAllBoundEntities(
                                potentiallyRelatedDBoundEntity.DataSchemeId,
                                potentiallyRelatedDBoundEntity.DataColumn,
                                potentiallyRelatedDBoundEntity.ColumnFormatIndex,
                                FilterExceptIsUnique));
                    }
                    else if (potentiallyRelatedShape.LabelEntity.IsEntityObjectCopied())
                    {
                        allShapesRelatedEntities.AddRange(ObjectCopiesHelper.GetRelatedEntities(potentiallyRelatedShape.LabelEntity));
                    }
                    else if (potentiallyRelatedShape.LabelEntity.IsEntityObjectCopyAcrossZones())
                    {
                        allShapesRelatedEntities.AddRange(potentiallyRelatedShape.Region.LabelEntities
                            .Where(l => l.IsEntityObjectCopyAcrossZones() &&
                                    l.GetAcrossZonesObjectCopyId() == potentiallyRelatedShape.LabelEntity.GetAcrossZonesObjectCopyId()));
                    }
                }
            }

            // For each related entity, rebuild a shape on every label that holds it, plus the
            // selected neighbours on that same label. Each is moved so its aligned edge meets the
            // anchor. anchorPoint must be set here; the container path always supplies it.
            foreach (var currentEntity in relatedEntities)
            {
                IEnumerable<LabelContent> relatedLabelContents;

                relatedLabelContents = shape.Region.LabelContents.FindLabelEntityContents(currentEntity);
                foreach (var content in relatedLabelContents)
                {
                    var labelRelatedShapes = new List<IShape>();
                    var aShape = ShapeFactory.GetShape(currentEntity.TypeId, currentEntity, content.LabelNumber);
                    Rect labelSize = Rect.Empty;
                    if (aShape != null)
                        labelRelatedShapes.Add(aShape);

                    foreach (EntityBase entityBase in allShapesRelatedEntities)
                    {
                        if (entityBase.Contents.Any(x => x.LabelNumber == content.LabelNumber))
                        {
                            var someIShape = ShapeFactory.GetShape(entityBase.TypeId, entityBase, content.LabelNumber);
                            labelRelatedShapes.Add(someIShape);
                        }
                    }

                    foreach (IShape js in labelRelatedShapes)
                        labelSize.Union(js.BoundsInDots);
                    rotationHelper.ApplyRotationAtLabelCenter(ref labelSize);

                    foreach (IShape js in labelRelatedShapes)
                    {
                        Vector vector = new Vector(0, 0);

                        switch (alginType)
                        {
                            case Alignment.Bottom:
                                // Bottom: move by anchor Y minus the shape's rotated bottom. An
                                // anchor Y of 200 and a bottom of 180 give a move of +20.
                                vector.Y = anchorPoint.Value.Y - js.RotatedBoundsInDots.Bottom;
                                break;

                            case Alignment.Top:
                                vector.Y = anchorPoint.Value.Y - js.RotatedBoundsInDots.Top;
                                break;

                            case Alignment.Middle:
                                // Middle: anchor Y minus the vertical centre of the rotated
                                // bounds.
                                vector.Y = anchorPoint.Value.Y - (js.RotatedBoundsInDots.Top + js.RotatedBoundsInDots.Bottom) / 2;
                                break;

                            case Alignment.Right:
                                vector.X = anchorPoint.Value.X - js.RotatedBoundsInDots.Right;
                                break;

                            case Alignment.Left:
                                vector.X = anchorPoint.Value.X - js.RotatedBoundsInDots.Left;
                                break;

                            case Alignment.Center:
                                // Center: anchor X minus the horizontal centre, written as Left +
                                // Width / 2.
                                vector.X = anchorPoint.Value.X - (js.RotatedBoundsInDots.Left + js.RotatedBoundsInDots.Width / 2);
                                break;
                        }

                        // Zero-length moves are skipped, so untouched entities never enter the
                        // undo dictionaries.
                        if (vector.Length > 0)
                        {
                            rotationHelper.CompensateRotation(ref vector);
                            Point moveShape = js.BoundsInDots.TopLeft + vector;

                            // save the original location and properties
                            var cloner = new PropertiesStorage();
                            cloner.LoadFrom(js.LabelEntity);
                            var clonedProperties = new CompositeLabelEntityProperties();
                            foreach (var holder in cloner.PropertyHolders)
                                clonedProperties.Add(holder.CloneOriginalState());

                            // The first captured "before" state is kept. An entity met again on
                            // another label keeps its state from before any move in this pass.
                            if (!srcPropertyDict.ContainsKey(js.LabelEntity))
                                srcPropertyDict.Add(js.LabelEntity, clonedProperties);
                            
                            js.MoveShape(moveShape, false);
                            js.Draw();
                            js.MoveAndDrawHandles();

                            // save the new location and properties
                            cloner.LoadFrom(js.LabelEntity);
                            clonedProperties = new CompositeLabelEntityProperties();
                            foreach (var holder in cloner.PropertyHolders)
                                clonedProperties.Add(holder.CloneOriginalState());
                            // The "after" state is replaced each time, so redo restores the last
                            // position reached.
                            if (newPropertyDict.ContainsKey(js.LabelEntity))
                                newPropertyDict.Remove(js.LabelEntity);
                            newPropertyDict.Add(js.LabelEntity, clonedProperties);

                            affectedEntities.Add(js.LabelEntity);
                        }
                    }
                }
            }
            // One history item covers every related move made in this call. Distinct() drops
            // entities moved more than once.
            PropertiesChangedHistoryItem item = new PropertiesChangedHistoryItem(
                    this.EditorSurfaceProperties,
                    affectedEntities.Distinct(),
                    srcPropertyDict,
                    newPropertyDict);
            this.EditorSurfaceProperties.PushUndoItem(item);
        }

        /// <summary>
        /// Gets a pseudo anchor point to use for aligning shapes. This needs to be done in the case where the
        /// entities alsready on the label are not in first position - which would then trigger shifting in the
        /// post-croller's metrics and misplacing of the con/cress'ed entity the user is currently manipulating.
        /// </summary>
        private Point GetPseudoAnchorPoint(Alignment alginType, IShapeContainer group)
        {
            Rect rect = Rect.Empty;
            Point point = new Point(0, 0);

            foreach (IShape j in group.Shapes)
            {
                rect.Union(j.BoundsInDots);
            }

            switch (alginType)
            {
                case Alignment.Bottom:
                    point.Y = rect.Bottom;
                    break;

                case Alignment.Top:
                    point.Y = rect.Top;
                    break;

                case Alignment.Middle:
                    // Middle is the average of top and bottom, written as a sum then halved.
                    point.Y = rect.Top + rect.Bottom;
                    point.Y = point.Y / 2;
                    break;

                case Alignment.Right:
                    point.X = rect.Right;
                    break;

                case Alignment.Left:
                    point.X = rect.Left;
                    break;

                case Alignment.Center:
                    point.X = rect.Left + rect.Right;
                    point.X = point.X / 2;
                    break;
            }
            return point;
        }

        /// <summary>
        /// Updates the background rectangle.
        /// </summary>
        private void UpdateBackgroundRectangle()
        {
            bool isInactiveRegion = true;
            if (ParentLabelSurface != null)
            {
                // Labels on a selected surface dim to 0.8 opacity when their region is not the
                // active one.
                isInactiveRegion = ParentLabelSurface.IsSelected && (Region != EditorSurfaceProperties.ActiveRegion);
            }

            double opacity = isInactiveRegion ? 0.8 : 1;

            // The brush is frozen so one instance can be shared by every print zone. The fill is
            // replaced only when its opacity differs.
            Brush labelBrush = new SolidColorBrush(LabelColor)
            {
                Opacity = opacity
            };
            labelBrush.Freeze();
            foreach (ZoneItem zone in Zones)
            {
                if (zone.Type == ZoneType.Print)
                {
                    var brush = zone.DrawShape.Fill as SolidColorBrush;
                    if (brush != null && brush.Opacity != opacity)
                    {
                        zone.DrawShape.Fill = labelBrush;
                    }
                }
            }
        }

        /// <summary>
        /// Calculates the size of the label.
        /// </summary>
        /// <returns></returns>
        private Size CalculateLabelSize()
        {
            bool invertMeasurements = (PartInfo.OutputOrientation == LabelOutputOrientation.Portrait);
            double width = (invertMeasurements) ? PartInfo.Width : PartInfo.Height;
            double height = (invertMeasurements) ? PartInfo.Height : PartInfo.Width;
            LabelContent content = Region.LabelContents.Find(LabelNumber);
            if (content != null)
            {
                if (content.OverrideLabelLength != null)
                {
                    if (EditorSurfaceProperties.AllowResizeLabelOnAutoSize || EditorSurfaceProperties.ChangeSingleLabelSize)
                    {
                        width = (invertMeasurements) ? PartInfo.Width : (double)content.OverrideLabelLength;
                        height = (invertMeasurements) ? (double)content.OverrideLabelLength : PartInfo.Width;
                    }
                }
            }

            // convert to inches
            width = (width / 10000d).InchesToDots();
            height = (height / 10000d).InchesToDots();

            return new Size(width, height);
        }

        /// <summary>
        /// Keeps only non-unique data-bound entities, the ones that share data across labels.
        /// </summary>
        internal static bool FilterExceptIsUnique(EntityBase eb)
        {
            return (eb is IDataBoundEntity && !((IDataBoundEntity)eb).IsUnique);
        }

        /// <summary>
        /// Creates the zones.
        /// </summary>
        private void CreateZones()
        {
            if (PartInfo == null)
                return;
            // clear the zones collection
            // since were asking for a refresh
            Zones.Clear();

            // if the label is continuous and we are not forcing the size (button has been pressed) change the height to the length of the part info height.
            LabelPartInfo info = PartInfo;
            LabelContent content = Region.LabelContents?.Find(LabelNumber);
            // For continuous parts zones follow the label length. If a per-label override is
            // allowed, only zones that were full part height take the override. Otherwise every
            // zone takes the part height.
            if (info.IsContinuous && IsMatchZoneHeightForContinuousParts)
            {
                if (content != null
                    && content.OverrideLabelLength != null
                    && (EditorSurfaceProperties.AllowResizeLabelOnAutoSize || EditorSurfaceProperties.ChangeSingleLabelSize))
                {
                    // PartInfo is cloned so stretching zones here never changes the shared part
                    // definition that other labels read.
                    info = PartInfo.Clone();
                    info.Height = (int)content.OverrideLabelLength;
                    foreach (LabelZoneInfo zone in info.Zones)
                    {
                        // Only full-height zones are stretched. Zones shorter than the part keep
                        // their set height.
                        if (zone.Height == PartInfo.Height)
                        {
                            zone.Height = info.Height;
                        }
                    }
                }
                else if (info.Zones.Count != 0)
                {
                    info = PartInfo.Clone();
                    foreach (LabelZoneInfo z in info.Zones)
                    {
                        z.Height = info.Height;
                    }
                }
            }

            // loop through the zones for these parts
            foreach (LabelZoneInfo zone in info.Zones)
            {
                if (zone.ZoneType == ZoneType.Print || zone.ZoneType==ZoneType.Unprint)
                {
                    // A fully transparent zone colour (ARGB 0,0,0,0) means "unset" and the label
                    // colour is used.
                    Color color = (zone.BackColor == Color.FromArgb(0, 0, 0, 0)) ? LabelColor : zone.BackColor;
                    ZoneItem zoneItem = new ZoneItem(zone, info, this.IsLayoutAcrossTerminalStripZones);
                    if (zoneItem.DrawShape != null)
                    {
                        zoneItem.DrawShape.Fill = (zone.ZoneType == ZoneType.Print)
                                ? new SolidColorBrush(color)
                                : new SolidColorBrush(UnprintableColor);
                    }
                    Zones.Add(zoneItem);
                }
            }
            // if no zone(s) were defined or found create a printable default zone
            if (info.Zones.Count == 0)
            {
                ZoneItem defaultZone = new ZoneItem(info);
                defaultZone.DrawShape.Fill = new SolidColorBrush(LabelColor);
                // The override length is in ten-thousandths of an inch, the same units as part
                // dimensions.
                if (content != null && content.OverrideLabelLength != null && (EditorSurfaceProperties.AllowResizeLabelOnAutoSize || EditorSurfaceProperties.ChangeSingleLabelSize))
                {
                    defaultZone.UpdateFromPartInfo(info, content.OverrideLabelLength.Value);
                }
                Zones.Add(defaultZone);
            }
        }

        /// <summary>
        /// Updates the zones.
        /// </summary>
        public void UpdateZones()
        {
            LabelPartInfo info = PartInfo;
            LabelContent content = Region.LabelContents.Find(LabelNumber);
            // if the label is continuous and we are not forcing the size (button has been pressed) change the height to the length of the part info height.
            if (info.IsContinuous && IsMatchZoneHeightForContinuousParts)
            {
                if (content != null
                    && content.OverrideLabelLength != null
                    && (EditorSurfaceProperties.AllowResizeLabelOnAutoSize || EditorSurfaceProperties.ChangeSingleLabelSize))
                {
                    info = PartInfo.Clone();
                    info.Height = (int)content.OverrideLabelLength;
                    foreach (LabelZoneInfo zone in info.Zones)
                    {
                        if (zone.Height == PartInfo.Height)
                        {
                            zone.Height = info.Height;
                        }
                    }
                }
                else if (info.Zones.Count != 0)
                {
                    info = PartInfo.Clone();
                    foreach (LabelZoneInfo z in info.Zones)
                    {
                        z.Height = info.Height;
                    }
                }
            }

            foreach (LabelZoneInfo zoneInfo in info.Zones)
            {
                ZoneItem zoneItem = Zones.Where(x => x.LabelZoneInfo != null && x.LabelZoneInfo.Id == zoneInfo.Id).FirstOrDefault();

                if (zoneInfo.ZoneType == ZoneType.Print || zoneInfo.ZoneType == ZoneType.Unprint)
                {
                    if (zoneItem != null)
                    {
                        zoneItem.UpdateFromLabelZoneInfo(zoneInfo, info, false);
                    }

                }
            }

            if (info.Zones.Count == 0)
            {
                ZoneItem zoneItem = Zones.FirstOrDefault();
                if (zoneItem != null)
                {
                    int length = info.Height;
                    if (content != null && content.OverrideLabelLength != null && (EditorSurfaceProperties.AllowResizeLabelOnAutoSize || EditorSurfaceProperties.ChangeSingleLabelSize))
                    {
                        length = (int)content.OverrideLabelLength;
                    }
                    zoneItem.UpdateFromPartInfo(info, length);
                }
            }
        }

        /// <summary>
        ///     Called when [label color changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnLabelColorChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Label label = sender as Label;
            // Writes the colour back to the region and rebuilds only when it differs, so setting
            // LabelColor from Region.BackColor in the constructor does not loop.
            if (label != null && label.Region.BackColor != (Color)e.NewValue)
            {
                label.Region.BackColor = (Color)e.NewValue;
                label.ReCreateLabelDrawingParts();
            }
        }

        /// <summary>
        /// Called when [constrain objects on label changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnConstrainObjectsOnLabelChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            Label label = sender as Label;
            if (label != null)
            {
                if (label.EditorSurfaceProperties.SelectionProperties != null)
                {
                    // Clipping follows the new value directly. PercentageAllowedOffLabel is not
                    // considered here.
                    label.EditorSurfaceProperties.SelectionProperties.ConstrainToLabel = (bool)e.NewValue;
                }
                label.ClipToBounds = (bool)e.NewValue;
            }
        }

        private void OnShapeRequestedDeselection (object sender, RoutedEventArgs args)
        {
            var shape = args.OriginalSource as IShape;
            if (shape != null)
            {
                DeselectTheShape(shape);
            }
        }

        private void OnShapeRequestedSelection (object sender, RoutedEventArgs args)
        {
            var shape = args.OriginalSource as IShape;
            if (shape != null)
            {
                SelectTheShape(shape);
            }
        }

        private void OnShapeRequestPushHistoryItem (object sender, PushHistoryItemEventArgs args)
        {
            // Handled stops an outer label from pushing the same history item a second time.
            if (!args.Handled)
            {
                EditorSurfaceProperties.PushUndoItem(args.HistoryItem);
                args.Handled = true;
            }
        }
        /// <summary>
        /// Called when [find next shape].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnFindNextShape(object sender, FindNextShapeEventArgs args)
        {
            // The next shape is a later shape of exactly the filter type, in child order. Rigid
            // parts use the grid walk instead.
            IShape currentShape = args.OriginalSource as IShape;
            if (currentShape != null)
            {
                List<IShape> shapeList = GetShapes().ToList();

                if (PartInfo.IsRigid)
                {
                    args.NextShape = FindNextChicletShape(currentShape, shapeList);
                }
                else
                {
                    // find the current shape from the shapelist
                    for (int index = shapeList.IndexOf(currentShape); index + 1 < shapeList.Count; index++)
                    {
                        IShape foundShape = shapeList[index + 1];
                        if (foundShape.GetType() == args.FilterType)
                        {
                            args.NextShape = foundShape;
                            break;
                        }
                    }
                }

                if (args.NextShape != null)
                {
                    args.FoundNextShape = true;
                }
            }
        }

        /// <summary>
        /// Navigation order for rigid parts: shapes are grouped by Y position. The first (smallest
        /// Y) row is walked left to right. Every later row is entered at the column index of the
        /// current shape. Returns null when no shape follows.
        /// </summary>
        private IShape FindNextChicletShape(IShape currentShape, List<IShape> shapeList)
        {
            // get all the shapes sharing the same y value of the provided shape
            // order them by x value
            List<IShape> sameYShapeList = shapeList.FindAll(a => a.LabelEntity.Position.Y == currentShape.LabelEntity.Position.Y)
                .OrderBy(b => b.LabelEntity.Position.X).ToList();

            // get the top y value of the zone
            double firstRowYOffset =
                shapeList.Select(s => s.LabelEntity.Position.Y)
                    .OrderBy(i => i)
                    .First();

            bool isFirstRowYOffSet = firstRowYOffset == currentShape.LabelEntity.Position.Y;

            // find the current shape in the list
            int currentIndex = sameYShapeList.IndexOf(currentShape);
            // Within the first row, step right until the last column is reached.
            if (currentIndex + 1 < sameYShapeList.Count && isFirstRowYOffSet)
            {
                return sameYShapeList[currentIndex + 1];
            }

            List<IShape> remainingShapes =
                shapeList.FindAll(a => a.LabelEntity.Position.Y > currentShape.LabelEntity.Position.Y);


            if (remainingShapes.Count() > 0)
            {
                var yOffsets = remainingShapes.Select(s => s.LabelEntity.Position.Y).Distinct().OrderBy(i => i);

                var shapesInNextCol =
                    remainingShapes.FindAll(a => a.LabelEntity.Position.Y == yOffsets.ElementAt(0))
                        .OrderBy(s => s.LabelEntity.Position.X);

                // When the current shape is on the first row, the first shape of the next row is
                // taken. Otherwise the shape at the same column index is taken, so navigation
                // moves down a column. For example, index 2 on row Y=0.5 lands on index 2 of the
                // next higher Y row.
                return shapesInNextCol.ElementAt(isFirstRowYOffSet ? 0 : currentIndex);
            }

            // No row lies below. Move to the nearest row to the right of the current X, skipping
            // the first row, and take its leftmost shape.
            if (currentIndex + 1 < sameYShapeList.Count)
            {
                var shapesInNextCols =
                    shapeList.FindAll(
                            a => a.LabelEntity.Position.X > currentShape.LabelEntity.Position.X && a.LabelEntity.Position.Y != firstRowYOffset)
                        .OrderBy(s => s.LabelEntity.Position.Y);

                var nextShape =
                    shapesInNextCols.Where(
                            a1 => a1.LabelEntity.Position.Y == shapesInNextCols.ElementAt(0).LabelEntity.Position.Y)
                        .OrderBy(a2 => a2.LabelEntity.Position.X)
                        .First();

                return nextShape;
            }
            return null;
        }

        /// <summary>
        /// Called when [find shape on next label].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnFindShapeOnNextlabel(object sender, FindShapeOnNextLabelEventArgs args)
        {
            // Skips hidden labels when asked, walking across label surfaces until a visible label
            // or the end is reached.
            Label nextLabel = ParentLabelSurface.GetNextLabel(this);
            bool foundLabel = false;

            while (!foundLabel)
            {
                if (nextLabel == null)
                {
                    // if the label cant be found stop looking
                    foundLabel = true;
                }
                else if (nextLabel != null && !args.FilterOutNonVisibleLabels)
                {
                    // we found a valid label
                    foundLabel = true;
                }
                else if (args.FilterOutNonVisibleLabels && nextLabel.Visibility == Visibility.Visible)
                {
                    foundLabel = true;
                }

                if (!foundLabel)
                {
                    nextLabel = nextLabel.ParentLabelSurface.GetNextLabel(nextLabel);
                }
            }


            if (nextLabel != null)
            {
                var filteredList = nextLabel.GetShapes();
                if (args.ShapeFilterType != null)
                {
                    filteredList = filteredList.Where(x => x.GetType() == args.ShapeFilterType);
                }
                // find first matching shape in next label
                if (filteredList.Count() > 0)
                {
                    if (PartInfo.IsRigid)
                    {
                        args.NextShape = FindFirstChicletShape(filteredList, false);
                    }
                    else
                    {
                        args.NextShape = filteredList.First();
                    }
                    args.FoundNextShape = true;
                    // Tells the caller the move crossed to another surface, so it can change the
                    // visible page.
                    args.MovedToNewLabelSurface = ParentLabelSurface != nextLabel.ParentLabelSurface;
                }
            }
        }

        /// <summary>
        /// Returns the top-left shape of a rigid layout. When includeFirstRow is false, the
        /// smallest-Y row is skipped, so the second row's leftmost shape is taken. First() throws
        /// when no shape matches both offsets, for example when there is only one distinct Y and
        /// includeFirstRow is false.
        /// </summary>
        public static IShape FindFirstChicletShape(IEnumerable<IShape> shapeList, bool includeFirstRow)
        {
            // order them by x value
            var yOffsets = shapeList.Select(a => a.LabelEntity.Position.Y).Distinct().OrderBy(i => i);

            var xOffsets = includeFirstRow ?
                            shapeList.Select(a => a.LabelEntity.Position.X).Distinct().OrderBy(i => i) :
                            shapeList.Where(a => a.LabelEntity.Position.Y != yOffsets.ElementAt(0))
                                .Select(a => a.LabelEntity.Position.X)
                                .Distinct()
                                .OrderBy(i => i);

            return
                    shapeList.ToList()
                            .First(
                                    a =>
                                    (a.LabelEntity.Position.Y == yOffsets.ElementAt(!includeFirstRow ? 1 : 0) &&
                                     a.LabelEntity.Position.X == xOffsets.ElementAt(0)));
        }

        /// <summary>
        /// Called when [find previous shape].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnFindPreviousShape(object sender, FindPreviousShapeEventArgs args)
        {
            IShape currentShape = args.OriginalSource as IShape;
            if (currentShape != null)
            {
                List<IShape> shapeList = GetShapes().ToList();
                // find the current shape from the shapelist
                for (int index = shapeList.IndexOf(currentShape); index >0; index--)
                {
                    IShape foundShape = shapeList[index - 1];
                    if (foundShape.GetType() == args.FilterType)
                    {
                        args.FoundPreviousShape = true;
                        args.PreviousShape = foundShape;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Called when [find shape on previouslabel].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnFindShapeOnPreviouslabel(object sender, FindShapeOnPreviousLabelEventArgs args)
        {
            // The second argument passed to GetPreviousLabel is true.
            Label previousLabel = ParentLabelSurface.GetPreviousLabel(this, true);
            bool foundLabel = false;

            while (!foundLabel)
            {
                if (previousLabel == null)
                {
                    // if the label cant be found stop looking
                    foundLabel = true;
                }
                else if (previousLabel != null && !args.FilterOutNonVisibleLabels)
                {
                    // we found a valid label
                    foundLabel = true;
                }
                else if (args.FilterOutNonVisibleLabels && previousLabel.Visibility == Visibility.Visible)
                {
                    foundLabel = true;
                }

                if (!foundLabel)
                {
                    previousLabel = previousLabel.ParentLabelSurface.GetPreviousLabel(previousLabel, true);
                }
            }

            if (previousLabel != null)
            {
                // Reversed so the last shape of the previous label is the one picked.
                var filteredList = previousLabel.GetShapes().Reverse();
                if (args.ShapeFilterType != null)
                {
                    filteredList = filteredList.Where(x => x.GetType() == args.ShapeFilterType);
                }
                if (filteredList.Count() > 0)
                {
                    args.FoundPreviousShape = true;
                    args.PreviousShape = filteredList.First();
                    args.MovedToNewLabelSurface = ParentLabelSurface != previousLabel.ParentLabelSurface;
                }
            }
        }

        /// <summary>
        /// Called when [navigate to shape].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnNavigateToShape(object sender, RoutedEventArgs args)
        {
            EditorSurfaceProperties.DeselectAllLabelSurfaces();
            EditorSurfaceProperties.SelectLabelSurface(ParentLabelSurface.LabelSurfaceNumber);

            EditorSurfaceProperties.ActiveRegion = Region;

            if (EditorSurfaceProperties is EditorSurface)
            {
                ((EditorSurface)EditorSurfaceProperties).GoToLabel(ParentLabelSurface.LabelSurfaceNumber);
            }
            else
            {
                SelectLabel();
                EditorSurfaceProperties.MakeVisible(this, new Rect(new Point(0, 0), this.DesiredSize));
            }
        }

        /// <summary>
        /// Called when [navigate to copies spin control].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnNavigateToCopiesSpinControl(object sender, NavigateToCopiesSpinControlEventArgs args)
        {
            if (ParentLabelSurface.ShowLabelCopiesSpinControl)
            {
                ParentLabelSurface.OpenCopiesSpinControlForEditing();
                args.MovedToCopiesSpinControl = true;
            }
        }

        /// <summary>
        /// Called when [check if shape is in label bounds].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnCheckIfShapeIsInLabelBounds(object sender, CheckIfShapeIsInLabelBoundsEventArgs args)
        {
            args.ShapeIsInLabelBounds = IsInBounds((IShape)args.OriginalSource);
        }

        /// <summary>
        /// Called when [remove shape from label].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnRemoveShapeFromLabel(object sender, RoutedEventArgs args)
        {
            this.RemoveShapeFromLabel(args.OriginalSource as IShape);
            RefreshLabelShapes();
        }

        /// <summary>
        /// Called when [add shape to label].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnAddShapeToLabel(object sender, RoutedEventArgs args)
        {
            this.AddShapeToLabel(args.OriginalSource as IShape);
        }

        /// <summary>
        /// Called when [add visual to label].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnAddVisualToLabel(object sender, RoutedEventArgs args)
        {
            this.AddVisualToLabel(args.OriginalSource as UIElement);
        }

        /// <summary>
        /// Called when [constrain rect to label].
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The instance containing the event data.</param>
        private void OnConstrainRectToLabel(object sender, ConstrainRectToLabelEventArgs args)
        {
            args.Result = this.ConstrainRectToLabel(args.Bounds);
        }

        private static void UpdateIsHitTestVisible(ShapeBase shape)
        {
            if (shape == null)
                return;
            EntityWithDynamicProperties labelEntity = shape.LabelEntity as EntityWithDynamicProperties;
            if (labelEntity != null && labelEntity.IsPreprintedGraphic())
            {
                shape.IsHitTestVisible = false;
            }
        }

        /// <summary>
        /// Creates the and add grid element.
        /// </summary>
        private void CreateAndAddGridElement()
        {
            GridElement grid = new GridElement(
                    CurrentPageSize.Width.DotsToInches(),
                    CurrentPageSize.Height.DotsToInches(),
                    EditorSurfaceProperties.ZoomFactor,
                    EditorSurfaceProperties.UnitOfMeasure);
            Children.Add(grid);
        }

        /// <summary>
        /// Same search as the relative version, but returns the index into Zones. With no print
        /// zones it returns 0, which callers use to index Zones directly.
        /// </summary>
        internal int FindClosestPrintZoneAbsoluteIndex(Rect boundRect)
        {
            double closestLength = double.MaxValue;
            int targetIndex = 0;
            // find the Zone that holds the most of this rect (fallback on the zone that contains the smallest portion of this bounds)
            for (int relativeIndex = 0; relativeIndex < Zones.Count; ++relativeIndex)
            {
                ZoneItem zone = Zones[relativeIndex];
                if (zone.Type == ZoneType.Print)
                {
                    // first look to see if one of the zones contains the whole rect
                    if (zone.BoundsRect.ContainsWithRound(boundRect, 3))
                    {
                        targetIndex = relativeIndex;
                        break;
                    }

                    // second, look for the zone that has the least amount of overlap with this rect
                    Rect overlapRect = Rect.Intersect(zone.BoundsRect, boundRect);
                    // now look at the area of the overlap rect
                    double overlapArea = overlapRect.Width * overlapRect.Height;
                    // see if this is the smallest we've come across
                    if (overlapArea < closestLength)
                    {
                        // stash the new poiner to the smallest zone that we've seen so far
                        closestLength = overlapArea;
                        targetIndex = relativeIndex;
                    }
                }
            }

            return targetIndex;
        }

        /// <summary>
        /// Zone choice is delegated to UdfObjectOperations, so centring matches how zones are
        /// resolved elsewhere. Returns null when the id matches no zone; callers then centre on the
        /// whole label.
        /// </summary>
        internal ZoneItem FindClosestPrintZone (Rect boundRect)
        {
            var zoneId = UdfObjectOperations.GetClosestZone(boundRect, Zones);
            return Zones.Where(z => z.Id == zoneId).FirstOrDefault();
        }

        /// <summary>
        /// For a point there is no overlap area. The cost is how much the zone's bounds grow to
        /// include the point, so the nearest zone costs least and a zone inside it costs 0.
        /// </summary>
        internal int FindClosestPrintZoneAbsoluteIndex(Point boundPoint)
        {
            double closestLength = double.MaxValue;
            int targetIndex = 0;
            // find the Zone that holds the most of this rect
            for (int relativeIndex = 0; relativeIndex < Zones.Count; ++relativeIndex)
            {
                ZoneItem zone = Zones[relativeIndex];
                if (zone.Type == ZoneType.Print)
                {
                    // first look to see if one of the zones contains the whole rect
                    if (zone.BoundsRect.ContainsWithRound(boundPoint, 3))
                    {
                        targetIndex = relativeIndex;
                        break;
                    }

                    // second, look for the zone that has the least amount of overlap with this rect
                    Rect unionRect = Rect.Union(zone.BoundsRect, boundPoint);
                    // now look at the area of the overlap rect
                    double overlapArea = (unionRect.Width * unionRect.Height) - (zone.BoundsRect.Width * zone.BoundsRect.Height);
                    // see if this is the smallest we've come across
                    if (overlapArea < closestLength)
                    {
                        // stash the new poiner to the smallest zone that we've seen so far
                        closestLength = overlapArea;
                        targetIndex = relativeIndex;
                    }
                }
            }

            return targetIndex;
        }


        /// <summary>
        /// Same cost rule as the point index search, but returns the ZoneItem, or null with no
        /// print zone.
        /// </summary>
        internal ZoneItem FindClosestPrintZone(Point boundPoint)
        {
            ZoneItem targetZone = null;
            double closestLength = double.MaxValue;
            foreach (ZoneItem zone in Zones)
            {
                if (zone.Type == ZoneType.Print)
                {
                    // first look to see if one of the zones contains the whole rect
                    if (zone.BoundsRect.ContainsWithRound(boundPoint, 3))
                    {
                        targetZone = zone;
                        break;
                    }

                    // second, look for the zone that has the least amount of overlap with this rect
                    Rect unionRect = Rect.Union(zone.BoundsRect, boundPoint);
                    // now look at the area of the overlap rect
                    double overlapArea = (unionRect.Width * unionRect.Height) - (zone.BoundsRect.Width * zone.BoundsRect.Height);
                    // see if this is the smallest we've come across
                    if (overlapArea < closestLength)
                    {
                        // stash the new poiner to the smallest zone that we've seen so far
                        closestLength = overlapArea;
                        targetZone = zone;
                    }
                }
            }

            return targetZone;
        }

        internal ZoneItem GetZoneById(Guid id)
        {
            foreach (ZoneItem zone in Zones)
            {
                if (zone.Id == id)
                    return zone;
            }
            return null;
        }

        internal void OnActiveRegionChanged()
        {
            this.UpdateBackgroundRectangle();
        }

        /// <summary>
        /// Resizes the continuous Line Mode label to fit the text, if necessary.
        /// </summary>
        /// <returns>A value indicating whether or not the label was resized.</returns>
        internal bool ResizeContinuousLineModeLabelToFitStackedTextShape()
        {
            bool hasResized = false;
            if (this.EditorSurfaceProperties.AllowResizeLabelOnAutoSize && this.EditorSurfaceProperties.IsLineMode && this.EditorSurfaceProperties.PartInfo.OutputOrientation != LabelOutputOrientation.Portrait)
            {
                StackedTextShape line = this.Children.OfType<StackedTextShape>().FirstOrDefault();
                if (line != null)
                {
                    var zoneContainer = (ZoneContainerEntity)line.LabelEntity;
                    double neededLength;
                    if (this.EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
                    {
                        neededLength = zoneContainer.GetMaxWidth();
                    }
                    else
                    {
                        neededLength = zoneContainer.GetMaxHeight();
                    }

                    double originalLength = this.EditorSurfaceProperties.MinLabelLength;
                    // The lower bound is the larger of the configured minimum and the needed
                    // length. The lower clamp therefore never shortens the needed length; only the
                    // maximum can.
                    double minLength = this.EditorSurfaceProperties.MinLabelLength > neededLength ? this.EditorSurfaceProperties.MinLabelLength : neededLength;
                    double maxLength = this.EditorSurfaceProperties.MaxLabelLength;
                    if (neededLength < minLength)
                    {
                        neededLength = minLength;
                    }

                    if (neededLength > maxLength)
                    {
                        neededLength = maxLength;
                    }


                    LabelContent content = this.Region.LabelContents.Find(LabelNumber);
                    // The length is written only when the label has no fixed size and no override,
                    // or when the override still equals the minimum length. A length chosen by the
                    // user is kept.
                    if ((!zoneContainer.IsFixedSize && !content.OverrideLabelLength.HasValue) ||
                            content.OverrideLabelLength == (int)(originalLength * 10000d))
                    {
                        content.OverrideLabelLength = (int)(neededLength * 10000d);
                    }
                    UpdateZones();

                    // Update the Measure so the label does not have to wait until the next Measure event to determine size.
                    if (content.OverrideLabelLength.HasValue)
                    {
                        Width = (content.OverrideLabelLength.Value / 10000d).InchesToDots();
                    }
                    else
                    {
                        int length = this.EditorSurfaceProperties.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape ? this.EditorSurfaceProperties.PartInfo.Height : this.EditorSurfaceProperties.PartInfo.Width;
                        Width = (length / 10000d).InchesToDots();
                    }

                    // Resize the stacked text shape to use the full label dimensions
                    foreach (var rtp in zoneContainer.LabelEntities.OfType<RichTextEntity>())
                    {
                        // Rich text widths are reset against the minimum length so the text can
                        // fill the resized zone.
                        rtp.SetRichTextWidthForZoneContainer(this.EditorSurfaceProperties.MinLabelLength, false);
                    }

                    zoneContainer.Width = Width.DotsToInches();
                    line.InvalidateVisual();
                    hasResized = true;
                }
            }

            return hasResized;
        }

        #endregion
        #region LabelControl Overrides

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (Visibility == Visibility.Visible)
            {
                // A transparent fill over the whole area makes empty parts of the label
                // hit-testable, so clicks on blank space reach the label.
                Rect renderRect = new Rect(new Point(0, 0), this.RenderSize);
                SolidColorBrush transparent = new SolidColorBrush(Colors.Transparent);
                transparent.Freeze();
                drawingContext.DrawRectangle(transparent, null, renderRect);
            }
        }

        /// <summary>
        /// Measures the override.
        /// </summary>
        /// <param name="availableSize">Size of the available.</param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            // A NaN comparison with == is always false, so these lines leave the size unchanged.
            availableSize.Height = (availableSize.Height == double.NaN) ? double.PositiveInfinity : availableSize.Height;
            availableSize.Width = (availableSize.Width == double.NaN) ? double.PositiveInfinity : availableSize.Width;

            // Before the editor, part or region exist, the label measures like a plain Canvas.
            if (EditorSurfaceProperties == null || PartInfo == null || Region == null)
            {
                return base.MeasureOverride(availableSize);
            }

            // call inherited method
            base.MeasureOverride(availableSize);
            // Zones are resized during measure so size and zones agree before arrange.
            UpdateZones();

            // get the total size of this label
            return CalculateLabelSize();
        }

        /// <summary>
        /// A shape is in bounds when it fits wholly in one print zone; a shape spanning two zones
        /// is not. Preprinted graphics always count as in bounds. In line mode an empty fixed-size
        /// placeholder text also passes.
        /// </summary>
        public bool IsInBounds(IShape shape)
        {
            Rect shapeBounds = Rect.Empty;

            // if it is a preprint graphic then it is always in label bounds
            EntityWithDynamicProperties entity = shape.LabelEntity as EntityWithDynamicProperties;
            if (entity != null && entity.IsPreprintedGraphic())
                return true;

            foreach (ZoneItem zone in this.Zones)
            {
                if (zone.Type == ZoneType.Print)
                {
                    if (shapeBounds == Rect.Empty)
                    {
                        shapeBounds = shape.RotatedBoundsInDots;
                    }
                    //Because a bug on containsWithRound, a little amount should be add to zoneItem.BoundsRect.
                    double fineValue = 0.01;
                    if (new Rect(zone.BoundsRect.X, zone.BoundsRect.Y, zone.BoundsRect.Width + fineValue, zone.BoundsRect.Height + fineValue).ContainsWithRound(shapeBounds, 3))
                    {
                        // return results exit method
                        return true;
                    }
                }
            }

            RichTextShape richTextShape = shape as RichTextShape;
            if (shape is RichTextShape && EditorSurfaceProperties != null)
            {
                if (EditorSurfaceProperties.IsLineMode)
                {
                    RichTextEntity udfRichText = richTextShape.UdfRichText;
                    if (String.IsNullOrEmpty(udfRichText.Value.Text) && udfRichText.IsPlaceholderOrHasPickList() && udfRichText.IsFixedSize)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        #endregion
        #region Shape Creation / Label Management

        /// <summary>
        /// Create drawing shapes, based on their UDF entity, and make them visible.
        /// </summary>
        private void CreateShapeUsingLabelEntities()
        {
            if (Region == null || LabelNumber == -1)
            {
                return;
            }
            try
            {
                LabelContent content = Region.LabelContents.Find(LabelNumber);
                if (content != null)
                {
                    // create shapes for all non-zone entities
                    var shapes = new List<IShape>();
                    foreach (EntityBase entity in content.LabelEntities)
                    {
                        IShape child = ShapeFactory.GetShape(entity.ShapeTypeId, entity, LabelNumber);
                        if (child != null)
                        {
                            shapes.Add(child);
                        }
                    }

                    // create shapes for just the zone container entities
                    shapes.AddRange(ZoneContainerFactory.RecreateZoneShapes(
                        Region,
                        content.LabelEntities.OfType<ZoneContainerEntity>(),
                        LabelNumber));

                    foreach (IShape shape in shapes)
                    {
                        bool shouldAdd = false;
                        StackedTextShape zoneContainer = shape as StackedTextShape;
                        if (EditorSurfaceProperties.IsLineMode)
                        {
                            if (zoneContainer != null)
                            {
                                shouldAdd = true;
                                zoneContainer.SelectionChangedController = EditorSurfaceProperties.SelectionChangedController;
                                zoneContainer.Region = Region;
                                zoneContainer.ParentZone = GetZoneById(zoneContainer.ZoneId);
                                // line up the stacked text shape with the first printable zone when no zone matches
                                if (zoneContainer.ParentZone == null)
                                {
                                    zoneContainer.ParentZone = GetPrintableZoneByRelativeIndex(0);
                                }
                            }
                            ImageShape imageShape = shape as ImageShape;
                            if (imageShape != null && imageShape.UdfImage.IsPreprintedGraphic())
                            {
                                shouldAdd = true;
                            }
                        }
                        else if (zoneContainer == null || (zoneContainer != null && !EditorSurfaceProperties.IsLineMode))
                        {
                            shouldAdd = true;
                        }


                        if (shouldAdd)
                        {
                            if (zoneContainer != null)
                            {
                                AddShapeToLabel(zoneContainer);
                            }
                            AddVisualToLabel(shape as UIElement);
                            ((IShape)shape).ShapeAddedToLabel();
                            RaiseShapeAddedToLabelEvent(shape);
                            // let the shape do it's thing
                            shape.Draw();
                        }
                    }
                }

                // End rotation runs after the shapes exist.
                if (EditorSurfaceProperties.IsRotateEnds)
                {
                    RotateBottomZoneLabelContents(content);
                }

                // Selection is restored only when an editor surface answers the routed query,
                // meaning the label is hosted in an editor.
                GetIEditorSurfaceEventArgs e = new GetIEditorSurfaceEventArgs(ShapeBase.GetIEditorSurfaceEvent, this);
                RaiseEvent(e);
                if (e.EditorSurface != null)
                {
                    RestoreEntitySelectionList();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
                // Logged, then rethrown so callers still see the failure.
                throw;
            }
        }


        #endregion

        #endregion

        #region Static Fields
        /// <summary>
        ///     The dummy region.
        /// </summary>
        private static readonly Region s_dummyRegion = new Region
        {
            OwnerDesign = new Design()
        };

        #endregion

        #region Static Methods
        #region Event Methods
        /// <summary>
        /// Maps between entity space and the rotated label view. The forward matrix rotates about
        /// the label centre; the inverse rotates vectors only. Translation does not matter for a
        /// direction, so a vector can be turned back without the centre.
        /// </summary>
        private class LabelRotationHelper
        {
            private Matrix labelRotationAtLabelCenter;
            private Matrix invertedLabelRotation;

            public LabelRotationHelper(Label label)
            {
                ExceptionHelper.EnsureArgumentNotNull(label, "label");

                // Matrix is a struct whose default is identity, so calling Rotate on the
                // uninitialised fields builds from identity.
                this.invertedLabelRotation.Rotate(-label.EditorSurfaceProperties.LabelViewRotation);
                // Rotating about half of ActualWidth and ActualHeight means the result depends on
                // the label already being laid out. Before layout both are 0 and the rotation
                // pivots at the origin.
                this.labelRotationAtLabelCenter.RotateAt(
                    label.EditorSurfaceProperties.LabelViewRotation,
                    label.ActualWidth / 2,
                    label.ActualHeight / 2);
            }

            public void ApplyRotationAtLabelCenter(ref Rect rect)
            {
                rect.Transform(labelRotationAtLabelCenter);
            }

            public void CompensateRotation(ref Vector vector)
            {
                // Only the direction of the move is turned back. Its length is kept.
                vector = invertedLabelRotation.Transform(vector);
            }
        }
        #endregion
        #endregion
    }
}
