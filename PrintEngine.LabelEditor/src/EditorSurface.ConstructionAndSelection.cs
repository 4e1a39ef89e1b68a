/*
 * Builds and wires the label editing surface, then offers whole-surface operations that walk every
 * LabelSurface in InternalChildren, each Label on it and each shape on that label. The static
 * constructor registers the dependency properties, and the instance constructor connects the rich
 * text box, SelectionProperties, routed shape events, undo history and selection manager in a
 * fixed order. The selection helpers fill SelectedLabelSurfaceNumbers first and then select
 * entities through SelectionManager, so the surface numbers decide which label copies are touched.
 * The editing helpers commit, cancel or close shapes whose IsOpenForEditing is set. The
 * related-shape helpers find shapes tied to a given shape, then redraw them or remove their
 * visuals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using PrintEngine.BarcodeLibrary;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.Serialization;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using PrintEngine.UDF.Databinding.DateTimeData;


namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// This Panel provides a custom drawing surface responsible for displaying and interacting directly with label contents
    /// </summary>
    public partial class EditorSurface : VirtualizingPanel, IScrollInfo,INotifyPropertyChanged, IEditorSurface, IDisposable
    {
        #region editor surface view
        /// <summary>
        /// Starts true; nothing in this part of the class reads it.
        /// </summary>
        bool m_AutofitOnResizeRichText = true;

        /// <summary>
        /// This registration runs in a static field initializer, so it happens before the static
        /// constructor body below. Its default is true.
        /// </summary>
        public static readonly DependencyProperty ShowExtraBlankRowProperty =
        DependencyProperty.Register("ShowExtraBlankRow", typeof(bool), typeof(EditorSurface), new FrameworkPropertyMetadata(true));
       


        private int m_printableLabelQty = 1; // this determines how many individual labels to print

        public bool LabelCopiesSpinControlVisible { get; set; }

        /// <summary>
        /// These are public static fields, so a change affects every EditorSurface. MinLableLength
        /// is read by SetupLineModeLabel when it sets the height of continuous landscape parts.
        /// </summary>
        public static double MaxLableLength = 40.0;
        public static double MinLableLength = 0.118;

        /// <summary>
        /// Registers the dependency properties of the surface and gives it a light gray background
        /// by default. Each change callback named here runs on every instance when its property
        /// changes.
        /// </summary>
        static EditorSurface()
        {
            // Set the default background color for drawing surface
            Panel.BackgroundProperty.OverrideMetadata(typeof(EditorSurface),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.LightGray)));

            // Off by default; OnShowLinerChanged runs when the value changes.
            ShowLinerProperty = DependencyProperty.Register("ShowLiner",
                                    typeof(bool),
                                    typeof(EditorSurface),
                                    new PropertyMetadata(false, OnShowLinerChanged));
            // Starts at DefaultZoomFactor; OnZoomFactorChanged reacts to each change.
            ZoomFactorProperty = DependencyProperty.Register("ZoomFactor",
                                    typeof(int),
                                    typeof(EditorSurface),
                                    new PropertyMetadata(DefaultZoomFactor, OnZoomFactorChanged));

            ShowGridProperty = DependencyProperty.Register("ShowGrid",
                                    typeof(bool),
                                    typeof(EditorSurface),
                                    new PropertyMetadata(false, OnShowGridChanged));

            SnapToGridProperty = DependencyProperty.Register("SnapToGrid",
                                    typeof(bool),
                                    typeof(EditorSurface),
                                    new PropertyMetadata(false));

            // No default value is given here, so WPF falls back to the default of double.
            SnapSpacingProperty = DependencyProperty.Register("SnapSpacing",
                                    typeof(double),
                                    typeof(EditorSurface),
                                    new PropertyMetadata());

            SnapToObjectsProperty = DependencyProperty.Register("SnapToObjects",
                                    typeof(bool),
                                    typeof(EditorSurface),
                                    new PropertyMetadata(false));

            // The registered name is "AutoSizeLabelProperty", so bindings and lookups by name have
            // to use that exact string.
            AutoSizeLabelProperty = DependencyProperty.Register("AutoSizeLabelProperty",
                                    typeof(bool),
                                    typeof(EditorSurface),
                                    new PropertyMetadata(false, OnAutoSizeChangedCallback));

            ShowAutosizeTicksProperty = DependencyProperty.Register("ShowAutosizeTicksProperty",
                                    typeof(bool),
                                    typeof(EditorSurface),
                                    new PropertyMetadata(true));

            // LabelSurfaceViewTypeValidateCallback can reject a value before it is stored;
            // OnLabelSurfaceViewTypeChanged runs only for values that pass.
            LabelSurfaceViewTypeProperty = DependencyProperty.Register("LabelSurfaceViewType",
                                    typeof(LabelSurfaceViewType),
                                    typeof(EditorSurface),
                                    new PropertyMetadata(OnLabelSurfaceViewTypeChanged), LabelSurfaceViewTypeValidateCallback);

            // OnCoerceLabelViewRotation adjusts each incoming angle before
            // OnLabelViewRotationChanged sees it. The default is 0.0.
            LabelViewRotationProperty = DependencyProperty.Register("LabelViewRotation",
                                    typeof(Double),
                                    typeof(EditorSurface),
                                    new PropertyMetadata(0.0, OnLabelViewRotationChanged, OnCoerceLabelViewRotation));

            LinerColorProperty = DependencyProperty.Register("LinerColor",
                                    typeof(Color),
                                    typeof(EditorSurface),
                                    new PropertyMetadata(Colors.LightGray, OnLinerColorChanged));

            // A new surface starts in Multiple view. The instance constructor passes this value to
            // UpdateView.
            ViewTypeProperty = DependencyProperty.Register("ViewType",
                                        typeof(EditorSurfaceViewType),
                                        typeof(EditorSurface),
                                        new PropertyMetadata(EditorSurfaceViewType.Multiple, OnViewTypeChanged));

            // The zoom bounds default to the values in Constants, and each has a change callback.
            MinimumZoomFactorProperty = DependencyProperty.Register("MinimumZoomFactor",
                                        typeof(int),
                                        typeof(EditorSurface),
                                        new PropertyMetadata(Constants.MinimumZoomFactor, MinimumZoomFactorChanged));

            MaximumZoomFactorProperty = DependencyProperty.Register("MaximumZoomFactor",
                                        typeof(int),
                                        typeof(EditorSurface),
                                        new PropertyMetadata(Constants.MaximumZoomFactor, MaximumZoomFactorChanged));

            // These three date and time settings have no change callbacks. They only store values
            // for other code to read.
            LastUsedDateTimeExpressionProperty = DependencyProperty.Register("LastUsedDateTimeExpression",
                                                     typeof(DateTimeExpression), typeof(EditorSurface),
                                                    new PropertyMetadata(null));

            RefreshDateTimeBeforePrintedProperty = DependencyProperty.Register("RefreshDateTimeBeforePrinted",
                                                     typeof(bool), typeof(EditorSurface),
                                                    new PropertyMetadata(false));

            RefreshDateTimeWhenOpenedProperty = DependencyProperty.Register("RefreshDateTimeWhenOpened",
                                                     typeof(bool), typeof(EditorSurface),
                                                    new PropertyMetadata(false));
        }

        /// <summary>
        /// The order of steps matters here. The rich text box must exist before SelectionProperties
        /// subscribes its handler, and DefaultProperties must exist before UpdateView runs. The
        /// routed handlers are in place before the controllers and history objects are created.
        /// </summary>
        public EditorSurface()
        {
            IsEditingTemplate = false;

            // The box keeps no undo stack of its own (IsUndoEnabled is false). Its key, text input
            // and text change events are routed to handlers on this surface.
            RichTextEditBox = new RichTextEditBox(this) { IsUndoEnabled = false, Focusable = true };
            // Making the box a focus scope lets WPF track logical focus inside it apart from the
            // rest of the window.
            FocusManager.SetIsFocusScope(RichTextEditBox, true);
            RichTextEditBox.PreviewKeyDown += TextEditBox_KeyDown;
            RichTextEditBox.PreviewTextInput += RichTextEditBox_PreviewTextInput;
            RichTextEditBox.TextChanged += RichTextEditBox_TextChanged;

            // The surface is panned through this one readonly TranslateTransform. Changing its
            // offsets moves the whole panel.
            RenderTransform = m_translateTransform;

            SelectedLabelSurfaceNumbers = new ObservableCollection<int>();
            // The change handler is attached at once, so any later Add or Clear on the collection
            // raises it.
            SelectedLabelSurfaceNumbers.CollectionChanged += SelectedLabelSurfaces_CollectionChanged;

            SelectionProperties = new SelectionProperties();
            // One property change from the app reaches both the surface handler and the rich text
            // box, in that order of subscription.
            SelectionProperties.AppChangedPropertiesEvent += SelectionProperties_PropertiesChanged;
            SelectionProperties.AppChangedPropertiesEvent += RichTextEditBox.OnSelectionPropertiesChanged;
            SelectionProperties.ValidateChangingPropertiesEvent += SelectionProperties_ValidateChangingPropertiesEvent;

            LabelProperties = new LabelPropertiesClass();
            // The same LabelPropertiesClass instance is shared with SelectionProperties and set to
            // CMYK colors.
            SelectionProperties.LabelProperties = LabelProperties;
            LabelProperties.ColorType = ColorType.CMYK;

            // The handler named EditorSurface_LayoutUpdated runs on SizeChanged, not on the
            // LayoutUpdated event.
            SizeChanged += EditorSurface_LayoutUpdated;
            DefaultProperties = new DefaultProperties();
            // At this point ViewType still holds its registered default, Multiple, unless a style
            // has already supplied a value.
            UpdateView(ViewType);

            // NOTE: Adding each handler as shown below, eliminates the possibility 
            // of two Handlers writing with each other.  Do not use '+=' anywhere
            // in the definition below

            AddHandler(Label.SelectionChangedEvent, new RoutedEventHandler(SelectionChanged));
            // AddHandler registers each routed event once on this element. Events raised by child
            // labels and shapes bubble up to these handlers.
            AddHandler(Label.ReloadPropertiesEvent, new RoutedEventHandler(ReloadProperties));
            AddHandler(Label.DrawObjectAddRemovedEvent, new RoutedEventHandler(DrawObjectAddRemoved));
            // IsLineMode is read only once, here in the constructor. The LabelSelectedEvent
            // handler is therefore attached only if line mode is already on at that moment.
            if (IsLineMode)
                AddHandler(Label.LabelSelectedEvent, new RoutedEventHandler(DrawObjectAddRemoved));
            AddHandler(ShapeBase.ShapeMovedEvent, new EventHandler<SelectionMovedEventArgs>(Label_SelectedObjectMoved));
            AddHandler(Label.SelectionResizedEvent, new EventHandler<SelectionResizedEventArgs>(Label_SelectedObjectResized));
            AddHandler(Label.ShapeTextChangedEvent, new EventHandler<ShapeTextChangedEventArgs>(Label_ShapeTextChanged));
            AddHandler(Label.ShapeEditingClosedEvent, new RoutedEventHandler(Label_ShapeEditingClosed));
            AddHandler(Label.ShapeCreatedEvent, new EventHandler<ShapeCreatedEventArgs>(Label_ShapeCreated));
            AddHandler(Label.ImageChangedEvent, new EventHandler<ImageChangedEventArgs>(Label_ImageChanged));
            // Handles placed on shapes raise these query events to fetch the zoom factor or this
            // IEditorSurface from the surface above them.
            AddHandler(HandleBase.GetZoomFactorEvent, new EventHandler<GetZoomFactorEventArgs>(HandleBase_GetZoomFactor));
            AddHandler(Label.QueryValueInLabelStyleEvent, new EventHandler<QueryValueInLabelStyleEventArgs>(Label_QueryValueInLabelStyle));
            AddHandler(RichTextShape.StartOpenForEditingEvent, new EventHandler<RichTextStartOpenForEditingEventArgs>(RichTextShape_StartOpenForEditing));
            AddHandler(RichTextShape.StartCloseEditingEvent, new RoutedEventHandler(RichTextShape_StartCloseEditing));
            AddHandler(ShapeBase.GetIEditorSurfaceEvent, new EventHandler<GetIEditorSurfaceEventArgs>(ShapeBase_GetIEditorSurface));

            // The selection controller and the undo history both take this surface.
            // DeselectAllLabelSurfaces and DeselectAllShapes later use the controller's
            // suppression scope.
            SelectionChangedController = new SelectionChangedController(this);
            UndoHistory = new CompositeUndoHistory(this);

            // HandleUndoHistoryChanged runs on every change to the composite history.
            UndoHistory.OnChanged += HandleUndoHistoryChanged;

            SelectionManager = new SelectionManager(this);

            LinkedEntityChangeRecorder = new RecordLinkedEntityChanges(this);


            // These defaults are set after the controllers exist. AllowResizeLabelOnAutoSize =
            // true makes SetupLineModeLabel mark zone containers as not fixed in size.
            AllowAutoSizeLabels = false;
            AllowResizeLabelOnAutoSize = true;
            ChangeSingleLabelSize = false;
            ShowGrid = false;
            CanUnlinkDataBoundObjectsOnDoubleClick = true;

            _findAndReplaceHelper = new FindAndReplaceHelper(this);
            IsDefaultHistoryEnabled = true;
        }


        /// <summary>
        /// The maximum supported labels for the current part.
        /// </summary>
        private int _maximumSupportedLabels = Constants.MaxNumberOfLabels;

        /// <summary>
        /// The setter stores any value without checking it. Whatever reads the capacity sees
        /// exactly what was assigned.
        /// </summary>
        private int _maximumUndoCapacity = Constants.MaxUndoCapacity;
        public int MaximumUndoCapacity
        {
            get { return _maximumUndoCapacity; }
            set { _maximumUndoCapacity = value; }
        }
        public bool IsDefaultHistoryEnabled { get; set; }


        /// <summary>
        /// Starts true; no code in this part of the class reads it.
        /// </summary>
        private bool m_canChangeNonTemplateItems = true;
        /// <summary>
        /// A plain wrapper around _canEditTextEntity. Changes raise no PropertyChanged
        /// notification.
        /// </summary>
        public bool CanEditTextEntitySet
        {
            get
            {
                return _canEditTextEntity;
            }
            set
            {
                _canEditTextEntity = value;
            }
        }

        /// <summary>
        /// The setter acts only when the new value is true and differs from the current one. It
        /// then stores the value, updates the mirror-linked-entities property on the regions and
        /// raises PropertyChanged. Assigning false leaves the field as it is.
        /// </summary>
        public bool IsDuplicateEnds
        {
            get
            {
                return _isDuplicateEnds;
            }
            set
            {
                if (value != _isDuplicateEnds)
                {
                    if (value)
                    {
                        _isDuplicateEnds = value;
                        SetRegionHasMirrorLinkedEntitiesProperty();
                        NotifyPropertyChanged("IsDuplicateEnds");
                    }
                }
            }
        }

        /// <summary>
        /// Works like IsDuplicateEnds: only a change to true is stored, and then the rotated-ends
        /// region property is set and PropertyChanged is raised. Assigning false has no effect.
        /// </summary>
        public bool IsRotateEnds
        {
            get
            {
                return _isRotateEnds;
            }
            set
            {
                if (value != _isRotateEnds)
                {
                    if (value)
                    {
                        _isRotateEnds = value;
                        SetRegionHasRotatedEndsProperty();
                        NotifyPropertyChanged("IsRotateEnds");
                    }
                }
            }
        }

        /// <summary>
        /// Opens the given line of the stacked text zone for editing and records it in the history.
        /// </summary>
        public void OpenLineForEditing(Label label, int openLineForEditing, Guid zoneId)
        {
            // Nothing happens outside line mode, for a null label or for a negative line index.
            if (!IsLineMode || label == null || openLineForEditing < 0)
            {
                return;
            }

            // The label's shapes are refreshed before the search, so the lookup by zoneId runs
            // over its current children.
            label.RefreshLabelShapes();
            var stackedTextShape = label.Children.OfType<StackedTextShape>().FirstOrDefault(z => z.ZoneId == zoneId);
            // If no stacked text shape carries the zone id, nothing is opened and no history item
            // is pushed.
            if (stackedTextShape != null)
            {
                // The line is opened at the origin point (0, 0). The returned RichTextShape
                // supplies the rich text for the history item.
                RichTextShape lineShape = stackedTextShape.OpenLineForEditing(openLineForEditing, new Point(0, 0), true, default(bool?));
                // The history item records the region, owner label number, zone id and the rich
                // text of the new line, so the line can be undone.
                stackedTextShape.RaisePushHistoryItemEvent(new NewWiremarkLineHistoryItem(stackedTextShape.Region, stackedTextShape.OwnerLabelNumber, stackedTextShape.ZoneId, lineShape.UdfRichText));
            }
        }

        /// <summary>
        /// Sets up the line-mode label on each region of the design in turn, with an empty text
        /// name.
        /// </summary>
        public void SetupLineModeLabel(int labelNum, Design design, LabelPartInfo partInfo)
        {
            foreach (Region region in design.Regions)
            {
                SetupLineModeLabel(labelNum, region, partInfo, "");
            }
        }

        /// <summary>
        /// Fills the zone containers of one region's label with their first text, fitted to the
        /// printable zone bounds of the part.
        /// </summary>
        public void SetupLineModeLabel(int labelNum, Region region, LabelPartInfo partInfo, string textName = "")
        {
            // For continuous landscape parts, this changes the passed partInfo height and the
            // shared DefaultProperties. The text autofit change therefore also applies to later
            // calls and to other text created with these defaults.
            if (partInfo.IsContinuous && partInfo.OutputOrientation == LabelOutputOrientation.Landscape)
            {
                // With MinLableLength at 0.118, the first branch is used and the height comes from
                // PartDimensionInTenThousandths. The literal 1000 is used only when MinLableLength
                // has been set below 0.1.
                partInfo.Height = MinLableLength >= 0.1 ? MinLableLength.PartDimensionInTenThousandths() : 1000;
                DefaultProperties.RichTextProperties.AutoFit = false;
            }

            // The bounds are read after any height change above, so they reflect the new height.
            var zoneBounds = partInfo.GetPrintableZoneBoundsInInchesForLabelContent();
            LineModeHelper.CreateAndFillInitialTextForZoneContainer(labelNum, region, DefaultProperties, zoneBounds, partInfo, textName);
            // labelNum indexes region.LabelContents. Only the ZoneContainerEntity items among that
            // label's entities are adjusted.
            foreach (ZoneContainerEntity zoneContainer in region.LabelContents[labelNum].LabelEntities.OfType<ZoneContainerEntity>())
            {
                // Containers become fixed in size exactly when labels may not be resized during
                // auto size. Each container then lays out its text items again.
                zoneContainer.IsFixedSize = !AllowResizeLabelOnAutoSize;
                zoneContainer.ArrangeTextItems();
            }
        }

        /// <summary>
        /// A public mutable field with a default of 0.5.
        /// </summary>
        public double BlueBorderThickness = 0.5;

        private readonly TranslateTransform m_translateTransform = new TranslateTransform();

        #region ScrollInterface
        /// <summary>
        /// Extent and viewport start empty. They hold the scroll extent and the visible area used
        /// by the IScrollInfo members.
        /// </summary>
        private Size m_extent = new Size(0, 0);
        private Size m_viewport = new Size(0, 0);
        #endregion

        #region EnsureShapeOnScreen

        /// <summary>
        /// LabelCopiesSpinControlVisible is an auto property with no notification. Call this method
        /// after changing it to copy the value onto each non-null label surface.
        /// </summary>
        public void UpdateSpinControlOnLabelSurface()
        {
            foreach (LabelSurface labelSurface in GetLabelSurfaces())
            {
                if (labelSurface != null)
                {
                    labelSurface.ShowLabelCopiesSpinControl = LabelCopiesSpinControlVisible;
                }
            }
        }

        /// <summary>
        /// If currentShape is a container, the result is the concatenation of the related shapes of
        /// each child, found recursively, so one shape can appear more than once. Otherwise every
        /// label on every LabelSurface is scanned. Top-level shapes and the direct children of
        /// top-level containers are tested with IsRelatedShapes; the containers themselves are not
        /// tested.
        /// </summary>
        public IEnumerable<IShape> GetRelatedDrawShapes(IShape currentShape, bool isIncludeUnique = true)
        {
            var relatedShapes = new List<IShape>();
            var shapeContainer = currentShape as IShapeContainer;

            if (shapeContainer != null)
            {
                foreach (var shape in shapeContainer.Shapes)
                {
                    relatedShapes.AddRange(GetRelatedDrawShapes(shape, isIncludeUnique));
                }
            }
            else
            {
                foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
                {
                    foreach (var label in labelSurface.Labels)
                    {
                        foreach (var shape in label.GetShapes())
                        {

                            shapeContainer = shape as IShapeContainer;
                            if (shapeContainer != null)
                            {
                                foreach (IShape s in shapeContainer.Shapes)
                                {
                                    if (IsRelatedShapes(s, currentShape, isIncludeUnique))
                                    {
                                        relatedShapes.Add(s);
                                    }
                                }
                            }
                            else
                            {
                                if (IsRelatedShapes(shape, currentShape, isIncludeUnique))
                                {
                                    relatedShapes.Add(shape);
                                }
                            }
                        }
                    }
                }
            }
            return relatedShapes;
        }


        #endregion EnsureShapeOnScreen

        #region LabelEntity lookup methods
        /// <summary>
        /// Finds the shapes associated with the given labelEntity.
        /// </summary>
        public IEnumerable<IShape> GetShapesForEntity(EntityBase labelEntity)
        {
            foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (var label in labelSurface.Labels)
                {
                    var matchingShapes = label.GetShapes()
                        .Where(shape => ReferenceEquals(shape.LabelEntity, labelEntity));

                    foreach (var shape in matchingShapes)
                    {
                        yield return shape;
                    }
                }
            }
        }

        /// <summary>
        /// Looks through every shape on every label for the one tied to shapeToCheck. A shape
        /// matches when it is a child of a StackedTextShape, or when its LabelEntity ID equals that
        /// of shapeToCheck.
        /// </summary>
        public Label GetLabelFromShape(IShape shapeToCheck)
        {
            Label label = null;
            foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (Label currentLabel in labelSurface.Labels)
                {
                    foreach (IShape shape in currentLabel.GetShapes())
                    {
                        if (shape is StackedTextShape)
                        {
                            var stackedText = (StackedTextShape)shape;

                            foreach (var child in stackedText.Shapes)
                            {

                                // The break statements leave only the innermost loop, and the scan
                                // goes on. The result is the last matching label found, or null
                                // when no label matches.
                                if (child == shapeToCheck)
                                {
                                    label = currentLabel;
                                    break;
                                }
                            }
                        }


                        if (shape?.LabelEntity.ID == shapeToCheck?.LabelEntity.ID)
                        {
                            label = currentLabel;
                            break;
                        }

                    }
                }
            }

            return label;
        }

        /// <summary>
        /// Unlike GetShapesForEntity, this builds the whole list at once. It keeps only
        /// IStackedTextShape shapes and compares their LabelEntity with == rather than
        /// ReferenceEquals.
        /// </summary>
        public IEnumerable<IStackedTextShape> GetShapesForStackedTextEntity(EntityBase labelEntity)
        {
            List<IStackedTextShape> stackedTextShapes = new List<IStackedTextShape>();
            foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (var label in labelSurface.Labels)
                {
                    IEnumerable<IStackedTextShape> labelEntities = label.GetShapes().OfType<IStackedTextShape>().Where(t => t.LabelEntity == labelEntity);
                    stackedTextShapes.AddRange(labelEntities);
                }
            }

            return stackedTextShapes;
        }

        /// <summary>
        /// Removes the visuals of all shapes related to the given shape.
        /// </summary>
        /// <param name="currentShape">the currently selected shape.</param>
        public void RemoveVisualOfRelatedDrawShapes(IShape currentShape)
        {
            foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (var label in labelSurface.Labels)
                {
                    // Matches are collected first and removed only after the loop over
                    // label.GetShapes(). This keeps the sequence being enumerated from being
                    // changed in the middle of the loop.
                    List<UIElement> shapesFound = new List<UIElement>();
                    foreach (var shape in label.GetShapes())
                    {
                        var shapeContainer = shape as IShapeContainer;

                        if (shape != null && shape.ContainsLabelEntity(currentShape.LabelEntity))
                        {
                            shapesFound.Add(shape as UIElement);
                        }

                        if (shapeContainer != null)
                        {
                            // Children of a container are gathered the same way and then removed
                            // from its Shapes. The container is redrawn once, and only if at least
                            // one child was removed.
                            List<IShape> childShapesFound = new List<IShape>();
                            foreach (var s in shapeContainer.Shapes)
                            {
                                if (s.ContainsLabelEntity(currentShape.LabelEntity))
                                {
                                    childShapesFound.Add(s);
                                }
                            }
                            foreach (IShape s in childShapesFound)
                            {
                                shapeContainer.Shapes.Remove(s);
                            }
                            if (childShapesFound.Count > 0)
                            {
                                shapeContainer.Draw();
                            }
                        }
                    }
                    // Top-level matches are taken off the label's visuals only after every shape
                    // on that label has been checked.
                    foreach (var s in shapesFound)
                    {
                        label.RemoveVisualFromLabel(s);
                    }
                }
            }
        }
        #endregion

        #region command helpers
        /// <summary>
        /// Deselects all selected labelsurfaces and labels.
        /// </summary>
        public void DeselectAllLabelSurfaces()
        {
            // Label surfaces are deselected inside the suppression scope. SelectionManager and
            // SelectedLabelSurfaceNumbers are cleared after that scope is disposed.
            using (SelectionChangedController.SuppressSelectionChanged())
            {
                var labelSurfaces = InternalChildren.OfType<LabelSurface>().ToArray(); //to avoid collection changed.
                foreach (var labelSurface in labelSurfaces)
                {
                    labelSurface.DeselectLabelSurface();
                }
            }
            SelectionManager.ClearSelection();
            // Clearing the numbers raises the CollectionChanged handler attached in the
            // constructor.
            SelectedLabelSurfaceNumbers.Clear();
        }

        public void SelectAllLabels()
        {
            // In single view, only the visible label number is added, and only if it is not
            // already selected. SingleViewVisibleLabelNumber must have a value here.
            if (ViewType == EditorSurfaceViewType.Single)
            {
                if (!SelectedLabelSurfaceNumbers.Contains(SingleViewVisibleLabelNumber.Value))
                {
                    SelectedLabelSurfaceNumbers.Add(SingleViewVisibleLabelNumber.Value);
                }
            }
            else
            {
                // Regions must not be empty, because Max throws on an empty sequence. For example,
                // regions whose last printable label numbers are 2 and 4 give 5, so surface
                // numbers 0 through 4 are selected.
                var maxLastPrintable = Regions.Select(x => x.LabelContents.LastPrintableLabelNbr + 1).Max();
                SelectedLabelSurfaceNumbers.Clear();
                for (var i = 0; i < maxLastPrintable; i++)
                {
                    SelectedLabelSurfaceNumbers.Add(i);
                }
            }

            // Surface numbers are set before shapes are selected, because the shape selection
            // works on the selected labels.
            SelectAllShapesOnSelectedLabels(false);
            CleanUpItems();
            InvalidateMeasure();

        }

        /// <summary>
        /// Selects the entities of every region on every printable label copy and hands the result
        /// to SelectionProperties as a list of SelectedLabel items. A wait cursor is shown
        /// meanwhile, and the finally block restores the previous cursor even on an early return.
        /// </summary>
        public void SelectAllLabelsOnAllSides()
        {
            var currentCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {

                // Uses the same count as SelectAllLabels: the largest LastPrintableLabelNbr + 1
                // across Regions.
                var maxLastPrintable = Regions.Select(x => x.LabelContents.LastPrintableLabelNbr + 1).Max();
                var selectedlabels = new List<SelectedLabel>();

                //The FirstOrDefault can be null because the UI in single label mode only has one label surface 
                //added to the UI. Therefore, we don't need to find the actual labelsurface than what is on the UI.
                LabelSurface firstLabelSurface = InternalChildren.OfType<LabelSurface>().FirstOrDefault();
                if (firstLabelSurface == null)
                {
                    return;
                }
                SelectedLabelSurfaceNumbers.Clear();
                for (var i = 0; i < maxLastPrintable; i++)
                {
                    SelectedLabelSurfaceNumbers.Add(i);
                }
                foreach (var region in Regions)
                {
                    // If any region has no label on the first surface, the method returns at once
                    // and SetSelection is never called. By then the surface numbers have already
                    // been filled.
                    var label = firstLabelSurface.GetLabelForRegion(region);
                    if (label == null) return;
                    foreach (var labelSurfaceToPrintNumber in SelectedLabelSurfaceNumbers)
                    {
                        // The label size comes from the first surface's label for this region. It
                        // is converted from dots to inches and used for every label copy.
                        Point labelSize = new Point(label.ActualWidth, label.ActualHeight).DotsToInches();
                        var selectedLabel = new SelectedLabel(labelSurfaceToPrintNumber, labelSize.X, labelSize.Y);

                        foreach (EntityBase entity in region.LabelEntities)
                        {
                            // Each sub-entity of a zone container is selected without the checks
                            // below. The container itself is never selected.
                            if (entity is ZoneContainerEntity)
                            {
                                foreach (EntityBase subEntity in ((ZoneContainerEntity)entity).LabelEntities)
                                {
                                    SelectionManager.SelectLabelEntity(subEntity, labelSurfaceToPrintNumber, region);
                                    selectedLabel.SelectedEntities.Add(subEntity);
                                }
                                continue;
                            }
                            // An entity already selected on this label copy is skipped. Otherwise
                            // entities that cannot be selected (unless a template is being
                            // edited), rectangle and rounded-rectangle frames and preprinted
                            // graphics are left out.
                            if (!SelectionManager.IsEntitySelectedOnLabel(entity, labelSurfaceToPrintNumber, region))
                            {
                                if (!IsEditingTemplate)
                                {
                                    if (!entity.CanSelect) continue;
                                }

                                if (entity.Name == FrameTypes.RectangleFrame.ToString()) { continue; }
                                if (entity.Name == FrameTypes.RoundedRectangleFrame.ToString()) { continue; }
                                if (entity.IsPreprintedGraphic()) continue;
                                SelectionManager.SelectLabelEntity(entity, labelSurfaceToPrintNumber, region);
                                selectedLabel.SelectedEntities.Add(entity);
                            }
                        }
                        selectedlabels.Add(selectedLabel);
                    }
                }
                // With more than 50 selected labels, SetSelection runs about 100 ms later through
                // a timer. With 50 or fewer it runs at once, before CleanUpItems.
                if (selectedlabels.Count > 50)
                {
                    DelayedAction(100, (o, a) => { SelectionProperties.SetSelection(selectedlabels); });
                }
                else
                {
                    SelectionProperties.SetSelection(selectedlabels);
                }
                CleanUpItems();
                InvalidateMeasure();
            }
            finally
            {
                Mouse.OverrideCursor = currentCursor;
            }
        }

        /// <summary>
        /// Runs action once after msDelayed milliseconds. The first Tick handler turns the timer
        /// off, and the action runs on the same tick. Windows Forms timers raise Tick on the
        /// thread's message loop.
        /// </summary>
        private void DelayedAction(int msDelayed, EventHandler action)
        {
            var t = new System.Windows.Forms.Timer() { Interval = msDelayed };
            t.Tick += (o, e) => { t.Enabled = false; };
            t.Tick += action;
            t.Enabled = true;
        }


        /// <summary>
        /// Deslects all shapes on all label surfaces
        /// </summary>
        public void DeselectAllShapes()
        {
            // Each label deselects its own shapes inside the suppression scope. A copied list is
            // iterated, so the loop does not run over the live InternalChildren.
            using (SelectionChangedController.SuppressSelectionChanged())
            {
                var labelSurfaces = InternalChildren.OfType<LabelSurface>().ToList(); //to avoid collection changed.
                foreach (var labelSurface in labelSurfaces)
                {
                    foreach (var label in labelSurface.Labels)
                        label.DeselectAllShapes();
                }

            }

        }

        /// <summary>
        /// Updates the current label entities for plain text for vertical center alinment.
        /// Requires dot layout view in line mode.
        /// </summary>
        public void UpdateForVerticalCenterAlignment()
        {
            // Only center-aligned zone containers in ActiveRegion are checked. A container is
            // rearranged only when AddRemoveLinesToStackedText(false) reports a change.
            if (IsLineMode)
            {
                bool haveDataChanged = false;
                foreach (ZoneContainerEntity zoneContainer in ActiveRegion.LabelEntities.OfType<ZoneContainerEntity>())
                {
                    if (zoneContainer.VerticalAlignment == VerticalAlignment.Center)
                        if (zoneContainer.AddRemoveLinesToStackedText(false))
                        {
                            haveDataChanged = true;
                            zoneContainer.ArrangeTextItems();
                        }
                }
                // All changed containers are written back to the UDF in one call, and only if at
                // least one changed.
                if (haveDataChanged)
                    UpdateLabelsToUdf();
            }
        }

        /// <summary>
        /// Commits changes to a shape's udf object via the shape.
        /// The commit is currently used by the text shape to first apply
        /// fake effects to characters that then need to be committed
        /// when the control is closing. But it is generic and could be applied
        /// to any shape.
        /// </summary>
        public void CommitEditingChanges()
        {
            // Every shape with IsOpenForEditing set, on every label of every surface, commits its
            // changes. The shapes stay open.
            foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (var label in labelSurface.Labels)
                {
                    foreach (var shape in label.GetShapes().Where(shape => shape.IsOpenForEditing))
                    {
                        shape.CommitEditingChanges();
                    }
                }
            }
        }

        public void CancelEditingChanges()
        {
            foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (var label in labelSurface.Labels)
                {
                    // ToList copies the label's shapes first, so the loop does not run over the
                    // live sequence while CancelEditingChanges runs.
                    foreach (var shape in label.GetShapes().ToList().Where(shape => shape.IsOpenForEditing))
                    {
                        shape.CancelEditingChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Closes each shape returned by FindOpenShapes, using CloseEditing with no argument.
        /// CancelOpenShapes uses CloseEditing(false) instead.
        /// </summary>
        public void CloseOpenShapes()
        {
            var shapes = FindOpenShapes();

            foreach (var shapeValuePair in shapes)
            {
                shapeValuePair.Value.CloseEditing();
            }
        }



        #region methods for command


        /// <summary>
        /// This is a method provide access to open shapes by widget controls only.
        /// It is not intented to use internally.
        /// </summary>
        /// <returns></returns>
        public Dictionary<Label, IShape> FindOpenShapes()
        {
            // Open shapes are keyed by their label, so each label can appear only once. A second
            // open shape on the same label would make Dictionary.Add throw.
            Dictionary<Label, IShape> openShapes = new Dictionary<Label, IShape>();

            foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (var label in labelSurface.Labels)
                {
                    foreach (var shape in label.GetShapes().Where(shape => shape.IsOpenForEditing))
                    {
                        openShapes.Add(label, shape);
                    }
                }
            }
            return openShapes;
        }

        /// <summary>
        /// Each label surface handles stopping the editing of label copies itself.
        /// </summary>
        public void StopEditingLabelCopies()
        {
            foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
            {
                labelSurface.StopEditingLabelCopies();

            }
        }

        public void CancelOpenShapes()
        {
            foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (var label in labelSurface.Labels)
                {
                    // Open shapes are gathered before any are closed, so the loop over
                    // label.GetShapes() does not run while shapes are closing.
                    var shapesToClose = new List<IShape>();
                    foreach (var shape in label.GetShapes())
                    {
                        if (shape.IsOpenForEditing)
                        {
                            shapesToClose.Add(shape);
                        }
                    }
                    foreach (var shape in shapesToClose)
                    {
                        shape.CloseEditing(false);
                    }
                }
            }
        }
        #endregion

        #endregion
        #region operations for commands
        /// <summary>
        /// Returns selections on all label surfaces
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IShape> GetAllSelectedObjects()
        {
            var shapes = new List<IShape>();
            foreach (var labelSurface in InternalChildren.OfType<LabelSurface>())
            {
                foreach (var label in labelSurface.Labels)
                {
                    foreach (var shape in label.SelectionGroup.Shapes)
                    {
                        shapes.Add(shape);
                        foreach (var s in GetRelatedDrawShapes(shape))
                        {
                            if (!shapes.Contains(s)) shapes.Add(s);
                        }
                    }
                    shapes.Add(label.SelectionGroup);
                }
            }
            return shapes;
        }
        #endregion


        /// <summary>
        /// Includes unique shapes by passing true for isIncludeUnique.
        /// </summary>
        public void UpdateAllRelatedShapes(IShape currentShape)
        {
            UpdateAllRelatedShapes(currentShape, true);
        }

        /// <summary>
        /// Redraws each shape related to currentShape, moves its handles and checks them against
        /// the unprintable area of its own region and label. Text-on-arc entities tied to
        /// currentShape's entity are updated first.
        /// </summary>
        public void UpdateAllRelatedShapes(IShape currentShape, bool isIncludeUnique)
        {
            var relatedShapes = GetRelatedDrawShapes(currentShape, isIncludeUnique);

            UpdateTextOnArcRelatedEntities(currentShape?.LabelEntity);

            foreach (var shape in relatedShapes)
            {
                shape.Draw();
                shape.MoveAndDrawHandles();
                ((ShapeBase)shape).CheckHandleOnLabel(GetUnprintableRect(shape.Region, shape.OwnerLabelNumber));
                var stackedShape = shape as IStackedTextShape;
                // A stacked text shape in wiremark mode has its text rebuilt, unless it is the
                // group that holds currentShape.
                if (stackedShape != null && currentShape.ParentGroup != stackedShape)
                {
                    if (stackedShape.IsWiremarkMode)
                        stackedShape.UpdateWireMarkText();
                }
                // Off-screen labels are marked dirty only when at least one related shape was
                // found.
                m_offscreenLabelsDirty = true;
            }

        }

        #endregion editor surface view
    }

}
