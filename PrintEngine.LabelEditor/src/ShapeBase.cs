/*
 * Serves as the common base for the WPF elements that show and edit one label entity. Geometry,
 * rotation, lock and print state are read from and written to the wrapped EntityBase, with bounds
 * kept in inches and converted to dots for drawing and handles. Requests that need the surrounding
 * editor go out as bubbling routed events, and when the shape sits in a parent group most are
 * raised from the group element instead; these include bounds checks, zoom factor, editor surface
 * lookup, history pushes and selection changes. Selecting creates resize handles on the handle
 * layer, placed and given cursors by shape and view rotation, then trimmed by the resize pattern;
 * deselecting or opening for editing removes them. Static switches shared by every shape control
 * drawing and red error colouring.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.BuildUDF;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.Common.Framework.Extensions;
using System.Xml.Serialization;
using PrintEngine.Common;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Base class for all shape elements on a label (rectangle, ellipse, text, barcode etc...)
    /// </summary>
    public abstract class ShapeBase : UIElement, IShape, IDisposable
    {
        #region Routed Events
    
        /// <summary>
        /// Each CLR event below only adds or removes handlers for the matching routed event
        /// registered further down, so a handler attached on any ancestor element receives the same
        /// notifications as one attached here.
        /// </summary>
        public event RoutedEventHandler RequestDeselection
        {
            add { AddHandler(RequestDeselectionEvent, value); }
            remove { RemoveHandler(RequestDeselectionEvent, value); }
        }

        public event RoutedEventHandler RequestSelection
        {
            add { this.AddHandler(RequestSelectionEvent, value); }
            remove { this.RemoveHandler(RequestSelectionEvent, value); }
        }

        public event EventHandler<FindNextShapeEventArgs> FindNextShape
        {
            add { this.AddHandler(FindNextShapeEvent, value); }
            remove { this.RemoveHandler(FindNextShapeEvent, value); }
        }

        public event EventHandler<FindPreviousShapeEventArgs> FindPreviousShape
        {
            add { this.AddHandler(FindPreviousShapeEvent, value); }
            remove { this.RemoveHandler(FindPreviousShapeEvent, value); }
        }

        public event EventHandler<FindShapeOnNextLabelEventArgs> FindShapeOnNextLabel
        {
            add { this.AddHandler(FindShapeOnNextLabelEvent, value); }
            remove { this.RemoveHandler(FindShapeOnNextLabelEvent, value); }
        }

        public event EventHandler<FindShapeOnPreviousLabelEventArgs> FindShapeOnPreviousLabel
        {
            add { this.AddHandler(FindShapeOnPreviousLabelEvent, value); }
            remove { this.RemoveHandler(FindShapeOnPreviousLabelEvent, value); }
        }

        public event RoutedEventHandler NavigateToShape
        {
            add { this.AddHandler(NavigateToShapeEvent, value); }
            remove { this.RemoveHandler(NavigateToShapeEvent, value); }
        }

        public event EventHandler<PushHistoryItemEventArgs> PushHistoryItem
        {
            add { this.AddHandler(PushHistoryItemEvent, value); }
            remove { this.RemoveHandler(PushHistoryItemEvent, value); }
        }

        public event RoutedEventHandler MovingStarted
        {
            add { AddHandler(MovingStartedEvent, value); }
            remove { RemoveHandler(MovingStartedEvent, value); }
        }

        public event RoutedEventHandler MovingFinished
        {
            add { AddHandler(MovingFinishedEvent, value); }
            remove { RemoveHandler(MovingFinishedEvent, value); }
        }

        public event RoutedEventHandler EntityChanged
        {
            add { AddHandler(EntityChangedEvent, value); }
            remove { RemoveHandler(EntityChangedEvent, value); }
        }

        public event EventHandler<SelectionMovedEventArgs>? ShapeMoved
        {
            add { AddHandler(ShapeMovedEvent, value); }
            remove { RemoveHandler(ShapeMovedEvent, value); }
        }

        public event EventHandler<CheckIfShapeIsInLabelBoundsEventArgs>? CheckIfShapeIsInLabelBounds
        {
            add { AddHandler(CheckIfShapeIsInLabelBoundsEvent, value); }
            remove { RemoveHandler(CheckIfShapeIsInLabelBoundsEvent, value); }
        }

        public event EventHandler<NavigateToCopiesSpinControlEventArgs>? NavigateToCopiesSpinControl
        {
            add { this.AddHandler(NavigateToCopiesSpinControlEvent, value); }
            remove { this.RemoveHandler(NavigateToCopiesSpinControlEvent, value); }
        }

        public event EventHandler<GetIEditorSurfaceEventArgs> GetIEditorSurface
        {
            add { this.AddHandler(GetIEditorSurfaceEvent, value); }
            remove { this.RemoveHandler(GetIEditorSurfaceEvent, value); }
        }

        public event RoutedEventHandler RemoveShapeFromLabel
        {
            add { this.AddHandler(RemoveShapeFromLabelEvent, value); }
            remove { this.RemoveHandler(RemoveShapeFromLabelEvent, value); }
        }

        public event RoutedEventHandler AddShapeToLabel
        {
            add { this.AddHandler(AddShapeToLabelEvent, value); }
            remove { this.RemoveHandler(AddShapeToLabelEvent, value); }
        }

        public event RoutedEventHandler AddVisualToLabel
        {
            add { this.AddHandler(AddVisualToLabelEvent, value); }
            remove { this.RemoveHandler(AddVisualToLabelEvent, value); }
        }

        public event RoutedEventHandler VisualRemovingFromLabel
        {
            add { this.AddHandler(VisualRemovingFromLabelEvent, value); }
            remove { this.RemoveHandler(VisualRemovingFromLabelEvent, value); }
        }

        public event EventHandler<ConstrainRectToLabelEventArgs> ConstrainRectToLabel
        {
            add { this.AddHandler(ConstrainRectToLabelEvent, value); }
            remove { this.RemoveHandler(ConstrainRectToLabelEvent, value); }
        }

        /// <summary>
        /// Every event is registered with the bubbling strategy and ShapeBase as owner, so it
        /// travels from the shape up through its visual ancestors; this is how the label, view and
        /// editor surface answer query events by filling in the event arguments that the shape
        /// reads back after raising.
        /// </summary>
        public static readonly RoutedEvent RequestDeselectionEvent = EventManager.RegisterRoutedEvent("RequestDeselection", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapeBase));

        public static readonly RoutedEvent RequestSelectionEvent = EventManager.RegisterRoutedEvent("RequestSelection", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapeBase));

        public static readonly RoutedEvent FindNextShapeEvent = EventManager.RegisterRoutedEvent("FindNextShape", RoutingStrategy.Bubble, typeof(EventHandler<FindNextShapeEventArgs>), typeof(ShapeBase));

        public static readonly RoutedEvent FindPreviousShapeEvent = EventManager.RegisterRoutedEvent("FindPreviousShape", RoutingStrategy.Bubble, typeof(EventHandler<FindPreviousShapeEventArgs>), typeof(ShapeBase));

        public static readonly RoutedEvent FindShapeOnNextLabelEvent = EventManager.RegisterRoutedEvent("FindShapeOnNextLabel", RoutingStrategy.Bubble, typeof(EventHandler<FindShapeOnNextLabelEventArgs>), typeof(ShapeBase));

        public static readonly RoutedEvent FindShapeOnPreviousLabelEvent = EventManager.RegisterRoutedEvent("FindShapeOnPreviousLabel", RoutingStrategy.Bubble, typeof(EventHandler<FindShapeOnPreviousLabelEventArgs>), typeof(ShapeBase));

        public static readonly RoutedEvent NavigateToShapeEvent = EventManager.RegisterRoutedEvent("NavigateToShape", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapeBase));

        public static readonly RoutedEvent PushHistoryItemEvent = EventManager.RegisterRoutedEvent("PushHistoryItem", RoutingStrategy.Bubble, typeof(EventHandler<PushHistoryItemEventArgs>), typeof(ShapeBase));

        public static readonly RoutedEvent MovingStartedEvent = EventManager.RegisterRoutedEvent("MovingStarted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapeBase));

        public static readonly RoutedEvent MovingFinishedEvent = EventManager.RegisterRoutedEvent("MovingFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapeBase));

        public static readonly RoutedEvent EntityChangedEvent = EventManager.RegisterRoutedEvent("EntityChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapeBase));

        public static readonly RoutedEvent ShapeMovedEvent = EventManager.RegisterRoutedEvent("ShapeMoved", RoutingStrategy.Bubble, typeof(EventHandler<SelectionMovedEventArgs>), typeof(ShapeBase));

        /// <summary>
        /// Works as a query: the shape raises it and then reads ShapeIsInLabelBounds from the args,
        /// so whichever ancestor handles it decides whether error colours and the red border apply.
        /// </summary>
        public static readonly RoutedEvent CheckIfShapeIsInLabelBoundsEvent = EventManager.RegisterRoutedEvent("CheckIfShapeIsInLabelBounds", RoutingStrategy.Bubble, typeof(EventHandler<CheckIfShapeIsInLabelBoundsEventArgs>), typeof(ShapeBase));

        public static readonly RoutedEvent NavigateToCopiesSpinControlEvent = EventManager.RegisterRoutedEvent("NavigateToCopiesSpinControl", RoutingStrategy.Bubble, typeof(EventHandler<NavigateToCopiesSpinControlEventArgs>), typeof(ShapeBase));

        /// <summary>
        /// Also a query: a handler sets EditorSurface on the args, and GetEditorSurface returns
        /// null when nothing does.
        /// </summary>
        public static readonly RoutedEvent GetIEditorSurfaceEvent = EventManager.RegisterRoutedEvent("GetIEditorSurface", RoutingStrategy.Bubble, typeof(EventHandler<GetIEditorSurfaceEventArgs>), typeof(ShapeBase));

        public static readonly RoutedEvent RemoveShapeFromLabelEvent = EventManager.RegisterRoutedEvent("RemoveShapeFromLabel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapeBase));

        public static readonly RoutedEvent AddShapeToLabelEvent = EventManager.RegisterRoutedEvent("AddShapeToLabel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapeBase));

        public static readonly RoutedEvent AddVisualToLabelEvent = EventManager.RegisterRoutedEvent("AddVisualToLabel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapeBase));

        public static readonly RoutedEvent VisualRemovingFromLabelEvent = EventManager.RegisterRoutedEvent("VisualRemovingFromLabel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ShapeBase));

        public static readonly RoutedEvent ConstrainRectToLabelEvent = EventManager.RegisterRoutedEvent("ConstrainRectToLabel", RoutingStrategy.Bubble, typeof(EventHandler<ConstrainRectToLabelEventArgs>), typeof(ShapeBase));
        #endregion

        #region DependencyProperty
        /// <summary>
        /// Assigned in the static constructor by adding ShapeBase as an owner of the framework flow
        /// direction property rather than registering a new one.
        /// </summary>
        public static readonly DependencyProperty FlowDirectionProperty;

        #region EntityDPs
        /// <summary>
        /// These four colour properties are registered in the static constructor with their
        /// defaults; handles use HandleColor, and the selection outline picks primary or secondary
        /// by the shape's position in its selection group.
        /// </summary>
        public static readonly DependencyProperty HandleColorProperty;
        public static readonly DependencyProperty SecondaryHandleColorProperty;
        public static readonly DependencyProperty SelectionPrimaryColorProperty;
        public static readonly DependencyProperty SelectionSecondaryColorProperty;
        #endregion

        #endregion

        /// <summary>
        /// Reads and writes through FlowDirectionProperty, which shares its identity with
        /// FrameworkElement.FlowDirectionProperty through AddOwner.
        /// </summary>
        public new FlowDirection FlowDirection
        {
            get
            {
                return (FlowDirection)GetValue(FlowDirectionProperty);
            }
            set
            {
                SetValue(FlowDirectionProperty, value);
            }
        }

        /// <summary>
        /// These static switches are process-wide: changing one affects every shape at once. This
        /// one starts true from its initializer; the others either get their starting values in the
        /// static constructor or keep the type default.
        /// </summary>
        public static bool PreventGroupedEntitiesToBeCutAndFill { get; set; } = true;

        public static bool HideShapeCutOutline { get; set; }

        /// <summary>
        /// When true, GetDrawColor and therefore DrawWithRenderer turn entity colours red for
        /// shapes reported outside the label bounds; it is set true in the static constructor.
        /// </summary>
        public static bool ErrorColorOn { get; set; }

        /// <summary>
        /// Gates DrawErrorBorder; the static constructor does not set it, so it starts false.
        /// </summary>
        public static bool ErrorBorderOn { get; set; }

        public static FullColorBlackTextDwgMode fullColorBlackTextDwgMode { get; set; }
        
        public static bool bDrawTextAsGeometry { get; set; }

        public static bool bDrawGridEntityCellContent { get; set; }

        public static bool bDrawGroupEntityCutElements { get; set; }

        public static bool bDontDrawBorderAroundtemplateRichTextShape { get; set; }

        public static bool bIgnorePickListPlaceholderBorder { get; set; }

        /// <summary>
        /// Counterpart of ErrorColorOn for handles and selection outlines, read through
        /// GetSelectionDrawColor; starts true.
        /// </summary>
        public static bool ErrorColorForHandlesOn { get; set; }

        #region EntityDPs
        /// <summary>
        /// Passed by the parameterless CreateHandles as the colour of all eight handles, though
        /// GetSelectionDrawColor may still swap it for red.
        /// </summary>
        public Color HandleColor
        {
            get
            {
                return (Color)GetValue(HandleColorProperty);
            }
            set
            {
                SetValue(HandleColorProperty, value);
            }
        }

        /// <summary>
        /// Passed by the parameterless CreateHandles as its second colour argument.
        /// </summary>
        public Color SecondaryHandleColor
        {
            get
            {
                return (Color)GetValue(SecondaryHandleColorProperty);
            }
            set
            {
                SetValue(SecondaryHandleColorProperty, value);
            }
        }

        /// <summary>
        /// Outline colour for the first shape in a selection group's list, unless the parent is a
        /// stacked text shape in wiremark mode.
        /// </summary>
        public Color SelectionPrimaryColor
        {
            get
            {
                return (Color)GetValue(SelectionPrimaryColorProperty);
            }
            set
            {
                SetValue(SelectionPrimaryColorProperty, value);
            }
        }

        /// <summary>
        /// Outline colour for the other members of a selection group, and for a shape whose
        /// selection group lists no shapes.
        /// </summary>
        public Color SelectionSecondaryColor
        {
            get
            {
                return (Color)GetValue(SelectionSecondaryColorProperty);
            }
            set
            {
                SetValue(SelectionSecondaryColorProperty, value);
            }
        }
        #endregion

        #region IShape Members

        /// <summary>
        /// Gets/sets the tool used when the mouse goes down on the shape.
        /// </summary>
        /// <value>The id of the mouse down tool.</value>
        [XmlIgnore]
        public Guid MouseDownTool
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the label entity.
        /// </summary>
        /// <value>The label entity.</value>
        public EntityBase LabelEntity { get; internal set; }

        /// <summary>
        /// Gets the bounds in dots.
        /// </summary>
        /// <value>The bounds in dots.</value>
        [XmlIgnore]
        public Rect BoundsInDots
        {
            // Converts the unrotated inch bounds with the InchesToDots extension; rotation is not
            // applied here.
            get { return BoundsInInches.InchesToDots(); }
        }

        /// <summary>
        /// Gets the bounds in inches.
        /// </summary>
        /// <value>The bounds in inches.</value>
        [XmlIgnore]
        public virtual Rect BoundsInInches
        {
            get
            {
                // Negative widths or heights are clamped to zero because a WPF Size rejects
                // negative values; for example Width -0.5 and Height 1 at position (2,3) give the
                // rect (2,3,0,1).
                double width = Math.Max(LabelEntity.Width, 0.0);
                double height = Math.Max(LabelEntity.Height, 0.0);
                Size size = new Size(width,height);
                return new Rect(LabelEntity.Position, size);
            }
        }

        /// <summary>
        /// Gets the rotated bounds in dots.
        /// </summary>
        /// <value>The rotated bounds in dots.</value>
        [XmlIgnore]
        public Rect RotatedBoundsInDots
        {
            // Axis-aligned box around the rotated shape, in dots; the error border of an ungrouped
            // shape and the dashed selection outline are drawn with it.
            get { return RotatedBoundsInInches.InchesToDots(); }
        }

        /// <summary>
        /// Gets the rotated bounds in inches.
        /// </summary>
        /// <remarks>
        /// Currently rotation only applies to the shape. This position is useful for handles and other related
        /// drawing content.
        /// </remarks>
        /// <value>The rotated bounds in inches.</value>
        [XmlIgnore] 
        public virtual Rect RotatedBoundsInInches
        {
            get
            {
                Rect bounds = BoundsInInches;
                if (ParentGroup != null)
                {
                    // The parent group's entity is expected to be a ZoneContainerEntity. Its
                    // rotation about the zone centre is applied first, so a grouped shape's box
                    // follows the group before its own rotation is added.
                    var zone = ParentGroup.LabelEntity as ZoneContainerEntity;
                    var groupRotation = zone!.Rotation;
                    var groupCenter = zone.ZoneBounds.GetCenter();

                    bounds = new RotateTransform(groupRotation, groupCenter.X, groupCenter.Y).TransformBounds(bounds);
                }

                // The shape then turns around its own centre, or around its top-left corner when
                // the entity anchors rotation there. Example: a 2 x 1 inch box at (0,0) rotated 90
                // degrees about its centre (1,0.5) becomes the box from (0.5,-0.5) to (1.5,1.5).
                Point rotationPoint = bounds.GetCenter();
                if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
                {
                    rotationPoint = bounds.TopLeft;
                }

                // TransformBounds returns the axis-aligned box of the rotated corners, so at
                // angles that are not multiples of 90 the result is larger than the shape itself.
                bounds = new RotateTransform(Rotation, rotationPoint.X, rotationPoint.Y).TransformBounds(bounds);
                return bounds;
            }
        }

        /// <summary>
        /// Returns a rect that "tricks" graphic LINE mode
        /// into draw cut into the cut line and not inside
        /// </summary>
        [XmlIgnore]
        public virtual Rect UnRotateRotatedBoundsInInchesForLineModeSPCPlacement
        {
            get
            {
                // Same steps as RotatedBoundsInInches but without the parent group's zone
                // rotation, so only the shape's own rotation about its centre or top-left is
                // applied.
                Rect bounds = BoundsInInches;
               
                Point rotationPoint = bounds.GetCenter();
                if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
                {
                    rotationPoint = bounds.TopLeft;
                }

                bounds = new RotateTransform(Rotation, rotationPoint.X, rotationPoint.Y).TransformBounds(bounds);
                return bounds;
            }
        }

        /// <summary>
        /// Bounds to be used when displaying the visuals.
        /// </summary>
        [XmlIgnore]
        public virtual Rect DisplayVisualBoundsInDots
        {
            get { return DisplayVisualBoundsInInches.InchesToDots(); }
        }

        /// <summary>
        /// Bounds to be used when displaying the visuals.
        /// </summary>
        [XmlIgnore]
        public virtual Rect DisplayVisualBoundsInInches
        {
            get {
                // Keeps the size but moves the origin to (0,0), giving bounds in the shape's own
                // coordinates; for example (2,3,1,0.5) becomes (0,0,1,0.5).
                Rect box = BoundsInInches;
                box.Location = new Point(0.0, 0.0);
                return box;
            }
        }

        /// <summary>
        /// Rotation of shape.
        /// </summary>
        [XmlIgnore]
        public virtual double Rotation
        {
            // Stored on the entity in degrees. Rotate keeps its results between 0 and 360, but
            // this setter passes the value straight to the entity as given.
            get { return LabelEntity.Rotation; }
            set
            {
                LabelEntity.Rotation = value;
                UpdateLastPrintableLabelNbr();
            }
        }

        /// <summary>
        /// Gets or sets the owner label number.
        /// </summary>
        /// <value>The owner label number.</value>
        [XmlIgnore]
        public int OwnerLabelNumber
        {
            // Label number used when refreshing entity state, when adding replacement entities to
            // the region, and when deciding whether template objects are drawn greyed.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the parent group.
        /// </summary>
        /// <value>The parent group.</value>
        public IShapeContainer ParentGroup
        {
            // Non-null when the shape sits inside a group container. Several members then raise
            // their events from the group element by casting it to ShapeBase, and
            // RotatedBoundsInInches reads its entity as a zone container.
            get { return m_parentGroup; }
            set { m_parentGroup = value; }
        }

        private IShapeContainer m_parentGroup;
        /// <summary>
        /// Selection this shape belongs to; the order of its Shapes list picks the outline colour,
        /// and its multi-selection flag suppresses this shape's own handles.
        /// </summary>
        private SelectionShape m_selectionGroup;

        public SelectionShape SelectionGroup
        {
            get { return m_selectionGroup; }
            set { m_selectionGroup = value; }
        }

        [XmlIgnore]
        public Guid ConfigTypeId
        {
            get;
            internal set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is open for editing.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is open for editing; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public virtual bool IsOpenForEditing
        {
            // Set by OpenForEditing and cleared by CloseEditing; while it is true the shape has no
            // handles and Rotate does nothing.
            get;
            internal set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool IsSelected
        {
            // CreateHandles draws nothing while this is false, so Select must set it before
            // building handles.
            get;
            protected set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance can be opened for editing.
        /// </summary>
        /// <value><c>true</c> if this instance can be opened for editing; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public bool CanOpenForEditing
        {
            // SetDefaults does not set this, so it starts false and OpenForEditing refuses until
            // something enables it.
            get;
            set;
        }

        /// <summary>
        /// Able to rotate the shape.
        /// </summary>
        [XmlIgnore]
        public bool CanRotate
        {
            // Starts true from SetDefaults; Rotate ignores calls while it is false.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object is locked and cannot be modified.
        /// </summary>
        /// <value><c>true</c> if this instance is locked; otherwise, <c>false</c>.</value>
        [XmlIgnore]
        public virtual bool IsLocked
        {
            get
            {
                // Locked shapes ignore MoveShape, stay closed in OpenForEditing, and CreateHandle
                // copies the flag onto every handle.
                return LabelEntity.IsLocked;
            }
            set
            {
                LabelEntity.IsLocked = value;
                UpdateLastPrintableLabelNbr();
            }
        }

        [XmlIgnore]
        public virtual bool CanMove
        {
            get
            {
                return LabelEntity.CanMove;
            }
            set
            {
                LabelEntity.CanMove = value;
            }
        }

        [XmlIgnore]
        public bool CanGroupResize
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the resize pattern for this instance.
        /// </summary>
        /// <value>The type of the resize pattern.</value>
        [XmlIgnore]
        public virtual ResizeHandleType ResizePattern
        {
            get
            {
                // Read by UpdateHandleSizing to decide which handles lose their ability to resize.
                return LabelEntity.ResizePattern;
            }
            set
            {
                LabelEntity.ResizePattern = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can be selected.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can be selected; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public virtual bool CanSelect
        {
            get
            {
                return LabelEntity.CanSelect;
            }
            set
            {
                LabelEntity.CanSelect = value;
            }
        }

        [XmlIgnore]
        public bool IsShapeCopiedToAllLabels
        {
            get
            {
                // Read from the entity through the IsCopiedToAllLabels extension.
                return this.LabelEntity.IsCopiedToAllLabels();
            }
            set
            {
                // Only entities with dynamic properties can carry the copy flag; for any other
                // entity the setter has no effect.
                var owp = LabelEntity as EntityWithDynamicProperties;
                if (owp != null)
                {
                    owp.SetProperty("CopyToAllLabels", true);
                }
            }
        }

        [XmlIgnore]
        public bool CanPrint
        {
            get
            {
                return LabelEntity.CanPrint;
            }

            set
            {
                LabelEntity.CanPrint = value;
                UpdateLastPrintableLabelNbr();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a valid datum object to bind to.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance can be data bound; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public virtual bool CanDataBind
        {
            get { return LabelEntity.SupportsDataBinding; }
        }

        /// <summary>
        /// Gets a value indicating whether the shape is a valid data bound object.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has a valid datum to databind to; otherwise, <c>false</c>.
        /// </value>
        [XmlIgnore]
        public bool IsValidDataBoundObject
        {
            get
            {
                // True only for a non-null entity that supports data binding, implements
                // IDataBoundEntity and reports IsDataBound; each missing condition yields false
                // rather than an exception.
                if (this.LabelEntity == null)
                {
                    return false;
                }

                if (this.LabelEntity.SupportsDataBinding)
                {
                    var entity = this.LabelEntity as IDataBoundEntity;
                    if (entity != null)
                    {
                        return entity.IsDataBound;
                    }
                }
                return false;
            }
        }

        [XmlIgnore]
        public virtual bool IsLinkedObject
        {
            get { return this.LabelEntity.IsLinked(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show bounds handles.
        /// </summary>
        [XmlIgnore]
        public bool ShowBoundsHandles
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets an optional selection point for the shape if it is currently being selected by a mouse action.
        /// This can be used in certain situations to prime the mouse in a position for dragging. For example,
        /// drag/dropping shape that is already part of multiple selection.
        /// </summary>
        [XmlIgnore]
        public Point? SelectionPoint
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets whether the shape can be reselected (aka promoted).
        /// </summary>
        [XmlIgnore]
        public bool AllowReselection
        {
            get;
            set;
        }

        [XmlIgnore]
        public virtual Region Region
        {
            get
            {
                // Read from the entity's parent region; DrawWithRenderer and ReplaceLabelEntity
                // rely on it.
                return LabelEntity.ParentRegion;
            }

            set
            {
                // Assigning a region through the shape always throws NotSupportedException.
                throw new NotSupportedException();
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Runs once per process before the first shape is created or a static member is used,
        /// registering the colour properties and giving the shared switches their starting values.
        /// </summary>
        static ShapeBase()
        {
            HandleColorProperty = DependencyProperty.Register("HandleColor", typeof(Color), typeof(ShapeBase), new PropertyMetadata(Color.FromArgb(255, 0, 255, 0)));
            SecondaryHandleColorProperty = DependencyProperty.Register("SecondaryHandleColor", typeof(Color), typeof(ShapeBase), new PropertyMetadata(Colors.DodgerBlue));
            SelectionSecondaryColorProperty = DependencyProperty.Register("SelectionHandleColor", typeof(Color), typeof(ShapeBase), new PropertyMetadata(Colors.Magenta));
            SelectionPrimaryColorProperty = DependencyProperty.Register("SelectionHandleFirstObjectColor", typeof(Color), typeof(ShapeBase), new PropertyMetadata(Color.FromArgb(255, 0, 255, 0)));
            // AddOwner reuses the framework's existing flow direction property and its metadata.
            FlowDirectionProperty = FrameworkElement.FlowDirectionProperty.AddOwner(typeof(ShapeBase));
            ErrorColorOn = true;
            ErrorColorForHandlesOn = true;
            fullColorBlackTextDwgMode = FullColorBlackTextDwgMode.UseCmykColorForBlackTextDrawing;
            bDrawTextAsGeometry = false;
            bDrawGridEntityCellContent = false;
            bDrawGroupEntityCutElements = true;
            HideShapeCutOutline = false;
            bIgnorePickListPlaceholderBorder = false;
        }

        /// <summary>
        /// Leaves LabelEntity null; the null-forgiving operator only silences nullable warnings. An
        /// entity must be supplied through ChangeEntity or the internal setter before members that
        /// dereference it, such as Rotation, IsLocked or MoveShape, are used.
        /// </summary>
        protected ShapeBase()
        {
            SetDefaults();
            LabelEntity = null!;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeBase"/> class.
        /// </summary>
        /// <param name="labelEntity">The label entity.</param>
        /// <param name="labelNumber">The label number.</param>
        protected ShapeBase(EntityBase labelEntity, int labelNumber)
        {
            SetDefaults();

            LabelEntity = labelEntity;
            OwnerLabelNumber = labelNumber;            
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Sets common default settings for the shape.
        /// </summary>
        private void SetDefaults()
        {
            // New shapes start with the move tool on mouse down, rotation allowed and bounds
            // handles shown, while CanOpenForEditing and IsSelected keep their false defaults.
            MouseDownTool = MoveTool.ToolGuid;
            CanRotate = true;
            CanGroupResize = true; // Default to true so that groups don't require all their children to turn this on
            ShowBoundsHandles = true; // default to true so that shapes not contained by Label element will still show bounds.
        }

        /// <summary>
        /// Convert the handle from a bounded handletype to its respective rotated handletype.
        /// </summary>
        /// <param name="currentHandleType">The current handle type.</param>
        /// <returns></returns>
        internal HandleType ConvertRotatedHandleType(HandleType currentHandleType, double rotation)
        {
            // Translates a side handle's type into the entity's own frame by the quadrant of the
            // shape's Rotation: [45,135), [135,225) or [225,315). Corner types, and any angle
            // outside [45,315), come back unchanged. Example: at 90 degrees TopCenter becomes
            // CenterRight and CenterLeft becomes TopCenter.
            HandleType result = currentHandleType;
            if (Rotation >= 45.0 && Rotation < 135.0)
            {
                // Each test compares the original type, not the result so far, so a mapping made
                // by one test is not remapped by a later one; at 90 degrees TopCenter becomes
                // CenterRight and the CenterRight test no longer matches.
                if (currentHandleType == HandleType.TopCenter)
                {
                    result = HandleType.CenterRight;
                }
                if (currentHandleType == HandleType.BottomCenter)
                {
                    result = HandleType.CenterLeft;
                }
                if (currentHandleType == HandleType.CenterLeft)
                {
                    result = HandleType.TopCenter;
                }
                if (currentHandleType == HandleType.CenterRight)
                {
                    result = HandleType.BottomCenter;
                }
            }
            else if (Rotation >= 135.0 && Rotation < 225.0)
            {
                if (currentHandleType == HandleType.TopCenter)
                {
                    result = HandleType.BottomCenter;
                }
                if (currentHandleType == HandleType.BottomCenter)
                {
                    result = HandleType.TopCenter;
                }
                if (currentHandleType == HandleType.CenterLeft)
                {
                    result = HandleType.CenterRight;
                }
                if (currentHandleType == HandleType.CenterRight)
                {
                    result = HandleType.CenterLeft;
                }
            }
            else if (Rotation >= 225.0 && Rotation < 315.0)
            {
                if (currentHandleType == HandleType.TopCenter)
                {
                    result = HandleType.CenterLeft;
                }
                if (currentHandleType == HandleType.BottomCenter)
                {
                    result = HandleType.CenterRight;
                }
                if (currentHandleType == HandleType.CenterLeft)
                {
                    result = HandleType.BottomCenter;
                }
                if (currentHandleType == HandleType.CenterRight)
                {
                    result = HandleType.TopCenter;
                }
            }
            return result;
        }

        /// <summary>
        /// Create a handle for the ShapeBase.
        /// </summary>
        /// <param name="handlePoint">Handle point.</param>
        /// <param name="anchorPoint">Anchor point</param>
        /// <param name="handleTypeEnum">The handle type</param>
        /// <param name="cursor">The cursor.</param>
        protected virtual HandleBase CreateHandle(Point handlePoint, Point anchorPoint, HandleType handleTypeEnum, Cursor cursor, Color handleColor)
        {
            // HandleBase.CreateHandle picks the concrete handle class for the type; the opposite
            // point supplied by CreateHandles is stored as the handle's anchor.
            HandleBase handle = HandleBase.CreateHandle(handleTypeEnum, this);
            handle.Location = handlePoint;
            handle.AnchorPoint = anchorPoint;
            handle.HandleType = handleTypeEnum;
            handle.Cursor = cursor;
            handle.HandleColor = handleColor;
            handle.Radius = Constants.HandleRadius;
            // Handles inherit the lock flag, and entities that cannot resize get handles with
            // resizing off; later steps such as UpdateHandleSizing only turn resizing off, never
            // back on.
            handle.IsLocked = IsLocked;

            if(LabelEntity != null && !LabelEntity.CanResize)
            {
                handle.AllowResize = false;
            }

            return handle;
        }        

        protected void CreateHandles()
        {
            // Parameterless form used by Select, CloseEditing and MoveAndDrawHandles; it uses the
            // current colour properties.
            CreateHandles(HandleColor, SecondaryHandleColor);
        }

        /// <summary>
        /// Deletes the adorners for the shape.
        /// </summary>
        protected void DeleteAdorners()
        {
            // Removes every adorner the handle layer returns for this shape; when no handle layer
            // is found nothing happens.
            if (HandleLayer.GetHandleLayer(this) is { } handleLayer)
            {
                if (handleLayer.GetAdorners(this) != null)
                {
                    foreach (Adorner adorner in handleLayer.GetAdorners(this)!)
                    {
                        handleLayer.Remove(adorner);
                    }
                }
            }
        }

        protected bool CheckForPermissionOfHandles()
        {
            // Handles appear only for a selected shape that is neither inside a parent group nor
            // part of a selection of several shapes.
            if (!IsSelected)
            {
                return false;
            }
            if (ParentGroup != null)
            {
                return false;
            }
            if (SelectionGroup != null && SelectionGroup.IsMultipleShapeSelection)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates/recreates the handles to be drawn on the shape
        /// </summary>
        protected virtual void CreateHandles(Color handleColor, Color secondaryColor)
        {            
            if (LabelEntity != null)
            {
                // The entity state is refreshed for this shape's label number before its bounds
                // are read for handle placement.
                LabelEntity.UpdateEntityState(OwnerLabelNumber);
            }

            // Old handles are removed before the permission check, so an unselected or grouped
            // shape ends up with no handles at all.
            DeleteHandles();

            if (!CheckForPermissionOfHandles()) return; // avoids selections inside groupshape...

            // Only the handle colour goes through the error check; red replaces it when the shape
            // is out of label bounds and ErrorColorForHandlesOn is set.
            handleColor = GetSelectionDrawColor(handleColor);
        
            Rect btm = BoundsInDots;

            // Use label anchor location for shape rotation not CENTER BUT for Text shapes we need Top
            Point labelAnchor = btm.GetCenter();
            if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
            {
                labelAnchor = btm.TopLeft;
            }

            // Corners are rotated about the same anchor the bounds properties use, so the handles
            // sit on the rotated outline. Example: a 100 x 50 dot box at (0,0) rotated 90 degrees
            // about its centre (50,25) puts its top-left corner at (75,-25).
            RotateTransform rt = new RotateTransform(Rotation, labelAnchor.X, labelAnchor.Y);

            // Create the 4 corner point handles
            Point topLeft = rt.Transform(btm.TopLeft);
            Point bottomRight = rt.Transform(btm.BottomRight);

            Point topRight = rt.Transform(btm.TopRight);
            Point bottomLeft = rt.Transform(btm.BottomLeft);

            // The view rotation only affects which cursor each handle gets, not where it is
            // placed; it stays 0 when no editor surface answers.
            var labelview = GetEditorSurface();
            double labelViewRotation = 0.0;
            if(labelview != null)
                labelViewRotation = labelview.LabelViewRotation;

            var handleLayer = HandleLayer.GetHandleLayer(this);
            // Without a handle layer there is nowhere to add handles, so the method stops here and
            // UpdateHandleSizing is not run.
            if (handleLayer == null)
                return;
            var topLeftCursor = GetHandleCursor(HandleType.TopLeft, Rotation, labelViewRotation);
            // Each corner handle is anchored at the diagonally opposite rotated corner.
            handleLayer.Add(CreateHandle(topLeft, bottomRight, HandleType.TopLeft, topLeftCursor, handleColor));
            var bottomBottomRightCursor = GetHandleCursor(HandleType.BottomRight, Rotation, labelViewRotation);
            handleLayer.Add(CreateHandle(bottomRight, topLeft, HandleType.BottomRight, bottomBottomRightCursor, handleColor));
            var topRightCursor = GetHandleCursor(HandleType.TopRight, Rotation, labelViewRotation);
            handleLayer.Add(CreateHandle(topRight, bottomLeft, HandleType.TopRight, topRightCursor, handleColor));
            var bottomLeftCursor = GetHandleCursor(HandleType.BottomLeft, Rotation, labelViewRotation);
            handleLayer.Add(CreateHandle(bottomLeft, topRight, HandleType.BottomLeft, bottomLeftCursor, handleColor));
            
            // Now the middle block handles have to be positioned properly based on the rotation
            Rect rtBtm = rt.TransformBounds(btm);
            Point middleTop = rtBtm.GetMiddleTop();
            Point middleBottom = rtBtm.GetMiddleBottom();
            Point middleLeft = rtBtm.GetMiddleLeft();
            Point middleRight = rtBtm.GetMiddleRight();

            // rotations multiple of 90 degrees this shortcut avoids a lot of redundant code
            if (Rotation >= 315.0 || Rotation < 45.0)
            {
                middleTop = rt.Transform(btm.GetMiddleTop());
                middleBottom = rt.Transform(btm.GetMiddleBottom());
                middleLeft = rt.Transform(btm.GetMiddleLeft());
                middleRight = rt.Transform(btm.GetMiddleRight());
            }
            else if (Rotation >= 45.0 && Rotation < 135.0)
            {
                // In each quadrant a side-named handle is placed on a different unrotated edge
                // midpoint, matching ConvertRotatedHandleType; at 90 degrees the TopCenter handle
                // goes on the entity's own right edge, and UpdateHandleSizing then judges it as
                // CenterRight.
                middleTop = rt.Transform(btm.GetMiddleRight());
                middleBottom = rt.Transform(btm.GetMiddleLeft());
                middleLeft = rt.Transform(btm.GetMiddleTop());
                middleRight = rt.Transform(btm.GetMiddleBottom());
            }
            else if (Rotation >= 135.0 && Rotation < 225.0)
            {
                middleTop = rt.Transform(btm.GetMiddleBottom());
                middleBottom = rt.Transform(btm.GetMiddleTop());
                middleLeft = rt.Transform(btm.GetMiddleRight());
                middleRight = rt.Transform(btm.GetMiddleLeft());
            }
            else
            {
                middleTop = rt.Transform(btm.GetMiddleLeft());
                middleBottom = rt.Transform(btm.GetMiddleRight());
                middleLeft = rt.Transform(btm.GetMiddleBottom());
                middleRight = rt.Transform(btm.GetMiddleTop());
            }

            var middleTopCursor = GetHandleCursor(HandleType.TopCenter, Rotation, labelViewRotation);
            // Each middle handle is anchored at the handle on the opposite side.
            handleLayer.Add(CreateHandle(middleTop, middleBottom, HandleType.TopCenter, middleTopCursor, handleColor));
            var middleBottomCursor = GetHandleCursor(HandleType.BottomCenter, Rotation, labelViewRotation);
            handleLayer.Add(CreateHandle(middleBottom, middleTop, HandleType.BottomCenter, middleBottomCursor, handleColor));
            var middleLeftCursor = GetHandleCursor(HandleType.CenterLeft, Rotation, labelViewRotation);
            handleLayer.Add(CreateHandle(middleLeft, middleRight, HandleType.CenterLeft, middleLeftCursor, handleColor));
            var middleRightCursor = GetHandleCursor(HandleType.CenterRight, Rotation, labelViewRotation);
            handleLayer.Add(CreateHandle(middleRight, middleLeft, HandleType.CenterRight, middleRightCursor, handleColor));

            // Runs last so it can turn off resizing on the handles just added, according to the
            // resize pattern.
            UpdateHandleSizing();
        }

        /// <summary>
        /// Turns off resizing for any handle whose location, rounded to whole units, lies outside
        /// labelSize; points on the edge count as inside. For example a handle at (100.4,-0.6)
        /// rounds to (100,-1) and is outside a label rect that starts at y 0.
        /// </summary>
        public void CheckHandleOnLabel(Rect labelSize)
        {
            var handleLayer = HandleLayer.GetHandleLayer(this);
            if (handleLayer == null) return;
            Adorner[] handles = handleLayer.GetAdorners(this);
            if (handles != null)
            {
                foreach (Adorner adorner in handles)
                {
                    // Adorners that are not handles are skipped.
                    HandleBase handle = adorner as HandleBase;
                    if (handle != null)
                    {
                        if (!labelSize.Contains(new Point(Math.Round(handle.Location.X), Math.Round(handle.Location.Y))))
                        {
                            // Under a Label the restriction applies only when that label
                            // constrains objects; under any other visual parent it always applies.
                            if (this.VisualParent is Label)
                            {
                                if (((Label)this.VisualParent).ConstrainObjectsOnLabel)
                                {
                                    handle.AllowResize = false;
                                }
                            }
                            else
                            {
                                handle.AllowResize = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shorthand for a view with no rotation.
        /// </summary>
        protected static Cursor GetHandleCursor(HandleType type, double rotation)
        {
            return GetHandleCursor(type, rotation, 0);
        }

        protected static Cursor GetHandleCursor(HandleType type, double rotation, double labelRotation)
        {
            // The cursor reflects shape and view rotation together, wrapped with % 360; shape 300
            // plus view 90 gives 30.
            double rotate = rotation + labelRotation;
            rotate = rotate % 360;

            // This diagonal pair cycles through the four resize cursors every 45 degrees of
            // combined rotation. Example: TopRight at combined 30 falls in 23 to 67 and gets
            // SizeWE.
            if ((type == HandleType.TopRight) || (type == HandleType.BottomLeft))
            {
                if (rotate >= 338) return Cursors.SizeNESW;
                else if (rotate <= 22) return Cursors.SizeNESW;
                else if (rotate >= 23 && rotate <= 67) return Cursors.SizeWE;
                else if (rotate >= 68 && rotate <= 112) return Cursors.SizeNWSE;
                else if (rotate >= 113 && rotate <= 157) return Cursors.SizeNS;
                else if (rotate >= 158 && rotate <= 202) return Cursors.SizeNESW;
                else if (rotate >= 203 && rotate <= 247) return Cursors.SizeWE;
                else if (rotate >= 248 && rotate <= 292) return Cursors.SizeNWSE;
                else if (rotate >= 293 && rotate <= 337) return Cursors.SizeNS;
            }
            else if ((type == HandleType.TopLeft) || (type == HandleType.BottomRight))
            {
                // The other diagonal pair starts from the opposite diagonal cursor; at combined
                // 100, TopLeft gets SizeNESW.
                if (rotate >= 338) return Cursors.SizeNWSE;
                else if (rotate <= 22) return Cursors.SizeNWSE;
                else if (rotate >= 23 && rotate <= 67) return Cursors.SizeNS;
                else if (rotate >= 68 && rotate <= 112) return Cursors.SizeNESW;
                else if (rotate >= 113 && rotate <= 157) return Cursors.SizeWE;
                else if (rotate >= 158 && rotate <= 202) return Cursors.SizeNWSE;
                else if (rotate >= 203 && rotate <= 247) return Cursors.SizeNS;
                else if (rotate >= 248 && rotate <= 292) return Cursors.SizeNESW;
                else if (rotate >= 293 && rotate <= 337) return Cursors.SizeWE;
            }
            else
            {
                // For side handles the view rotation decides which axis a handle starts on: with
                // the view at a multiple of 180, top and bottom handles start vertical; at other
                // view angles, left and right handles do. Example: TopCenter with shape 90 and
                // view 0 gives 90, in 68 to 112, so SizeNS.
                if (labelRotation % 180 == 0 && (type == HandleType.TopCenter || type == HandleType.BottomCenter) ||
                    labelRotation % 180 != 0 && (type == HandleType.CenterLeft || type == HandleType.CenterRight))
                {
                    if (rotate >= 338 || rotate <= 22) return Cursors.SizeNS;
                    else if (rotate >= 23 && rotate <= 44) return Cursors.SizeNESW;
                    else if (rotate >= 45 && rotate <= 67) return Cursors.SizeNWSE;
                    else if (rotate >= 68 && rotate <= 112) return Cursors.SizeNS;
                    else if (rotate >= 113 && rotate <= 134) return Cursors.SizeNESW;
                    else if (rotate >= 135 && rotate <= 157) return Cursors.SizeNWSE;
                    else if (rotate >= 158 && rotate <= 202) return Cursors.SizeNS;
                    else if (rotate >= 203 && rotate <= 224) return Cursors.SizeNESW;
                    else if (rotate >= 225 && rotate <= 247) return Cursors.SizeNWSE;
                    else if (rotate >= 248 && rotate <= 292) return Cursors.SizeNS;
                    else if (rotate >= 293 && rotate <= 314) return Cursors.SizeNESW;
                    else if (rotate >= 315 && rotate <= 337) return Cursors.SizeNWSE;
                }
                else if (((labelRotation % 180) == 0) && (type == HandleType.CenterLeft || type == HandleType.CenterRight) ||
                    ((labelRotation % 180)) != 0 && (type == HandleType.TopCenter || type == HandleType.BottomCenter))
                {
                    // Horizontal-start side handles follow the same bands with the cursors
                    // swapped. Example: TopCenter with shape 0 and view 90 comes here at combined
                    // 90 and gets SizeWE.
                    if (rotate >= 338 || rotate <= 22) return Cursors.SizeWE;
                    else if (rotate >= 23 && rotate <= 44) return Cursors.SizeNWSE;
                    else if (rotate >= 45 && rotate <= 67) return Cursors.SizeNESW;
                    else if (rotate >= 68 && rotate <= 112) return Cursors.SizeWE;
                    else if (rotate >= 113 && rotate <= 134) return Cursors.SizeNWSE;
                    else if (rotate >= 135 && rotate <= 157) return Cursors.SizeNESW;
                    else if (rotate >= 158 && rotate <= 202) return Cursors.SizeWE;
                    else if (rotate >= 203 && rotate <= 224) return Cursors.SizeNWSE;
                    else if (rotate >= 225 && rotate <= 247) return Cursors.SizeNESW;
                    else if (rotate >= 248 && rotate <= 292) return Cursors.SizeWE;
                    else if (rotate >= 293 && rotate <= 314) return Cursors.SizeNWSE;
                    else if (rotate >= 315 && rotate <= 337) return Cursors.SizeNESW;
                }           
            }

            // Reached for handle types not listed above and whenever no range matches.
            return Cursors.Arrow;
        }

        /// <summary>
        /// Create the selection group outline
        /// </summary>
        protected void DrawSelectionOutline(SyranexDrawingContext drawingContext)
        {
            // The error border is drawn first, regardless of ShowBoundsHandles, so a shape with
            // hidden bounds handles can still show it.
            DrawErrorBorder(drawingContext);

            if (ShowBoundsHandles == false)
            {
                return;
            }
     
            bool isWiremarkMode = false;
            // A parent stacked text shape in wiremark mode stops its children from getting the
            // primary colour.
            if(ParentGroup is StackedTextShape stackedTextShapeParent)
            {
                isWiremarkMode = stackedTextShapeParent.IsWiremarkMode;
            }

            // Without a selection group no outline is drawn. The first shape in the group's list
            // gets the primary colour; the other members, and a shape whose group lists no shapes,
            // get the secondary colour.
            if (SelectionGroup != null)
            {
                if (SelectionGroup.Shapes.Count == 0)
                {
                    DrawSelectionOutline(drawingContext, SelectionSecondaryColor);
                }
                else if (SelectionGroup.Shapes[0] == this && isWiremarkMode == false)
                {
                    DrawSelectionOutline(drawingContext, SelectionPrimaryColor);
                }
                else
                {
                    DrawSelectionOutline(drawingContext, SelectionSecondaryColor);
                }
            }
        }

        protected void DrawErrorBorder(SyranexDrawingContext drawingContext)
        {
            // Only unselected shapes that can show on screen get the red border, and only while
            // ErrorBorderOn is set.
            if (ErrorBorderOn && !IsSelected && LabelEntity != null && LabelEntity.CanShowOnScreen)
            {
                CheckIfShapeIsInLabelBoundsEventArgs eventArgs = new CheckIfShapeIsInLabelBoundsEventArgs(ShapeBase.CheckIfShapeIsInLabelBoundsEvent, this);

                // The pattern match always succeeds because the coalesce falls back to this shape,
                // so the query goes out from the parent group when it is a ShapeBase and from this
                // shape otherwise.
                if ((ParentGroup as ShapeBase ?? this) is ShapeBase shapeBase) // always try the parent group if it exists
                {
                    shapeBase.RaiseEvent(eventArgs);
                }

                if (!eventArgs.ShapeIsInLabelBounds)
                {
                    // Get the zoom factor
                    GetZoomFactorEventArgs getZoomFactor = new GetZoomFactorEventArgs(HandleBase.GetZoomFactorEvent, this);
                    RaiseEvent(getZoomFactor);
                    // A missing zoom answer counts as 100 percent. The pen width is 100 divided by
                    // the zoom, so it shrinks as zoom grows: zoom 200 gives 0.5 and zoom 50 gives
                    // 2.
                    int zoomFactor = getZoomFactor.ZoomFactor ?? 100;

                    double originalLineSize = 100.0 / ((double)zoomFactor);

                    var rectangleBorderPen = new Pen(
                        Brushes.Red,
                        originalLineSize);

                    // the rotated bound rectangle should account for the label shape rotation as Well
                    Rect rotatedBoundRect = ParentGroup == null ? this.RotatedBoundsInDots : BoundsInDots;
                    // Grouped shapes use their unrotated dot bounds here, while ungrouped ones use
                    // the rotated box.
                    drawingContext.DrawRectangle(null, rectangleBorderPen, rotatedBoundRect);
                }
            }
        }

        /// <summary>
        /// Create the selection group outline
        /// </summary>
        protected virtual void DrawSelectionOutline(SyranexDrawingContext drawingContext, Color color)
        {
            // Get the zoom factor
            GetZoomFactorEventArgs getZoomFactor = new GetZoomFactorEventArgs(HandleBase.GetZoomFactorEvent, this);
            RaiseEvent(getZoomFactor);
            // Same zoom handling as DrawErrorBorder, written as 1/(zoom/100); zoom 400 gives a pen
            // 0.25 wide.
            int zoomFactor = getZoomFactor.ZoomFactor ?? 100;

            double originalLineSize = 1.0 / (((double)zoomFactor) / 100.0);

            // The requested colour still passes through GetSelectionDrawColor, so an out-of-bounds
            // shape gets a red outline while ErrorColorForHandlesOn is set.
            Pen rectangleBorderPen = new Pen(new System.Windows.Media.SolidColorBrush(this.GetSelectionDrawColor(color)), originalLineSize);
            rectangleBorderPen.DashStyle = DashStyles.Dash;

            // the rotated bound rectangle should account for the label shape rotation as Well
            Rect rotatedBoundRect = this.RotatedBoundsInDots;
            drawingContext.DrawRectangle(null, rectangleBorderPen, rotatedBoundRect);
        }

        /// <summary>
        /// Updates the handle sizing based on the pattern.
        /// </summary>
        protected virtual void UpdateHandleSizing()
        {
            // Each handle is judged by its rotated type from ConvertRotatedHandleType. The method
            // only ever sets AllowResize to false, so rights removed by CreateHandle or
            // CheckHandleOnLabel stay removed. Cast<HandleBase> expects every adorner returned for
            // this shape to be a handle; any other type throws InvalidCastException.
            var handleLayer = HandleLayer.GetHandleLayer(this);
            if (handleLayer == null) return;
            Adorner[] handles = handleLayer.GetAdorners(this);
            if (handles != null)
            {
                foreach (HandleBase handle in handles.Cast<HandleBase>())
                {
                    // Example with ResizePattern TopLeft at rotation 0: TopCenter, CenterLeft,
                    // TopLeft, TopRight and BottomLeft lose resizing, leaving BottomRight,
                    // BottomCenter and CenterRight active. DirectionalFreeRotate disables all
                    // eight handles, and AnyScale disables none.
                    switch (ConvertRotatedHandleType(handle.HandleType, this.Rotation))
                    {
                        case HandleType.BottomCenter:
                            if (ResizePattern == ResizeHandleType.DirectionalFreeRotate
                                || ResizePattern == ResizeHandleType.BottomRight)
                            {
                                handle.AllowResize = false;
                            }
                            break;
                        case HandleType.TopCenter:
                            if (ResizePattern == ResizeHandleType.DirectionalFreeRotate
                                || ResizePattern == ResizeHandleType.BottomRight
                                || ResizePattern == ResizeHandleType.TopLeft)
                            {
                                handle.AllowResize = false;
                            }
                            break;
                        case HandleType.CenterLeft:
                            if (ResizePattern == ResizeHandleType.DirectionalFreeRotate
                                || ResizePattern == ResizeHandleType.TopRight
                                || ResizePattern == ResizeHandleType.TopLeft)
                            {
                                handle.AllowResize = false;
                            }
                            break;
                        case HandleType.CenterRight:
                            if (ResizePattern == ResizeHandleType.DirectionalFreeRotate
                                || ResizePattern == ResizeHandleType.TopRight)
                            {
                                handle.AllowResize = false;
                            }
                            break;
                        case HandleType.TopLeft:
                            if (ResizePattern != ResizeHandleType.AnyScale || ResizePattern == ResizeHandleType.TopLeft)
                            {
                                handle.AllowResize = false;
                            }
                            break;
                        case HandleType.TopRight:
                            if (ResizePattern != ResizeHandleType.AnyScale)
                            {
                                handle.AllowResize = false;
                            }
                            break;
                        case HandleType.BottomLeft:
                            if (ResizePattern != ResizeHandleType.AnyScale)
                            {
                                handle.AllowResize = false;
                            }
                            break;
                        case HandleType.BottomRight:
                            if (ResizePattern != ResizeHandleType.AnyScale && ResizePattern != ResizeHandleType.TopLeft)
                            {
                                handle.AllowResize = false;
                            }
                            break;
                    }
                }
            }
        }

        protected void UpdateLastPrintableLabelNbr()
        {
            var t = this.Region;
        }

        /// <summary>
        /// Swaps the shape's entity for a new one while updating the region, every related copy on
        /// other labels and the undo history. Returns the list RemoveLabelContent gives back, or an
        /// empty list when the old entity is not in the region's entity list.
        /// </summary>
        protected List<int> ReplaceLabelEntity(EntityBase newLabelEntity)
        {
            List<int> removedConts = new List<int>();

            // The event args capture the old and new entity now, before LabelEntity is reassigned;
            // they are raised only at the very end.
            LabelEntityChangedRoutedEventArgs eventArgs = new LabelEntityChangedRoutedEventArgs(EntityChangedEvent, LabelEntity, newLabelEntity);

            eventArgs.Source = this;

            // The old entity must belong to a region; its ParentRegion is used for every add and
            // remove below.
            Region region = LabelEntity.ParentRegion;

            // Related copies are looked up from the old entity before anything is removed from the
            // region.
            IEnumerable<EntityBase> relatedEntities = ObjectCopiesHelper.GetRelatedEntities(LabelEntity);

            // store old properties
            EntityProperties oldProperties = new EntityProperties();
            // Properties read from the old entity are applied to the new one, so the replacement
            // carries them over.
            oldProperties.ReadFrom(LabelEntity);
            oldProperties.ApplyTo(newLabelEntity);

            if (region.LabelEntities.Contains(LabelEntity))
            {
                // Placeholders are removed before the entity itself, and the new entity is then
                // added for this shape's label number.
                removedConts = region.RemoveLabelContent(LabelEntity);        // remove placeholders

                region.RemoveLabelEntity(LabelEntity);
                region.AddLabelEntity(newLabelEntity, OwnerLabelNumber);

                // A delete of the old entity and a create of the new one are pushed in that order.
                // this.Region still resolves through the old entity because LabelEntity has not
                // changed yet.
                RaisePushHistoryItemEvent(new DeleteSelectionHistoryItem(LabelEntity, region, OwnerLabelNumber));
                RaisePushHistoryItemEvent(new CreateShapeHistoryItem(false, this.Region, newLabelEntity, OwnerLabelNumber));
            }

            foreach (var item in relatedEntities)
            {
                // Each related copy is replaced by a clone of the new entity on that copy's label,
                // taken from its first content entry; an entity with no contents makes First
                // throw.
                var newCopy = newLabelEntity.Clone();

                region.AddLabelEntity(newCopy, item.Contents.First().LabelNumber);

                RaisePushHistoryItemEvent(new DeleteSelectionHistoryItem(item, region, item.Contents.First().LabelNumber));
                RaisePushHistoryItemEvent(new CreateShapeHistoryItem(false, this.Region, newCopy, newCopy.Contents.First().LabelNumber));

                // The old copy leaves the region only after its history items have been pushed.
                region.RemoveLabelEntity(item);
            }

            // From here on the shape draws and edits the new entity, and the EntityChanged event
            // then bubbles from this shape.
            LabelEntity = newLabelEntity;

            RaiseEvent(eventArgs);
            return removedConts;
        }

        /// <summary>
        /// Draws an entity with the renderer registered for its type id in editor mode, then the
        /// error border and the selection outline.
        /// </summary>
        protected void DrawWithRenderer(SyranexDrawingContext drawingContext, EntityBase entity)
        {
            IRenderer renderer = RendererFactory.GetRenderer(entity.TypeId);

            // The fore colour turns red when UseErrorDrawColor reports the shape out of bounds;
            // the background is drawn transparent.
            RenderOverride renderOverride = new RenderOverride
            {
                OverrideForeColor = GetDrawColor(entity.ForeColor),                
                DrawTransparentBackground = true
            };

            renderOverride.HideCutOutline = ShapeBase.HideShapeCutOutline;

            if (this.Region != null && Region.LabelContents != null)
            {
                // Shapes on labels past the region's last printable label are drawn greyed; with
                // LastPrintableLabelNbr 3, a shape owned by label 5 is grey and one on label 3 is
                // not.
                if (OwnerLabelNumber > Region.LabelContents.LastPrintableLabelNbr)
                {
                    renderOverride.GrayTemplateObjects = true;
                }
            }

            renderer.Render(drawingContext, entity, DrawMode.Editor, renderOverride);
            
            // Drawn after the entity, so the border and outline lie on top of it.
            DrawSelectionOutline(drawingContext);
        }

        #endregion

        #region IShape Members

        /// <summary>
        /// Deletes the handles.
        /// </summary>
        public void DeleteHandles()
        {
            // Removes every adorner the layer returns for this shape, not only resize handles.
            DeleteAdorners();
        }

        public void DeleteDecorators()
        {
            // Same removal as DeleteHandles.
            DeleteAdorners();
        }

        /// <summary>
        /// Moves and draw the handles for the shape.
        /// </summary>
        public virtual void MoveAndDrawHandles()
        {
            // Rebuilds the handles from scratch; CreateHandles deletes the old ones first.
            CreateHandles();
        }

        public virtual void ShapeAddedToLabel()
        {
        }

        public virtual void ShapeRemovingFromLabel()
        {
        }

        public void AddDragDropDecorator(bool canDrop)
        {
            // The decorator is always created, but it is added only when a handle layer is found.
            DragDropDecorator decorator = new DragDropDecorator(this, canDrop);
            var handleLayer = HandleLayer.GetHandleLayer(this);
            if (handleLayer != null)
            {
                handleLayer.Add(decorator);
            }
           
        }

        public void InvalidateZOrder()
        {
            if (LabelEntity != null)
            {
                // Scales the entity's fractional ZOrder into an integer Panel z-index, truncating
                // toward zero; ZOrder 1.2345 gives 12345 and 0.00015 gives 1, so differences finer
                // than 0.0001 can collapse to the same index.
                Panel.SetZIndex(this, (int)(LabelEntity.ZOrder * 10000));
            }
        }

        /// <summary>
        /// Replaces the underlying label entity for this element.
        /// </summary>
        /// <param name="newEntity">The new entity.</param>
        public void ChangeEntity(EntityBase newEntity)
        {
            // Unlike ReplaceLabelEntity, this only swaps the reference: there is no region update,
            // no history item and no EntityChanged event.
            LabelEntity = newEntity;
        }

        /// <summary>
        /// Called when [moving started].
        /// </summary>
        public void OnMovingStarted()
        {
            // Bubbling notification that a move began; OnMovingFinished raises the matching end
            // event.
            RoutedEventArgs args = new RoutedEventArgs(MovingStartedEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        /// Called when [moving finished].
        /// </summary>
        public virtual void OnMovingFinished()
        {
            RoutedEventArgs args = new RoutedEventArgs(MovingFinishedEvent, this);
            RaiseEvent(args);
        }

        /// <summary>
        /// Refreshes the display of the shape.
        /// </summary>
        public virtual void Draw()
        {
            // A grouped shape asks its group element to redraw when the group is a UIElement;
            // otherwise this element invalidates itself.
            UIElement? parentUIElement = ParentGroup as UIElement;
            if (parentUIElement != null)
            {
                parentUIElement.InvalidateVisual();
            }
            else
            {
                this.InvalidateVisual();
            }
        }
        
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Wraps the WPF drawing context in the editor's drawing context, set to dispose
            // automatically and to monochromize; the using block disposes it once Draw returns.
            using (SyranexDrawingContext brdc = SyranexDrawingContext.Create(drawingContext, SyranexDrawingContext.AutoClose.AutoDispose, SyranexDrawingContext.MonochromizeMode.Monochromize))
            {
                Draw(brdc);
            }
        }

        protected override Size MeasureCore(Size availableSize)
        {
            // The desired size is the unrotated bounds in dots, whatever size the parent offers.
            Rect bounds = BoundsInDots;
            return new Size(bounds.Width, bounds.Height);
        }      

        public virtual void Draw(SyranexDrawingContext drawingContext)
        {
            // The base only refreshes entity state for the owner label; subclasses draw the
            // content.
            if (LabelEntity != null)
            {
                LabelEntity.UpdateEntityState(OwnerLabelNumber);
            }
        }

        /// <summary>
        /// Sets this instance's <see cref="IsSelected"/> property to <c>true</c>
        /// , and updates the shape with the appropriate settings to reflect that it is now selected (eg creates selection
        /// handles).
        /// </summary>
        public virtual void Select()
        {
            // IsSelected is set first because CreateHandles draws nothing for an unselected shape.
            this.IsSelected = true;
            CreateHandles();
        }

        /// <summary>
        /// Sets this instance's <see cref="IsSelected"/> property to <c>false</c>,
        /// and updates the shape with the appropriate settings to reflect that it is no longer selected.
        /// </summary>
        public virtual void Deselect()
        {
            // Shapes that are already deselected are left alone. Editing is closed through the
            // committing overload, and because IsSelected is already false, its CreateHandles call
            // only clears handles.
            if (this.IsSelected)
            {
                this.IsSelected = false;
                DeleteHandles();

                if (IsOpenForEditing)
                {
                    CloseEditing();
                }
            }
        }

        public virtual Point Constrain(Point point, Point previousPoint, HandleBase handle)
        {
            return point;
        }

        /// <summary>
        /// Opens the shape for editing.
        /// </summary>
        /// <returns></returns>
        public virtual bool OpenForEditing()
        {
            // double.MaxValue in both coordinates stands for having no click position.
            return OpenForEditing(new Point(double.MaxValue, double.MaxValue));
        }

        /// <summary>
        /// Opens the shape for editing.
        /// </summary>
        /// <param name="openPosition">Point mouse is doubleclicked at.</param>
        /// <returns></returns>
        public virtual bool OpenForEditing(Point openPosition)
        {
            // Only a selected shape that allows editing can open. A locked shape stays closed, but
            // the current IsOpenForEditing is still returned.
            if (!this.IsSelected)
            {
                return false;
            }
            else if (!this.CanOpenForEditing)
            {
                return false;
            }

            if (!IsLocked)
            {
                IsOpenForEditing = true;
                // Handles are removed while the shape is being edited, and CloseEditing rebuilds
                // them.
                DeleteHandles();
            }
            return IsOpenForEditing;
        }

        public void CloseEditing()
        {
            CloseEditing(true); //defaults to committing the changes
        }

        /// <summary>
        /// Closes editing of the shape.
        /// </summary>
        /// <param name="commitChanges">Whether the editor should store the changes</param>
        public virtual void CloseEditing(bool commitChanges)
        {
            // The flag is cleared before CreateHandles so that handles come back for a selected,
            // ungrouped shape.
            IsOpenForEditing = false;
            CreateHandles();

            if (commitChanges && this.LabelEntity != null)
            {
                UpdateLastPrintableLabelNbr();
            }

            // ShapeEditingClosed is raised from the parent group when there is one, which must
            // then be a ShapeBase for the cast; otherwise it is raised from this shape.
            if (ParentGroup != null)
            {
                ((ShapeBase)ParentGroup).RaiseEvent(new RoutedEventArgs(Label.ShapeEditingClosedEvent, this));
            }
            else
            {
                this.RaiseEvent(new RoutedEventArgs(Label.ShapeEditingClosedEvent, this));
            }

            EditorSurface? editorSurface = GetEditorSurface();
            if (editorSurface != null)
            {
                // Reloads the editor's selection properties after editing ends; this is skipped
                // when no surface answers.
                editorSurface.SelectionProperties.Reload();
            }
        }

        /// <summary>
        /// Called at the final stages from the editorsurface so the shape can commit any changes made by the user
        /// even if the shape itself is not selected. Length editor for example
        /// </summary>
        public virtual void CommitEditingChanges()
        {
        }

        public virtual void CancelEditingChanges()
        {
        }

        /// <summary>
        /// Moves the shape.
        /// </summary>
        /// <param name="startPosition">The start position.</param>
        /// <param name="preserveIsTemplate">Don't update last printable</param>
        public virtual void MoveShape(Point startPosition, bool preserveIsTemplate)
        {
            if (this.IsLocked)
            {
                return;
            }
            
            // startPosition is in dots and is converted to inches for the entity; the old and new
            // inch positions go into the ShapeMoved args as a single moved entity.
            Point oldPosition = LabelEntity.Position;
            LabelEntity.Position = startPosition.DotsToInches();

            List<CommandHistory.MovedEntity> movedObjects = new List<CommandHistory.MovedEntity>();
            movedObjects.Add(new CommandHistory.MovedEntity(LabelEntity, oldPosition, LabelEntity.Position));

            SelectionMovedEventArgs eventArgs = new SelectionMovedEventArgs(ShapeMovedEvent, this, movedObjects);
            RaiseEvent(eventArgs);

            if (!preserveIsTemplate)
            {
                UpdateLastPrintableLabelNbr();
            }
        }

        /// <summary>
        /// Like MoveShape() but doesn't take into consideration any other label-element,
        /// normally used by undo/redo
        /// </summary>
        /// <param name="startPosition"></param>
        public virtual void MoveShapeOnly(Point startPosition)
        {
            // Sets the position with no lock check and no ShapeMoved event.
            LabelEntity.Position = startPosition.DotsToInches();
            UpdateLastPrintableLabelNbr();
        }

        /// <summary>
        /// Change the shape size
        /// </summary>
        /// <param name="size"></param>
        public virtual void SetShapeSize(Size size)
        {
            // The size goes to the entity unconverted, and BoundsInInches reads Width and Height
            // as inches, so callers pass inches here, unlike the dot positions of MoveShape.
            LabelEntity.Width = size.Width;
            LabelEntity.Height = size.Height;
            UpdateLastPrintableLabelNbr();
        }

        /// <summary>
        /// Resizes the shape.
        /// </summary>
        /// <param name="horizontalFactor">The horizontal resize factor.</param>
        /// <param name="verticalFactor">The vertical resize factor.</param>
        /// <param name="anchorPoint">The anchor point of the resize.  This point remains fixed.</param>
        /// <param name="shapePreview">optional</param>
        public virtual void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview? shapePreview)
        {
            // The base resizes through the entity and then calls InvalidateMeasure so WPF calls
            // MeasureCore again with the new bounds; a null entity skips the resize.
            LabelEntity?.Resize(horizontalFactor, verticalFactor);
            InvalidateMeasure();
            UpdateLastPrintableLabelNbr();
        }

        /// <summary>
        /// Resizes the shape.
        /// </summary>
        /// <param name="horizontalFactor">The horizontal resize factor.</param>
        /// <param name="verticalFactor">The vertical resize factor.</param>
        /// <param name="anchorPoint">The anchor point of the resize.  This point remains fixed.</param>
        /// <param name="sizeType">The size type.</param>
        public virtual void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, ResizeType sizeType)
        {
            // Forwards to the preview overload with no preview.
            this.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, null);
        }

        public virtual void ScaleShape(double scaleFactor)
        {
            // Position and size are scaled about the label origin by the same factor; position
            // (1,2) with factor 1.5 becomes (1.5,3).
            LabelEntity.Position = new Point(LabelEntity.Position.X * scaleFactor, LabelEntity.Position.Y * scaleFactor);
            LabelEntity.Resize(scaleFactor, scaleFactor);
        }

        /// <summary>
        /// Gets the draw color.
        /// </summary>
        /// <param name="entityColor">Color of the entity.</param>
        /// <returns>Sets the shape in red when the shape is outside the label</returns>
        public Color GetDrawColor(Color entityColor)
        {
            Color color = entityColor;
            // Red replaces the entity colour only when the bounds check fails and ErrorColorOn is
            // set.
            if (UseErrorDrawColor())
            {
                color = Color.FromRgb(255, 0, 0);
            }
            return color;
        }

        /// <summary>
        /// Determines whether the specified test point contains point.
        /// </summary>
        /// <param name="point">The point.</param>
        public virtual bool Contains(Point point)
        {
            // The base accepts every point.
            return true;
        }

        /// <summary>
        /// Gets the color of the selection draw.
        /// </summary>
        /// <param name="entityColor">Selection Color of the entity.</param>
        /// <returns>sets the selection handle in red when the shape is outside the label</returns>
        public virtual Color GetSelectionDrawColor(Color entityColor)
        {
            Color color = entityColor;
            if (UseErrorDrawHandleColor())
            {
                color = Color.FromRgb(255, 0, 0);
            }
            return color;
        }
       
        public virtual bool UseErrorDrawHandleColor()
        {
            // The query is raised from the parent group when there is one, cast to ShapeBase, so a
            // handler above the group answers it.
            CheckIfShapeIsInLabelBoundsEventArgs eventArgs = new CheckIfShapeIsInLabelBoundsEventArgs(ShapeBase.CheckIfShapeIsInLabelBoundsEvent, this);

            if (ParentGroup != null)
            {
                ((ShapeBase)ParentGroup).RaiseEvent(eventArgs);
            }
            else
            {
                RaiseEvent(eventArgs);
            }

            // A red handle colour needs both a failed bounds check and ErrorColorForHandlesOn.
            if (!eventArgs.ShapeIsInLabelBounds && (ErrorColorForHandlesOn == true))
            {
                return true;
            }

            return false;
        }

        public virtual bool UseErrorDrawColor()
        {
            // Same query as UseErrorDrawHandleColor, gated by ErrorColorOn instead.
            CheckIfShapeIsInLabelBoundsEventArgs eventArgs = new CheckIfShapeIsInLabelBoundsEventArgs(ShapeBase.CheckIfShapeIsInLabelBoundsEvent, this);

            if (ParentGroup != null)
            {
                ((ShapeBase)ParentGroup).RaiseEvent(eventArgs);
            }
            else
            {
                RaiseEvent(eventArgs);
            }

            if (!eventArgs.ShapeIsInLabelBounds && (ErrorColorOn == true))
            {
                return true;
            }

            return false;
        }

        public virtual IShape HitTestInShape(Point hitPoint)
        {
            // The base returns this shape for any point.
            return this;
        }

        /// <summary>
        /// Rotates the label
        /// </summary>
        /// <param name="degrees"></param>
        public virtual void Rotate(double degrees)
        {
            // just move in bounds to positive degree qty.
            if (degrees < 0)
            {
                // Negative angles are brought into range first: -90 becomes 270, and -450 becomes
                // -90 and then 270. Exactly -360 turns into 360, which the modulo below reduces to
                // no change.
                degrees = degrees % 360;
                degrees = 360 + degrees;
            }

            // Nothing happens while rotation is disabled or the shape is open for editing.
            if (CanRotate && IsOpenForEditing == false)
            {
                // The sum wraps at 360: a current rotation of 300 plus 90 gives 30.
                double nextRote = (Rotation + degrees) % 360;

                this.Rotation = nextRote;

                // make sure handles move
                if (this.IsSelected)
                {
                    // Handles are rebuilt so they follow the new rotation.
                    MoveAndDrawHandles();
                }
                UpdateLastPrintableLabelNbr();
            }
        }

        /// <summary>
        /// Determines whether the shape contains a label entity by the specified entity id.
        /// </summary>
        /// <param name="labelEntityId">The label entity id.</param>
        public virtual bool ContainsLabelEntityId(Guid labelEntityId)
        {
            // Compares only the id of the shape's own entity.
            if (LabelEntity.ID == labelEntityId)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the shape contains the specified label entity.
        /// </summary>
        /// <param name="labelEntity">The label entity.</param>
        public virtual bool ContainsLabelEntity(EntityBase labelEntity)
        {
            // Compares the shape's own entity with ==.
            if (LabelEntity == labelEntity)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called when the shape's label entity property changes.
        /// </summary>
        public virtual void OnLabelEntityPropertyChanged()
        {
        }

        /// <summary>
        /// Gets all label objects.
        /// </summary>
        public virtual IEnumerable<EntityBase> GetLabelObjects()
        {
            // Returns a new list holding just the shape's entity on each call.
            return new List<EntityBase>() { LabelEntity };
        }

        /// <summary>
        /// Raises the deselection request.
        /// </summary>
        public void RaiseDeselectionRequest()
        {
            // Bubbles a request for ancestors to deselect this shape.
            RaiseEvent(new RoutedEventArgs(ShapeBase.RequestDeselectionEvent, this));
        }

        /// <summary>
        /// Raises the selection request.
        /// </summary>
        public void RaiseSelectionRequest()
        {
            RaiseEvent(new RoutedEventArgs(ShapeBase.RequestSelectionEvent, this));
        }

        /// <summary>
        /// Raises the push history item event.
        /// </summary>
        public void RaisePushHistoryItemEvent(IHistoryItem item)
        {
            // The args carry this shape as source along with the history item; the cast below
            // requires ParentGroup to be a ShapeBase.
            PushHistoryItemEventArgs eventArgs = new PushHistoryItemEventArgs(ShapeBase.PushHistoryItemEvent, this, item);

            // if the shape is part of a group, we need to fire this event from within the group so that the it can
            // be caught. Otherwise, the event bubles up too high and will be missed
            if (ParentGroup != null)
            {
                ((ShapeBase)ParentGroup).RaiseEvent(eventArgs);
            }
            else
            {
                RaiseEvent(eventArgs);
            }
        }

        /// <summary>
        /// sets opacity for drag and drop
        /// </summary>
        /// <param name="opacity">opacity in range from 1.0 to 0.0</param>
        public virtual void SetOpacity(double opacity)
        {
            // Changes only the element's opacity; the entity is not touched.
            this.Opacity = opacity;
        }

        /// <summary>
        /// redraw the selection outline, used when there's a errorborder in record edit
        /// </summary>
        public virtual void InvalidateSelectionOutline()
        {
            // Redraws the whole element, because the outline is drawn in OnRender together with
            // the shape.
            this.InvalidateVisual();
        }

        /// <summary>
        /// Marks a LabelEntity property as changed.
        /// </summary>
        /// <param name="propName">Property name</param>
        public virtual void NotifyProperty(string propName)
        {
            // Blank or whitespace names are ignored, as is a call made while there is no entity.
            if (string.IsNullOrWhiteSpace(propName)) return;

            if (this.LabelEntity != null)
            {
                this.LabelEntity.NotifyProperty(propName);
            }
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // Supplies the UI automation peer for this shape.
            return new ShapeAutomationPeer(this);
        }
        #endregion


        protected EditorSurface? GetEditorSurface()
        {
            // Asks ancestors for the editor surface through a bubbling query, starting from the
            // parent group when it is a ShapeBase; returns null when no handler fills it in or the
            // value is not an EditorSurface.
            GetIEditorSurfaceEventArgs eventArgs = new GetIEditorSurfaceEventArgs(ShapeBase.GetIEditorSurfaceEvent, this);

            (this.ParentGroup as ShapeBase ?? this).RaiseEvent(eventArgs);

            return eventArgs.EditorSurface as EditorSurface;
        }

        /// <summary>
        /// The base holds nothing to release.
        /// </summary>
        public virtual void Dispose()
        {
        }        
    }
}
