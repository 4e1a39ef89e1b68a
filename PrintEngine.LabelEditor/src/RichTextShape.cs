using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelEditor.ExtensionMethods;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;
using PrintEngine.Renderers;
using PrintEngine.Renderers.AutoFit;
using PrintEngine.Logging;
using PrintEngine.Common.Framework.Extensions;
using System.Windows.Documents;
using System.Collections.Generic;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Shape that displays and edits rich text on a label.
    /// </summary>
    [DebuggerDisplay("Text = {Value.Text}, Line Number = {UdfRichText.LineNumber}")]
    public class RichTextShape : ShapeBase, IRichTextShape
    {
        #region Fields

        /// <summary>
        /// This colour is used for the border that marks pick-list and placeholder text, through
        /// EditableRichTextObjectBorderColor.
        /// </summary>
        private static readonly Color TemplateEditorIconColor = Color.FromArgb(0xFF, 0x00, 0x96, 0xBB);

        /// <summary>
        /// Event raised on a rich text control before it is opened for editing.
        /// The RichText control instance can be supplied in this method to prevent
        /// the generic RichText instance from being instantiated.  This is used when RichText
        /// is being edited within another control - such as StackedTextString.
        /// If no instance is explicitly supplied the generic RichText control is used.
        /// </summary>
        public static readonly RoutedEvent StartOpenForEditingEvent = EventManager.RegisterRoutedEvent("StartOpenForEditing", RoutingStrategy.Bubble, typeof(EventHandler<RichTextStartOpenForEditingEventArgs>), typeof(RichTextShape));

        /// <summary>
        /// The event that RichTextShape raises when the user has opened it for editing.
        /// </summary>
        public static readonly RoutedEvent EditingOpenedEvent = EventManager.RegisterRoutedEvent("EditingOpenedEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RichTextShape));

        /// <summary>
        /// An event received by StackedLabelString when the rich text shapes begins to close editing.
        /// </summary>
        public static readonly RoutedEvent StartCloseEditingEvent = EventManager.RegisterRoutedEvent("StartCloseEditing", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(RichTextShape));

        /// <summary>
        /// The pen width is in drawing units (dots), so the outline does not scale with the font.
        /// </summary>
        public static readonly double EditableBorderThickness = 1;

        public static readonly Brush EditableRichTextObjectBorderColor = new SolidColorBrush(TemplateEditorIconColor);

        /// <summary>
        /// Preserves the wrap on property in case it is set to false on mouse up.
        /// </summary>
        private bool? _wasNotWrap = false;

        /// <summary>
        /// When set to False this will prevent the shape from reacting to label property changes, like
        /// font size left or right etc.
        /// </summary>
        private bool _updateRelatedShapesOnCommitChanges = true;

        #endregion

        #region Events

        /// <summary>
        /// Occurs before the shape is opened for editing.
        /// </summary>
        public event EventHandler<RichTextStartOpenForEditingEventArgs> StartOpenForEditing
        {
            add { AddHandler(StartOpenForEditingEvent, value); }
            remove { RemoveHandler(StartOpenForEditingEvent, value); }
        }

        /// <summary>
        /// Occurs when the shape has been opened for editing.
        /// </summary>
        public event RoutedEventHandler EditingOpened
        {
            add { AddHandler(EditingOpenedEvent, value); }
            remove { RemoveHandler(EditingOpenedEvent, value); }
        }

        /// <summary>
        /// Occurs when the shape begins to close editing.
        /// </summary>
        public event RoutedEventHandler StartCloseEditing
        {
            add { AddHandler(StartCloseEditingEvent, value); }
            remove { RemoveHandler(StartCloseEditingEvent, value); }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RichTextShape"/> class.
        /// </summary>
        /// <param name="labelEntity">The label entity.</param>
        /// <param name="labelNumber">The number of the label owning the shape.</param>
        public RichTextShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            // Rich text can always be opened in place. OpenForEditing still refuses read-only,
            // data-bound or locked entities.
            CanOpenForEditing = true;
            DefaultHistoryEnabled = true;

            // The handler is removed before it is added, so this entity never holds two
            // subscriptions of this handler. Clear removes it again on dispose and on removal from
            // the label.
            if (UdfRichText != null)
            {
                UdfRichText.PropertyChanged -= UdfRichText_PropertyChanged;
                UdfRichText.PropertyChanged += UdfRichText_PropertyChanged;
            }
            DrawEmptyText = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Shapes IsVisibleProperty affects whether or not it is shown in the editor, allow to be printed, etc.
        /// However this property is used to incidate we do not wish to draw visually the empty text.  This may be useful
        /// when we have a blank rectangle without text that would otherwise not be printed, but visually we need to
        /// see the blank rectangle in the editor.
        /// 
        /// For supporting barcode where we need to show a black empty block that will not actually print in code series.
        /// 
        /// </summary>
        public bool DrawEmptyText { get; set; }

        /// <summary>
        /// Gets the RichText edit box when it is open for editing.
        /// </summary>
        public RichTextEditBox RichTextEditBox { get; private set; }

        #region IShape Interface
        public override System.Windows.Rect BoundsInInches
        {
            get { return UnExpandedCondensedBoundsInInches; }
        }

        #endregion

        /// <summary>
        /// RichText document is stored when the user starts editing and can be compared with the new value once the 
        /// editing is finished.
        /// </summary>
        public RichTextDocument RichTextDocumentBeforeEdit { get; private set; }

        /// <summary>
        /// Gets the UnExpandedCondensedBoundsInInches (including rotation) of the shape when it is not open for editing.
        /// </summary>
        public System.Windows.Rect UnExpandedCondensedBoundsInInches
        {
            get
            {
                // While the shape is open, the live edit box document is measured instead of the
                // stored value, so the bounds follow the typing before anything is committed.
                RichTextDocument udfDocument = null;
                if (IsOpenForEditing)
                {
                    udfDocument = RichTextEditBox.Document.Save();
                }
                else
                {
                    // The entity state for this label number is refreshed before Value is read,
                    // because the same entity can show different content on different labels.
                    UdfRichText.UpdateEntityState(this.OwnerLabelNumber);
                    udfDocument = UdfRichText.Value;
                }

                IRenderer renderer = RendererFactory.GetRenderer(UdfRichText.TypeId);
                Rect textBounds = renderer.CalculateBounds(UdfRichText, udfDocument, false).DotsToInches();
                

                //never update width beyond initial insertion, but we can update height?
                if (UdfRichText.IsFixedSize || UdfRichText.IsWrapText)
                {
                    if (_wasNotWrap != null && _wasNotWrap == true)
                    {
                        _wasNotWrap = false;
                        UdfRichText.Width = textBounds.Size.Width;
                        UdfRichText.Height = textBounds.Size.Height;
                    }
                }
                else
                {
                    // Free-size text always takes the measured size. The flag records this so that
                    // a later switch to wrap or fixed size takes over that last size once.
                    _wasNotWrap = true;
                    UdfRichText.Width = textBounds.Size.Width;
                    UdfRichText.Height = textBounds.Size.Height;
                }

                // When wrapped text is being edited, the width comes from the measured bounds and
                // the height from the edit box control. The renderer then works out the size the
                // text really needs within that restriction.
                if (UdfRichText.IsWrapText && IsOpenForEditing && RichTextEditBox != null)
                {
                    Size ediboxSizeInDots = textBounds.Size.InchesToDots();
                    ediboxSizeInDots.Height = RichTextEditBox.GetControlActualHeight();

                    Size renderedTextSizeInDots = ((ITextRenderer)renderer).CalculateMultilineRestrictedSize(UdfRichText, ediboxSizeInDots);
                    textBounds.Size = renderedTextSizeInDots.DotsToInches();
                }

                textBounds.Width = textBounds.Width;
                textBounds.Height = textBounds.Height;

                return textBounds;
            }
        }

        /// <summary>
        /// Gets the UDF rich text label entity.
        /// </summary>
        public RichTextEntity UdfRichText
        {
            // This is null when the label entity is not a RichTextEntity. Most members below read
            // it without a check.
            get { return LabelEntity as RichTextEntity; }
        }

        public bool AutoFit
        {
            get { return this.UdfRichText.AutoFit; }
            set { this.UdfRichText.AutoFit = value; }
        }

        /// <summary>
        /// Gets or sets the RichTextDocument that the shape holds.
        /// </summary>
        public RichTextDocument Value
        {
            get { return UdfRichText.Value; }
            // Setting the value also pushes it into an open edit box. That is skipped when the two
            // documents are already equal.
            set
            {
                UdfRichText.Value = value;
                UpdateRichTextEditBoxDocument();
            }
        }

        public object ValueAsObject
        {
            get { return Value; }
            set { Value = value as RichTextDocument; }
        }

        public bool IsNewShape { get; set; }
        public bool CanUserSetHorizontalAlign
        {
            get { return true; }
        }

        /// <summary>
        /// Gets or sets whether the text is to be wrapped to the shape bounds.
        /// </summary>
        public bool IsWrapText
        {
            get { return UdfRichText.IsWrapText; }
            set { UdfRichText.IsWrapText = value; }
        }

        /// <summary>
        /// Gets or sets whether the text will increase in height with the length of the text.  This property has no effect when
        /// IsWrapText is true.
        /// </summary>
        public bool CanVerticallyAutoSizeWithWrap
        {
            get { return UdfRichText.CanVerticallyAutoSizeWithWrap; }
            set { UdfRichText.CanVerticallyAutoSizeWithWrap = value; }
        }

        /// <summary>
        /// Gets or sets the min height a shape can become when the height auto sizes with wrap.
        /// </summary>
        public double MinAutoSizedHeightWithWrap
        {
            get { return UdfRichText.MinAutoSizedHeightWithWrap; }
            set { UdfRichText.MinAutoSizedHeightWithWrap = value; }
        }

        /// <summary>
        /// Gets or sets the max height a shape can become when the height auto sizes with wrap.
        /// </summary>
        public double MaxAutoSizedHeightWithWrap
        {
            get { return UdfRichText.MaxAutoSizedHeightWithWrap; }
            set { UdfRichText.MaxAutoSizedHeightWithWrap = value; }
        }

        public VerticalAlignment VerticleTextAlignment
        {
            get { return UdfRichText.VerticalTextAlignment; }
            set { UdfRichText.VerticalTextAlignment = value; }
        }

        public int MaxFontSize
        {
            get { return UdfRichText.MaxFontSize; }
            set { UdfRichText.MaxFontSize = value; }
        }
        /// <summary>
        /// Gets a value indicating whether this rich text shape's data should be saved by default to history components (like command history).
        /// The default implementation is true.
        /// </summary>
        public bool DefaultHistoryEnabled { get; set; }

        /// <summary>
        /// Whenver StackedTextShape or another container has raised a ShapeChanged event then RichTextShape updates the shape propertyies.
        /// If StackedTextShape owns the RichTextShape then it expects to have fine grain control of its memebers level property changes so
        /// this can be set false so the RichTextShape does not interrupt StackedTextShape library.
        /// 
        /// The expected use is time limited to StackedTextShape.SetMoveState eg.
        /// 
        /// richText.UpdateRelatedShapesOnCommitChanges = false;
        /// richText.IsLocked = false;
        /// richText.UpdateRelatedShapesOnCommitChanges = true;
        /// </summary>
        public bool UpdateRelatedShapesOnCommitChanges
        {
            // Callers are expected to set this false only briefly around their own changes and
            // then restore it to true. CloseEditing reads it to decide whether to call
            // UpdateAllRelatedShapes.
            get
            {
                return _updateRelatedShapesOnCommitChanges;
            }
            set
            {
                _updateRelatedShapesOnCommitChanges = value;
            }
        }
        #endregion

        #region Private Methods

        void UdfRichText_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // When vertical input is switched, the current edit box text is taken first. It is
            // then verticalized or horizontalized, and the Value setter sends the result back into
            // the box.
            if (e.PropertyName == "IsVerticalInputEnabled")
            {
                if(this.RichTextEditBox != null)
                {
                    this.Value = RichTextEditBox.Document.Save();
                    if (this.UdfRichText.IsVerticalInputEnabled)
                    {
                        this.Value = TextManipulationUtilities.VerticalizeText(Value);
                    }
                    else
                    {
                        this.Value = TextManipulationUtilities.HorizontalizeText(Value);
                    }
                }
                // A change of orientation alters the text extents, so auto-fit is run again for
                // this label. Nothing happens when the shape is not on an editor surface.
                if (this.AutoFit)
                {
                    EditorSurface editorSurface = this.GetEditorSurface(); 
                    if (editorSurface != null)
                    {
                        editorSurface.AutoSizeRichText(this.OwnerLabelNumber, this.LabelEntity.ID, false, null);
                    }
                }
            }
            // This keeps an open edit box in step when the entity value is replaced from outside
            // the editor.
            if (e.PropertyName == "Value")
            {
                UpdateRichTextEditBoxDocument();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets whether or not the shape can be databound.
        /// </summary>
        public override bool CanDataBind
        {
            get
            {
                //valid data bound shape must be selectable
                return base.CanDataBind && LabelEntity.CanSelect;
            }
        }

        /// <summary>
        /// Draws the shape.
        /// </summary>
        /// <param name="drawingContext"></param>
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            // While the shape is open, the edit box shows the text. Drawing here as well would
            // show the text twice.
            if (IsOpenForEditing)
            {
                return;
            }

            base.Draw(drawingContext);

            IRenderer renderer = RendererFactory.GetRenderer(this.UdfRichText.ShapeTypeId);

            //Draw the shape in an unselected state, except for transparent background
            RenderOverride renderOverride = new RenderOverride
            {
                OverrideForeColor = GetDrawColor(UdfRichText.ForeColor),
                DrawTransparentBackground = true
            };
            // This is a global flag on ShapeBase and is simply passed on to the renderer.
            if (ShapeBase.bDontDrawBorderAroundtemplateRichTextShape) renderOverride.bDontDrawBorderAroundtemplateRichTextShape = true;

            // The error colour overrides only the rich text colour. It is set when
            // UseErrorDrawColor reports a problem, for example fixed-size text that overflows.
            if (UseErrorDrawColor())
            {
                renderOverride.OverrideRichTextColor = Color.FromRgb(0xFF, 0x00, 0x00);
            }

            // Labels past the last printable label number are drawn grey. When the region or its
            // contents are null, the comparison is false, so the label is drawn normally.
            if (this.OwnerLabelNumber > this.Region?.LabelContents?.LastPrintableLabelNbr) renderOverride.GrayTemplateObjects = true;

            // The empty-text rectangle is not drawn for text inside a stacked text shape, which
            // draws its own frame.
            renderOverride.DrawEmptyTextRectangle = DrawEmptyText && 
                                                    (this.ParentGroup == null || !(this.ParentGroup is IStackedTextShape));

            //Any rich text shape that is on a template that 
            //has a pick list (which dynamically pulls a new value) or placeholder (which slightly re-sizes the text)
            //should have a visual border drawn around it so a graphic designer or print operator knows
            //not to trust the exact position or size based on the string values 
            if (!ShapeBase.bIgnorePickListPlaceholderBorder)
            {
                if(this.LabelEntity.IsPlaceholder() || this.LabelEntity.HasPickList())
                {
                    // The rectangle is drawn in the rotated frame of the text so it lines up with
                    // it. Each PushTransform needs the matching Pop below.
                    drawingContext.PushTransform(new System.Windows.Media.RotateTransform(this.Rotation, this.BoundsInDots.GetCenter().X, this.BoundsInDots.GetCenter().Y));

                    drawingContext.DrawRectangle(                    
                         System.Windows.Media.Brushes.Transparent,
                         new Pen(EditableRichTextObjectBorderColor, EditableBorderThickness),
                         this.BoundsInDots
                     );

                    drawingContext.Pop();
                }
            }
            renderOverride.fullColorBlackTextDwgMode = ShapeBase.fullColorBlackTextDwgMode;
            renderOverride.bDrawTextAsGeometry       = ShapeBase.bDrawTextAsGeometry;

            renderer.Render(drawingContext, UdfRichText, DrawMode.PrintOrPreview, renderOverride);

            // Selected text inside a stacked text shape that is not part of a multi-selection gets
            // an extra outline in the secondary colour. It also gets the normal outline drawn
            // below.
            if (this.ParentGroup is StackedTextShape &&
                this.IsSelected &&
                this.SelectionGroup == null)
            {
                DrawSelectionOutline(drawingContext, SelectionSecondaryColor);
            }

            base.DrawSelectionOutline(drawingContext);

            // When the human-readable text of a barcode is selected, the linked barcode is
            // outlined with a magenta dashed rectangle. The method returns early when no surface
            // or no barcode shape is found.
            if (BarcodeHumanReadableEntitiesHelper.IsHumanReadableText(this) && IsSelected)
            {
                EditorSurface editorSurface = GetEditorSurface();
                if (editorSurface == null)
                {
                    return;
                }
                BarcodeEntity barcodeEntity = BarcodeHumanReadableEntitiesHelper.GetBarcodeShapesAssociatedWithRichTextShape(editorSurface, this);
                // If barcode is null it means that we run into some crashes, but it is cos the RichText belongs to master while barcode is only for printing
                IShape barcodeShape = editorSurface.GetShapesForEntity(barcodeEntity).FirstOrDefault();
                if (barcodeShape == null)
                {
                    return;
                }
                // A barcode inside a group is outlined with unrotated bounds, because the group
                // applies the rotation. A free barcode is outlined with its rotated bounds.
                Rect barcodeHighlightRect = barcodeShape.ParentGroup == null ? barcodeShape.RotatedBoundsInDots : barcodeShape.BoundsInDots;
                if (editorSurface != null && barcodeEntity != null)
                {
                    drawingContext.DrawRectangle(
                        null,
                        new Pen(Brushes.Magenta, 1)
                        {
                            DashStyle = DashStyles.Dash
                        }, barcodeHighlightRect);
                }
            }
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Gets a ResizeHandleType indicating what resize pattern a ShapeBase uses.  This is used in the 
        /// drawing of resize handles.
        /// </summary>
        public override ResizeHandleType ResizePattern
        {
            get
            {
                // Resizing is disabled when there is no current editor surface, or when that
                // surface has auto-fit on resize switched off.
                var disableAutofitOnResizeRichText = ToolBase.CurrentEditorSurface == null || !ToolBase.CurrentEditorSurface.AutofitOnResizeRichText;

                if (!CanMove || disableAutofitOnResizeRichText)
                    return ResizeHandleType.ResizeDisabled;
                else
                {
                    // Template objects can be resized only while the template itself is being
                    // edited.
                    if (LabelEntity.IsTemplate)
                    {

                        EditorSurface currEditorSurface = GetEditorSurface();
                        if (currEditorSurface != null && currEditorSurface.IsEditingTemplate)
                        {
                            return ResizeHandleType.Corners;
                        }
                        else
                        {
                            return ResizeHandleType.ResizeDisabled;
                        }
                    }
                }

                // Text that does not wrap gets horizontal handles only, because its height always
                // follows the measured text.
                if (!IsWrapText)
                {
                    return ResizeHandleType.Horizontal;
                }

                return ResizeHandleType.Corners;
            }
            set
            {
                // The pattern is always derived from the state above, so setting it is an error.
                throw new InvalidOperationException("Can't set ResizePattern property on RichText!");
            }
        }

        /// <summary>
        /// Creates and returns the resize handles
        /// </summary>
        /// <param name="handleColor"></param>
        protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
        {
            // No resize handles while the text is being edited, so they do not cover the edit box.
            if (IsOpenForEditing)
            {
                DeleteHandles();
                return;
            }

            base.CreateHandles(handleColor, secondaryHandleColor);
        }

        #endregion

        public void ResetEditBox(RichTextEditBox newEditBox)
        {
            RichTextEditBox = newEditBox;
        }


        #region Editing Methods

        /// <summary>
        /// Opens this shape for editing.  This shape must be in edit mode in order for a user to be able to modify properties.
        /// </summary>
        /// <param name="openPosition">Point where text should position cursor</param>
        /// <returns>True if the shape is open for editing.</returns>
        public override bool OpenForEditing(Point openPosition)
        {
            // Data-bound and read-only text is never opened. Its value comes from outside the
            // editor.
            if (IsValidDataBoundObject)
            {
                return false;
            }
            if (UdfRichText.IsReadOnly)
            {
                return false; //because we need to access db to change this property
            }

            //if already open for editing, return
            if (IsOpenForEditing || IsLocked)
            {
                return IsOpenForEditing;
            }

            EditorSurface currentEditorSurface = this.GetEditorSurface();
            if (currentEditorSurface == null)
            {
                return false;
            }

            //Do not open if non-template items cannot be changed and
            //this shape is not part of the Template
            if (!currentEditorSurface.IsEditingTemplate &&
                !currentEditorSurface.CanChangeNonTemplateItems &&
                this.UdfRichText.TemplateObjectId == Guid.Empty)
            {
                return IsOpenForEditing;
            }

            bool isPartOfStackedTextShapeSelection = false;

            // In line mode, a multi-selection counts as a stacked text selection, and nothing is
            // opened, unless the selection holds exactly this shape and its parent group.
            if (currentEditorSurface.IsLineMode &&
                this.SelectionGroup != null && this.SelectionGroup.Shapes.Count > 1 &&
                !((this.ParentGroup as IStackedTextShape).IsWiremarkMode))
            {
                if (!(this.SelectionGroup.Shapes.Count == 2) || !this.SelectionGroup.Shapes.Contains(this) ||
                     !this.SelectionGroup.Shapes.Contains(this.ParentGroup))
                {
                    isPartOfStackedTextShapeSelection = true;
                }
            }
            if (!isPartOfStackedTextShapeSelection)
            {
                // The document is cloned before opening. CommitEditingChanges compares against
                // this copy and passes it on as the text before the edit.
                RichTextDocumentBeforeEdit = UdfRichText.Value.Clone();
                if (base.OpenForEditing(openPosition))
                {
                    RichTextStartOpenForEditingEventArgs startOpenForEditingEventArg = new RichTextStartOpenForEditingEventArgs(StartOpenForEditingEvent, this);
                    startOpenForEditingEventArg.Region = this.Region;
                    startOpenForEditingEventArg.LabelNumber = this.OwnerLabelNumber;
                    startOpenForEditingEventArg.DisableMultiLine = UdfRichText.DisableMultiLine;

                    // The event is raised on the shape and then on the parent group. A handler
                    // such as a stacked text string may supply the edit box. If no handler does,
                    // editing is closed without committing and false is returned.
                    RaiseEvent(startOpenForEditingEventArg);

                    if(ParentGroup != null)
                        ParentGroup.RaiseEvent(startOpenForEditingEventArg);
                    if (startOpenForEditingEventArg.RichTextEditBox == null)
                    {
                        CloseEditing(false);
                        return IsOpenForEditing;
                    }

                    RichTextEditBox = startOpenForEditingEventArg.RichTextEditBox;
                    // The border thickness is taken from the surface so every edit box looks the
                    // same.
                    RichTextEditBox.BlueBorderThickness = currentEditorSurface.BlueBorderThickness;

                    RichTextEditBox.RichTextShape = this;

                    var flowDoc = UdfRichText.Value.ToFlowDocument();
                    // The edit box receives a fresh flow document built from the stored value. The
                    // stored entity value changes only on commit.
                    RichTextEditBox.Document = flowDoc;
                    RichTextEditBox.TextChanged += RichTextEditBox_TextChanged;
                    RichTextEditBox.Foreground = new SolidColorBrush(UdfRichText.ForeColor);

                    // The entity height is in inches, the edit box works in dots.
                    RichTextEditBox.Height = UdfRichText.Height.InchesToDots();
                    RichTextEditBox.SetControlSize();
                    // The shape is hidden so only the edit box is visible. CloseEditing makes the
                    // shape visible again.
                    Visibility = Visibility.Hidden;

                    // The box must be positioned and rotated before it is drawn and given focus.
                    // Otherwise it appears at the wrong place for one frame.
                    InvalidateRichTextEditBoxPosition(); 

                    Draw();

                    // Focus is given now when the box is already loaded. Otherwise the Loaded
                    // handler gives it. The handler is removed before it is added so it is never
                    // attached twice.
                    if (RichTextEditBox.IsLoaded)
                    {
                        RichTextEditBox.Focus();
                    }
                    RichTextEditBox.Loaded -= RichTextEditBox_Loaded;
                    RichTextEditBox.Loaded += RichTextEditBox_Loaded;

                    RichTextEditBox.UpdateCaretPosition(openPosition);

                    IStackedTextShape parentStackedTextShape = this.ParentGroup as IStackedTextShape;
                    // A parent stacked text shape stretches its repeat length to the content, when
                    // the surface allows that.
                    if (parentStackedTextShape != null && RichTextEditBox.ParentLabel.EditorSurfaceProperties.CanAutoUpdateRepeatLength())
                    {
                        parentStackedTextShape.SizeLengthToFitContent();
                    }
                    RaiseEvent(new RoutedEventArgs(EditingOpenedEvent, this));
                }
            }

            //This part is to make sure number of labels displayed on screen matches the lines in UDF due to editing process
            //for example, if there is 1 label and we split it into 2 manually, we need to duplicate label so we've got 2 copy of the same label
            //BTW, the code is used when we open rich text box for editing
            if (IsOpenForEditing && ParentGroup is StackedTextShape)
            {
                ((ParentGroup as StackedTextShape)).IsFirstMouseClick = false;  

                foreach (Region region in currentEditorSurface.Regions)
                {
                    int nextLineNumber = this.OwnerLabelNumber + 1;
                    if (region.LabelContents.Find(nextLineNumber) == null)
                    {
                        int lastNeededIndex = UdfLabelContentHelper.CalculateLastNeededLabelIndex(region, nextLineNumber);

                        var labelToDuplicateFieldValues = new List<LabelContent>();
                        for (int currentNeededLabelIndex = nextLineNumber; currentNeededLabelIndex <= lastNeededIndex; currentNeededLabelIndex++)
                        {
                            var newLabelContent = LabelContentFactory.GetSampleLabelContent(region, currentNeededLabelIndex, LabelContentGenerationMode.NewDynamicLabelAdded, this.OwnerLabelNumber);
                            labelToDuplicateFieldValues.Add(newLabelContent);
                        }

                        region.DuplicateLineModeLabel(labelToDuplicateFieldValues, lastNeededIndex);
                    }
                }
                currentEditorSurface.AddLabelsToMatchUdf();

                // The edit box height is watched so the stacked parent redraws as the box grows.
                // CloseEditing removes the watcher with the same property descriptor and source.
                System.ComponentModel.DependencyPropertyDescriptor.FromProperty(FrameworkElement.HeightProperty, typeof(EditorSurface)).AddValueChanged(currentEditorSurface.RichTextEditBox, HandleRichTextEditBoxHeightPropertyChanged);
            }
            return IsOpenForEditing;
        }

        void HandleRichTextEditBoxHeightPropertyChanged(object sender, EventArgs e)
        {
            //hack to make sure we don't draw over rich text that was inplace edit.  
            StackedTextShape stackedShape = this.ParentGroup as StackedTextShape;
            // Redrawing the parent keeps it from painting over the text being edited in place.
            if (stackedShape != null)
            {
                stackedShape.InvalidateVisual();
            }
        }

        /// <summary>
        /// Closes editing mode for the shape.  
        /// Should be called after CommitEditingChanges or CancelEditingChanges
        /// </summary>
        /// <param name="commitChanges">True if changes are to be committed, false if to cancel</param>
        public override void CloseEditing(bool commitChanges)
        {
            //this could occur in stackedTextshapes an activated barcode subjosiner shape
            if (this.LabelEntity.HasPickList() || this.LabelEntity.IsPlaceholder())
            {
                if (!StackedTextEditTool.AllowTemplateObjectsToBeOpenedForEdit)
                {
                    base.CloseEditing(commitChanges);
                }
            }

            // The shape is made visible before the open check, so a shape that was hidden but
            // never fully opened still reappears.
            Visibility = Visibility.Visible;

            ToolBase.RichTextEditClosing = true;

            // The size is captured before any commit, so the history check at the end can see a
            // size change made by committing or by the resizes below.
            Size beginEditLabelEntitySize = new Size(LabelEntity.Width, LabelEntity.Height);

            // Nothing more is done when the shape is not open. The visibility reset and the
            // closing flag above apply in any case.
            if (!this.IsOpenForEditing )
            {
                return;
            }

            if (this.RichTextEditBox == null)
            {
                base.CloseEditing(commitChanges);
                return;
            }

            Label editorLabel = this.RichTextEditBox.ParentLabel;

            if (editorLabel == null)
            {
                return;
            }

            IEditorSurface editorSurface = editorLabel.EditorSurfaceProperties;

            // The start-close event goes to the parent group when there is one, so that a stacked
            // container can react before the edit box is removed.
            if (ParentGroup != null)
                ParentGroup.RaiseEvent(new RoutedEventArgs(StartCloseEditingEvent, this));
            else
                RaiseEvent(new RoutedEventArgs(StartCloseEditingEvent, this));

            // The whole close runs in one change block, so the surface treats the commit, the
            // resizes and the removal as a single change.
            using (editorSurface.DeclareChangeBlock())
            {
                Size oldBeginEditSize = new Size(this.LabelEntity.Width, this.LabelEntity.Height);
                RichTextDocument beforeRichText = this.UdfRichText.Value;

                if (commitChanges)
                {
                    // we need to remove zero-width space from rich text, because they were added as a part of wiremarks and we want to get rid of them
                    using (this.RichTextEditBox.DeclareChangeBlock())
                    {
                        this.RichTextEditBox.Document.RemoveZeroWidthSpace();
                    }
                    CommitEditingChanges();
                }

                // The base close runs after the commit, so the committed value is in place first.
                base.CloseEditing(commitChanges);

                // Each factor is the measured text size divided by the entity size. For example,
                // text 2 in high in a 1 in shape gives a vertical factor of 2.0. The shape is
                // resized around its position.
                if (IsWrapText && CanVerticallyAutoSizeWithWrap)
                {
                    double horizontalFactor = RichTextEditBox.TextBounds.Width.DotsToInches() / LabelEntity.Width;
                    double verticalFactor = RichTextEditBox.TextBounds.Height.DotsToInches() / LabelEntity.Height;
                    ResizeShape(horizontalFactor, verticalFactor, LabelEntity.Position, null);
                }

                // Wrapped text only grows in height here. A factor of 1.0 or less leaves the
                // height unchanged.
                if (IsWrapText)
                {
                    double verticalFactor = RichTextEditBox.TextBounds.Height.DotsToInches() / LabelEntity.Height;
                    if (verticalFactor > 1.0)
                        ResizeShape(1.0, verticalFactor, LabelEntity.Position, null);
                }

                // The edit box must be fully detached, including its handlers, shape link and
                // parent, before the reference is dropped. It cannot be reached afterwards.
                RichTextEditBox.TextChanged -= RichTextEditBox_TextChanged;
                RichTextEditBox.RichTextShape = null;
                RichTextEditBox.ParentLabel.RemoveVisualFromLabel(RichTextEditBox);
                RichTextEditBox.ParentLabel = null;
                RichTextEditBox.Loaded -= RichTextEditBox_Loaded;
                RichTextEditBox = null;

                InvalidateMeasure();
                Draw();
                if (this.UpdateRelatedShapesOnCommitChanges)
                    editorSurface.UpdateAllRelatedShapes(this);
                // For objects copied across zones, the committed plain text is copied to every
                // related rich text copy. Only the text is copied, not the formatting.
                if (this.LabelEntity.IsEntityObjectCopyAcrossZones())
                {
                    RichTextEntity textEntity = this.LabelEntity as RichTextEntity;
                    if (textEntity != null)
                    {
                        this.LabelEntity.GetRelatedCopiedObjects().ForEach(
                            co =>
                            {
                                if (co is RichTextEntity)
                                    (co as RichTextEntity).Value.Text = textEntity.Value.Text;
                            }
                            );

                    }
                }

                // Text left empty is removed from the label, unless the entity preserves empty
                // text or is a template.
                if (!UdfRichText.PreserveOnEmptyText && string.IsNullOrEmpty(UdfRichText.Value.Text) && !LabelEntity.IsTemplate)
                {
                    editorLabel.RemoveShapeFromLabel(this);
                }
                editorSurface.SetAllPrintableVisuals();

                // Vertical template text always returns to top alignment after editing.
                if (this.UdfRichText.IsTemplate && this.UdfRichText.IsVerticalInputEnabled)
                {
                    this.UdfRichText.VerticalTextAlignment = VerticalAlignment.Top;
                }

                //after we commit the changes if the size of the rich text has changed at all create a history entry
                if (!beginEditLabelEntitySize.Width.IsEqualTo(LabelEntity.Width) || !beginEditLabelEntitySize.Height.IsEqualTo(LabelEntity.Height))
                {
                    List<ResizedEntity> resizedObjects = new List<ResizedEntity>();

                    Point beforeTopLeft = UdfRichText.Position;
                    beforeTopLeft.Offset(oldBeginEditSize.Width, oldBeginEditSize.Height);

                    Point afterTopLeft = UdfRichText.Position;
                    afterTopLeft.Offset(UdfRichText.Width, UdfRichText.Height);

                    resizedObjects.Add(
                        new ResizedEntity(
                            UdfRichText,
                            oldBeginEditSize,
                            new Size(UdfRichText.Width, UdfRichText.Height),
                            UdfRichText.Position,
                            UdfRichText.Position,
                            UdfRichText.Position,
                            UdfRichText.Position,
                            beforeTopLeft,
                            afterTopLeft,
                            0.0,
                            0.0,
                            beforeRichText,
                            UdfRichText.Value
                            )
                        );

                    RaiseEvent(new SelectionResizedEventArgs(Label.SelectionResizedEvent, this, resizedObjects));
                }
            }

            // This removes the height watcher added in OpenForEditing for stacked parents.
            if (ParentGroup is StackedTextShape)
            {
                EditorSurface currentEditorSurface = GetEditorSurface();

                if (currentEditorSurface != null)
                {
                    System.ComponentModel.DependencyPropertyDescriptor.FromProperty(FrameworkElement.HeightProperty, typeof(EditorSurface)).RemoveValueChanged(currentEditorSurface.RichTextEditBox, HandleRichTextEditBoxHeightPropertyChanged);
                }
            }

            // The text metrics are refreshed even when the shape was not open.
            this.UdfRichText.UpdateTextEntityMetrics();
        }

        /// <summary>
        /// Commits editing changes for the Shape 
        /// </summary>
        public override void CommitEditingChanges()
        {
            if (!this.IsOpenForEditing)
            {
                return;
            }

            base.CommitEditingChanges();

            // This snapshot is the one cloned in OpenForEditing.
            RichTextDocument beforeCommit = RichTextDocumentBeforeEdit;

            UdfRichText.Value = RichTextEditBox.Document.Save();

            EditorSurface currentEditorSurface = GetEditorSurface();
            if (currentEditorSurface == null)
            {
                return;
            }
            
            // The surface is marked dirty only when the saved document differs from the snapshot.
            if (!beforeCommit.Equals(UdfRichText.Value))
                currentEditorSurface.SetDirtyBit();

            using (currentEditorSurface.DeclareChangeBlock())
            {
                // Rotated free-size text that does not wrap is moved so that the rotated text
                // covers its rectangle without a gap. The move is pushed as its own history item,
                // from the old position to the new one.
                if (this.UdfRichText.Rotation != 0 && !this.UdfRichText.IsFixedSize && UdfRichText.IsWrapText == false)
                {
                    Point currentPosition = this.LabelEntity.Position;
                    this.LabelEntity.Position = CalculatePositionFromTextBounds();
                    this.RaisePushHistoryItemEvent(
                        new MoveSelectionHistoryItem(
                            new MovedEntity(this.LabelEntity, 
                                currentPosition, 
                                this.LabelEntity.Position),
                            this.GetEditorSurface()
                            )
                        );
                }

                // These flags never both hold. A style change is reported only when the plain text
                // is the same.
                bool isTextDifferent = (UdfRichText.Value.Text != beforeCommit.Text);
                bool isTextStyleDifferent = !isTextDifferent && UdfRichText.Value != beforeCommit;

                // The text-changed event goes to the parent group when there is one, otherwise to
                // the shape itself.
                if (ParentGroup != null)
                {
                    ParentGroup.RaiseEvent(new ShapeTextChangedEventArgs(Label.ShapeTextChangedEvent, this, UdfRichText, Region, beforeCommit, UdfRichText.Value, isTextDifferent, isTextStyleDifferent, OwnerLabelNumber));
                }
                else
                {
                    RaiseEvent(new ShapeTextChangedEventArgs(Label.ShapeTextChangedEvent, this, UdfRichText, Region, beforeCommit, UdfRichText.Value, isTextDifferent, isTextStyleDifferent, OwnerLabelNumber));
                }
            }
        }

        /// <summary>
        /// Cancels editing changes for the Shape 
        /// </summary>
        public override void CancelEditingChanges()
        {
            if (!IsOpenForEditing)
            {
                return;
            }

            base.CancelEditingChanges();

            // The selection is saved as offsets before the document is replaced. TextPointers
            // belong to the old document and would not be valid in the new one.
            int selectionStart = RichTextEditBox.Document.ContentStart.GetOffsetToPosition(RichTextEditBox.Selection.Start);
            int selectionEnd = RichTextEditBox.Document.ContentStart.GetOffsetToPosition(RichTextEditBox.Selection.End);

            RichTextEditBox.Document = UdfRichText.Value.ToFlowDocument();

            TextPointer restoredStart =
                RichTextEditBox.Document.ContentStart.GetPositionAtOffset(selectionStart, LogicalDirection.Forward);
            TextPointer restoredEnd =
                RichTextEditBox.Document.ContentStart.GetPositionAtOffset(selectionEnd, LogicalDirection.Forward);

            // The old selection is restored only when both offsets still exist in the restored
            // document. Otherwise the selection is left as it is.
            if (restoredStart != null && restoredEnd != null)
            {
                RichTextEditBox.Selection.Select(restoredStart, restoredEnd);
            }
        }

        #endregion
        /// <summary>
        /// Draws the selection outline using the specified color.
        /// </summary>
        /// <param name="drawingContext"></param>
        /// <param name="color"></param>
        protected override void DrawSelectionOutline(SyranexDrawingContext drawingContext, Color color)
        {
            GetZoomFactorEventArgs zoomEvent = new GetZoomFactorEventArgs(HandleBase.GetZoomFactorEvent, this);
            RaiseEvent(zoomEvent);
            // The pen width is scaled by the inverse of the zoom, so the outline stays the same
            // width on screen. For example, zoom 200 gives a width of 0.5. Without a zoom answer,
            // 100 is assumed.
            var zoom = zoomEvent.ZoomFactor.HasValue ? zoomEvent.ZoomFactor.Value : 100;
            var zoomFactor = 1.0 / (zoom / 100.0);

            Pen highlightPen = new Pen(new SolidColorBrush(this.GetSelectionDrawColor(color)), zoomFactor);
            highlightPen.DashStyle = DashStyles.Dash;

            // Shapes inside a group use unrotated bounds, because the group applies the rotation.
            if (ParentGroup == null)
                drawingContext.DrawRectangle(
                    null,
                    highlightPen,
                    RotatedBoundsInDots
                    );
            else
                drawingContext.DrawRectangle(
                    null,
                    highlightPen,
                BoundsInDots
                );
        }


        #region ShapeBase Overrides

        /// <summary>
        /// Gets a value indicating whether shape should draw an error color.  An Error color is some color defined
        /// by the client to indicate something is wrong with the shape (collison, etc) and is drawn when in edit mode
        /// and ShapeBase.ErrorColorOn is set to true.
        /// </summary>
        /// <returns>Returns true if the the object's width and height have been diminished by user.</returns>
        public override bool UseErrorDrawColor()
        {
            bool isErroring = base.UseErrorDrawColor();
            if (!isErroring)
            {
                bool isTemplate = false;
                // Only fixed-size text is checked, and only while the error colour is switched on.
                // Sizes are rounded to 3 decimals so tiny measuring differences do not count as an
                // overflow.
                if (UdfRichText.IsFixedSize && ShapeBase.ErrorColorOn)
                {
                    IRenderer renderer = RendererFactory.GetRenderer(UdfRichText.TypeId);
                    double fixedWidth = Math.Round(UdfRichText.Width.InchesToDots(), 3);
                    double fixedHeight = Math.Round(UdfRichText.Height.InchesToDots(), 3);

                    if (this.UdfRichText.IsTemplate)
                    {
                        //result can't be read from a template object, template should always be in its design state.
                        RichTextEntity templateUdfTobj = this.UdfRichText.GetTemplateEntity<RichTextEntity>();
                        // A template object whose template entity cannot be found never reports an
                        // error.
                        if (templateUdfTobj == null) 
                        {
                            return false;
                        }
                        else
                        {
                            // The check works on a clone of the template entity, so writing the
                            // tag text into it leaves the real template unchanged.
                            RichTextEntity safeTemplateUdfTobj = templateUdfTobj.Clone() as RichTextEntity;
                            string TemplateValueTextStringPropertyKey = "TemplateValueText";
                            if (safeTemplateUdfTobj.ContainsStringPropertyKey(TemplateValueTextStringPropertyKey))
                            {
                                string tagValueText = safeTemplateUdfTobj.GetStringProperty(TemplateValueTextStringPropertyKey);
                                safeTemplateUdfTobj.Value.Text = tagValueText;
                            }

                            // When both objects trim vertical margins, the limit becomes the
                            // bounds of the template in its design state instead of the entity
                            // size.
                            if (this.UdfRichText.TrimVerticalMargins && safeTemplateUdfTobj.TrimVerticalMargins)
                            {
                                Rect templateBounds = renderer.CalculateBounds(safeTemplateUdfTobj, false);
                                fixedWidth = Math.Round(templateBounds.Width, 3);
                                fixedHeight = Math.Round(templateBounds.Height, 3);
                            }

                            isTemplate = this.UdfRichText.TrimVerticalMargins;

                        }
                    }
                    Size size = ((ITextRenderer)renderer).MeasureWithMargins(UdfRichText, isTemplate);
                    double actualWidth = Math.Round(size.Width, 3);
                    double actualHeight = Math.Round(size.Height, 3);

                    // Overflow counts as an error only when line-mode fixed-size objects are
                    // allowed to resize.
                    if ((actualWidth > fixedWidth) || (actualHeight > fixedHeight))
                    {
                        if (StackedTextHelper.AllowLineModeFixedSizeObjectsToResize)
                        {
                            isErroring = true;
                        }
                    }
                }
            }
            return isErroring;
        }


        /// <summary>
        /// In order to allow ALT scaling w/o AutoFit text tuncation we need to do the work of ScaleCharacters after
        /// this scaling.
        /// </summary>
        /// <param name="horizontalFactor"></param>
        /// <param name="verticalFactor"></param>
        /// <param name="anchorPoint"></param>
        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview)
        {
            // The metrics are refreshed after the base resize, so they reflect the new size.
            base.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, shapePreview);

            this.UdfRichText.UpdateTextEntityMetrics();
        }

        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, ResizeType sizeType)
        {
            base.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, sizeType);

            this.UdfRichText.UpdateTextEntityMetrics();
        }

        /// <summary>
        /// Calculates the new upper left corner of this shape based on its RichText bounds when rotated.
        /// This will result in a position for which when RichText.Rotation is applied the text will cover the entire rectangle
        /// without a gap.
        /// </summary>
        /// <returns></returns>
        public Point CalculatePositionFromTextBounds()
        {
            // When the shape is not open, the current position is returned unchanged, or the
            // origin when there is no entity.
            if (RichTextEditBox == null)
            {
                if (LabelEntity != null)
                    return LabelEntity.Position;
                return new Point(0, 0);
            }

            try
            {
                GeneralTransform gt = RichTextEditBox.TransformToAncestor((Visual)VisualParent);

                Rect textBounds = RichTextEditBox.TextBounds;

                if (!UdfRichText.IsFixedSize)
                {
                    // An empty free-size document is measured with width 0. Otherwise the position
                    // would follow the width of some default character and jump.
                    if (RichTextEditBox.Document.IsEmpty())
                    {
                        //this allows the position to not change if the shape is empty, otherwise it can 
                        //jump around randomly if we randomly use the width of the first character.
                        textBounds.Width = 0.0;
                    }
                }
                

                Rect textBoundsGt = gt.TransformBounds(textBounds);
                Point position = gt.Transform(textBounds.TopLeft);

                Point textCenter = textBoundsGt.GetCenter();

                if (UdfRichText.RotationAnchor == PositionPoint.TopLeft)
                {
                    textCenter = textBoundsGt.TopLeft;
                }

                // The top-left corner is rotated back by 360 minus the rotation, around the centre
                // of the text or around its top-left corner, depending on the anchor. For example,
                // a rotation of 90 is undone with a turn of 270. The result is converted from dots
                // to inches.
                RotateTransform rt = new System.Windows.Media.RotateTransform((360) - UdfRichText.Rotation, textCenter.X, textCenter.Y);

                return rt.Transform(position).DotsToInches();
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
                if (LabelEntity != null)
                    return LabelEntity.Position;
                return new Point(0, 0);
            }

        }

        /// <summary>
        /// Selects the text range of the shapes rich text editbox
        /// </summary>
        /// <param name="textCharEntry">char number for anchor point</param>
        /// <param name="textToFindLength">length of the selection after the char number</param>        
        public void SelectTextRange(int textCharEntry, int textToFindLength)
        {
            // These offsets count TextPointer positions, which include element boundaries, not
            // only characters.
            TextPointer anchor = this.RichTextEditBox.Document.ContentStart.GetPositionAtOffset(textCharEntry, LogicalDirection.Forward);
            TextPointer active = anchor.GetPositionAtOffset(textToFindLength);
            this.RichTextEditBox.Selection.Select(anchor, active);
        }

        public double CalculateLineHeight()
        {
            RichTextDocument richTextDocument = null;

            if (IsOpenForEditing)
            {
                richTextDocument = RichTextEditBox.Document.Save();
            }
            else
            {
                richTextDocument = UdfRichText.Value;
            }

            // Empty text is measured with a sample string so the line height is never zero. When
            // the shape is not open, the stored value is cloned first so it stays unchanged.
            if (richTextDocument.IsEmpty)
            {
                //copy the value to not modify the shape.
                if (!IsOpenForEditing)
                {
                    richTextDocument = richTextDocument.Clone();
                }
                //this is the demo string the print operator used to check if the string was well aligned.
                richTextDocument.Text = "Wg";
            }



            return RendererFactory.GetRenderer(UdfRichText.TypeId).Measure(UdfRichText, richTextDocument).Height;
        }

        /// <summary>
        /// This is true when at least one run in any paragraph has non-empty text. Paragraphs
        /// without runs count as empty.
        /// </summary>
        public bool HasValue()
        {
            foreach (RichTextParagraph paragraph in this.Value.Paragraphs)
            {

                foreach (RichTextRun run in paragraph.Runs)
                {
                    if (!string.IsNullOrEmpty(run.Text))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion
        public override void OnLabelEntityPropertyChanged()
        {
            base.OnLabelEntityPropertyChanged();
            var editor = this.LabelEntity as RichTextEntity;
            if (editor == null)
            {
                return;
            }

            // When no original size has been recorded yet and a first run exists, the size of the
            // first run is recorded. Otherwise the font size of the document is recorded.
            if (editor.OriginalFontSizeForLinemodeAutosizeFont == 0 && editor.Value.Paragraphs.Count > 0 && editor.Value.Paragraphs[0].Runs.Count > 0)
            {
                editor.OriginalFontSizeForLinemodeAutosizeFont = editor.Value.Paragraphs[0].Runs[0].Font.Size;
            }
            else
            {
                editor.OriginalFontSizeForLinemodeAutosizeFont = editor.Value.Font.Size;
            }

            // For text that does not wrap, and for any text in a zone container, the size is
            // recomputed. Rotated text is then moved so the growth is spread around its centre.
            // For example, a width 0.4 in larger moves X by -0.2 and Y by -0.2 minus half the
            // height change.
            if (!editor.IsWrapText || editor.ParentZoneContainer != null)
            {
                double origWidth = editor.Width;
                double origHeight = editor.Height;

                if (editor.ParentZoneContainer != null)
                {
                    var editorSurface = GetEditorSurface();
                    editor.SetRichTextWidthForZoneContainer(editorSurface?.MinLabelLength);
                }

                if (editor.Rotation != 0)
                {
                    //calculate offset in X axis
                    editor.Position = new Point(editor.Position.X - (editor.Width - origWidth) / 2,
                        // calculate offset in Y axis
                        editor.Position.Y - (editor.Height - origHeight) / 2
                        // further calculate offset in Y axis
                        - (editor.Width - origWidth) / 2);

                }
            }
            else if (editor.AutoFit)
            {
                AutoFitTextToBounds();
            }
        }

        #region Private Helper Methods

        public void InvalidateRichTextEditBoxPosition()
        {
            // TIP To correctly display labels within 
            //     StackedTextStrings, HandleBase is drawn within RichTextBox. If the width
            //     of RichTextBox and the RichText is not exactly the same perform 
            //     a translate transform on the handle to keep them center aligned.
            if (!IsOpenForEditing)
            {
                return;
            }

            // Text that is free-size, not wrapping and empty counts as empty, and so does a
            // missing entity. Its width is treated as 0 so the box stays in place after the user
            // clears the text.
            Func<RichTextEntity, string, bool> isEmptyTextboxDetected = (RichTextEntity e, string t) =>
           {
               if (e == null)
                   return true;

               if (!e.IsWrapText && !e.IsFixedSize && string.IsNullOrEmpty(t))
                   return true;

               return false;
           };

            double leftOffset = RichTextEditBox.LeftOffset;
            double topOffset = RichTextEditBox.TopOffset;

            ITextRenderer itextRenderer = (ITextRenderer)RendererFactory.GetRenderer(UdfRichText.TypeId);
            Thickness whiteSpace = itextRenderer.CalculateWhitespace(UdfRichText);

            // The renderer whitespace is taken off the offsets, so the text in the box lines up
            // with the rendered text.
            leftOffset -= whiteSpace.Left;
            topOffset -= whiteSpace.Top;

            TextRange textRange =
                             new TextRange(RichTextEditBox.Document.ContentStart, RichTextEditBox.Document.ContentEnd);
            // Trailing line breaks are ignored in the emptiness test.
            string text = textRange.Text.TrimEnd("\r\n".ToCharArray());

            Rect bounds = itextRenderer.CalculateBounds(LabelEntity, RichTextEditBox.Document.Save());
            if(isEmptyTextboxDetected(UdfRichText, text))
            {
                bounds.Width = 0.0; //user can enter a something then erase it entirely, and if we use the default bounds the textbox moves.
            }

            double rotation = UdfRichText.Rotation;
            var stackedShape = ParentGroup as UIElement;
            // Inside a group, the bounds are converted into label coordinates through the group.
            // They are then rotated back by the group rotation around its anchor, because the box
            // itself is rotated by that angle below.
            if (stackedShape != null)
            {
                //for scan to print update the parent bounds in the case of changing of the fonts
                if (this.IsLinkedObject)
                {
                    this.ParentGroup.ArrangeShape(this);
                    bounds = BoundsInDots;
                    if (isEmptyTextboxDetected(UdfRichText, text))
                    {
                        bounds.Width = 0.0; //user can enter a something then erase it entirely, and if we use the default bounds the textbox moves.
                    }
                }
                Point stackedTextTopLeft =
                   stackedShape.TranslatePoint(bounds.TopLeft, RichTextEditBox.ParentLabel);
                Point stackedTextBottomRight =
                    stackedShape.TranslatePoint(bounds.BottomRight, RichTextEditBox.ParentLabel);

                bounds = new Rect(stackedTextTopLeft, stackedTextBottomRight);

                rotation = this.ParentGroup.Rotation;
                Point anchor = bounds.GetRotationAncorPoint(LabelEntity.RotationAnchor);
                bounds = new RotateTransform(-rotation, anchor.X, anchor.Y).TransformBounds(bounds);
            }

            Canvas.SetLeft(RichTextEditBox, bounds.Location.X - leftOffset);
            Canvas.SetTop(RichTextEditBox, bounds.Location.Y - topOffset);

            double centerPointX = bounds.Width / 2 ;
            if (isEmptyTextboxDetected(UdfRichText, text))
            {
                centerPointX = 0.0; //user can enter a something then erase it entirely, and if we use the default bounds the textbox moves.
            }
            // The rotation pivot is the padding edge of the edit box, not the edge of the text, so
            // the left offset is added.
            centerPointX += leftOffset;  //really we want our rotation anchor to be the whitespace padding edge of the shape (editbox) not the text
            double centerPointY = bounds.Height / 2 + topOffset;

            // The existing transforms are changed only where a value differs, so an unchanged
            // position causes no extra layout work.
            RotateTransform existingTransform = RichTextEditBox.RotateRenderTransform;
            if (existingTransform == null)
            {
                RichTextEditBox.RotateRenderTransform = new RotateTransform(rotation, centerPointX, centerPointY);
            }
            else
            {
                if (existingTransform.Angle != rotation)
                {
                    existingTransform.Angle = rotation;
                }

                if (existingTransform.CenterX != centerPointX)
                {
                    existingTransform.CenterX = centerPointX;
                }

                if (existingTransform.CenterY != centerPointY)
                {
                    existingTransform.CenterY = centerPointY;
                }
            }

            // The expand or condense percentage scales the width only. For example, 80 gives a
            // horizontal scale of 0.8 and leaves the height at 1.0.
            double expand = UdfRichText.ExpandCondensePercentage / 100;
            var scaleTransform = RichTextEditBox.LayoutTransform as ScaleTransform;
            if (scaleTransform == null)
            {
                RichTextEditBox.LayoutTransform = new ScaleTransform(expand, 1.0, 0.0, 0.0);
            }
            else
            {
                if (scaleTransform.ScaleX != expand)
                {
                    scaleTransform.ScaleX = expand;
                }
            }
        }

        public void SetFontSize(double fontSize)
        {
            SetFontProperty(
                (udfFont) =>
                {
                    udfFont.Size = fontSize;
                });
        }

        public void SetFontName(string fontName)
        {
            SetFontProperty(
               (udfFont) =>
               {
                   udfFont.FontFamily = fontName;
               });
        }

        public void SetFont(UdfFont font)
        {
            SetFontProperty(
               (udfFont) =>
               {
                   udfFont.AllCaps = font.AllCaps;
                   udfFont.Bold = font.Bold;
                   udfFont.FontFamily = font.FontFamily;
                   udfFont.Italic = font.Italic;
                   udfFont.Size = font.Size;
                   udfFont.StrikeOut = font.StrikeOut;
                   udfFont.Underline = font.Underline;

               });
        }

        /// <summary>
        /// Sets the font settings on all the shapes rich text elements, including the top level shape element
        /// </summary>
        /// <param name="fontAction">the action to perform</param>
        public void SetFontProperty(Action<UdfFont> fontAction)
        {
            // The action is applied to the document, to every paragraph and to every run.
            // Otherwise a font set at a lower level would override the new setting.
            fontAction(UdfRichText.Value.Font);

            for (int i = 0; i < UdfRichText.Value.Paragraphs.Count; i++)
            {
                fontAction(UdfRichText.Value.Paragraphs[i].Font);

                for (int j = 0; j < UdfRichText.Value.Paragraphs[i].Runs.Count; j++)
                {
                    fontAction(UdfRichText.Value.Paragraphs[i].Runs[j].Font);
                }
            }
        }

        public bool IsTextInsideContainer(Rect textBounds)
        {
            bool isTextInsideContainer = true;

            ITextRenderer textRenderer = (ITextRenderer)RendererFactory.GetRenderer(this.UdfRichText.TypeId);
            Thickness whiteSpace = textRenderer.CalculateWhitespace(UdfRichText);

            //if user adding new characters
            if (!UdfRichText.IsFixedSize)
            {
                if ((int)this.RichTextEditBox.RotateRenderTransform.Angle % 180 == 0)
                {
                    textBounds.Height += whiteSpace.Top + whiteSpace.Bottom;
                    if (this.RichTextEditBox.RotateRenderTransform.Angle == 0)
                    {
                        textBounds.Y -= whiteSpace.Top;
                    }
                    else
                    {
                        textBounds.Y -= whiteSpace.Bottom;
                    }
                }
                else if ((int)this.RichTextEditBox.RotateRenderTransform.Angle % 90 == 0)
                {
                    textBounds.Width += whiteSpace.Top + whiteSpace.Bottom;
                    if (this.RichTextEditBox.RotateRenderTransform.Angle == 270)
                    {

                        textBounds.X -= whiteSpace.Top;
                    }
                    else
                    {
                        textBounds.X -= whiteSpace.Bottom;
                    }
                }

                // In line mode the stacked shape may grow as the user types, so only its zone
                // width and the top and bottom of the zone limit the text. The comparisons are
                // rounded to 3 decimals.
                if (this.RichTextEditBox.ParentLabel.EditorSurfaceProperties.IsLineMode)
                {
                    textBounds = textBounds.Round(3);
                    // We are checking containment based on the whole StackedTextShape that is allowed to grow with each new addition of you keep typing.
                    // If minLabelLength is long, because the label is autoexpanding (like in aligned pitch with expand where length is the field 
                    // length of the font in labelcontent, but then we fit the text to the length of the zone),
                    // it would ok you keep typing, but it won't save.

                    IStackedTextShape stackedShape = this.ParentGroup as IStackedTextShape;
                    if (stackedShape.ParentZone.Width.Round(3) <
                        textBounds.Width.Round(3))
                    {
                        isTextInsideContainer = false;
                    }
                    if (stackedShape.ParentZone.BoundsRect.Top.Round(3) >
                            textBounds.Top.Round(3))
                    {
                        isTextInsideContainer = false;
                    }
                    if (stackedShape.ParentZone.BoundsRect.Bottom.Round(3) <
                            textBounds.Bottom.Round(3))
                    {
                        isTextInsideContainer = false;
                    }

                }
                else
                {
                    isTextInsideContainer = this.RichTextEditBox.ParentLabel.IsInsidePrintableZoneCompletely(textBounds);
                }

            }
            else
            {   //if the shape is fixed size

                //the text bounds includes whitespace but the shape bounds do not so it is the odd 
                //one out here.
                Rect fixedLengthBounds = BoundsInDots;               
                fixedLengthBounds.Height -= (whiteSpace.Top + whiteSpace.Bottom);
                fixedLengthBounds.Y += whiteSpace.Top;

                //we need this for linked objects since they do not properly 
                //roll up in the typical arrangement/hit testing methods
                if (ParentGroup != null)
                {
                    ZoneContainerEntity zoneContainer = ParentGroup.LabelEntity as ZoneContainerEntity;
                    if (zoneContainer != null)
                    {
                        //while this is open for editing, it's LabelEntity is typically null (does not have a location)
                        double zoneRotation = zoneContainer.Rotation;
                        Point rotationCenter = zoneContainer.ZoneBounds.InchesToDots().GetCenter();
                        fixedLengthBounds = new RotateTransform(zoneRotation, rotationCenter.X, rotationCenter.Y).TransformBounds(fixedLengthBounds);
                    }
                }
                                
                Point center = fixedLengthBounds.GetCenter();
                if (UdfRichText.TrimVerticalMargins)
                {
                    center = BoundsInDots.GetCenter();
                }

                if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
                {

                    center = fixedLengthBounds.TopLeft;
                }

                //ensure we use this shapes rotation since it is editable in RichTextProperties
                fixedLengthBounds = new RotateTransform(Rotation, center.X, center.Y).TransformBounds(fixedLengthBounds);         

                //using permissive rounded test, we might be okay with overlapping the borders by a few .002 inches
                isTextInsideContainer = fixedLengthBounds.ContainsWithRound(textBounds, 3);
            }

            return isTextInsideContainer;
        }

        /// <summary>
        /// Gets the point at the beginning of the line of the shape, in dots
        /// </summary>
        /// <returns></returns>
        public Point GetPointAtBeginningOfTheLineInDot()
        {
            if (LabelEntity != null)
            {
                Rect richTextShapeDothBounds = this.LabelEntity.GetBoundsInDots();
                // The point is placed 1 dot inside the top-left corner, so a hit test at it falls
                // inside the shape. Without an entity, the origin is returned.
                return new Point(richTextShapeDothBounds.X + 1, richTextShapeDothBounds.Y + 1);

            }
            else
            {
                return new Point(0, 0);
            }
        }

        /// <summary>
        /// Gets the point at the end of the line of the shape, in dots
        /// </summary>
        /// <returns></returns>
        public Point GetPointAtEndOfTheLineInDot()
        {
            if (LabelEntity != null)
            {
                Rect richTextShapeDothBounds = this.LabelEntity.GetBoundsInDots();
                // This point is 1 dot inside the top-right corner, for the same reason.
                return new Point(
                    richTextShapeDothBounds.X + richTextShapeDothBounds.Width - 1,
                    richTextShapeDothBounds.Y + 1);

            }
            else
            {
                return new Point(0, 0);
            }
        }

        //Is the shape used to store a formatted time?
        public bool CheckIfDateTimeObject()
        {
            // This is true only for data-bound text whose data scheme is of the date and time
            // type. It is false when the shape is not on an editor surface.
            if(this.UdfRichText.IsDataBound)
            {
                EditorSurface currentEditorSurface = GetEditorSurface();
                if (currentEditorSurface != null)
                {
                    UdfDataScheme udfDataScheme = currentEditorSurface.LabelDesign.GetDataScheme(this.UdfRichText.DataSchemeId);
                    if (udfDataScheme != null)
                    {
                        if(udfDataScheme.TypeId.Equals(BoundDataTypeGuids.DateTimeData))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private void UpdateRichTextEditBoxDocument()
        {
            //if rich text editbox not opened
            if (this.RichTextEditBox == null ||
                //or we haven't changed anything, just return
                Value.Equals(this.RichTextEditBox.Document.Save()))
                return;

            // The blocks are copied into the existing document instead of replacing it, so the
            // edit box keeps its document object. The selection is then restored, all inside one
            // change block.
            using (this.RichTextEditBox.DeclareChangeBlock())
            {
                FlowDocument newFlowDocument = Value.ToFlowDocument();
                this.RichTextEditBox.Document.Blocks.Clear();
                var blocksToCopy = new Block[newFlowDocument.Blocks.Count];
                newFlowDocument.Blocks.CopyTo(blocksToCopy, 0);
                this.RichTextEditBox.Document.Blocks.AddRange(blocksToCopy);
                this.RichTextEditBox.RestoreSelection();
            }
        }

        private void RichTextEditBox_TextChanged(object sender, TextChangedEventArgs e)
        {

            // Only line mode reacts to typing here.
            if (RichTextEditBox.ParentLabel.EditorSurfaceProperties.IsLineMode)
            {
                //create continous label for zoneContainer
                if (UdfRichText.ParentZoneContainer != null && RichTextEditBox.ParentLabel.EditorSurfaceProperties.AllowResizeLabelOnAutoSize)
                {
                    // Wrapping is switched off just for measuring, so the text is measured as a
                    // single line without line breaks. Wrapping is always set back to true at the
                    // end of this block.
                    UdfRichText.IsWrapText = false;
                    UdfRichText.Value.Text = RichTextEditBox.PlainText.Replace(Environment.NewLine, "");
                    Rect textBounds = RendererFactory.GetRenderer(UdfRichText.ShapeTypeId).CalculateBounds(UdfRichText).DotsToInches();
                    UdfRichText.RenderedWidthInLinemode = textBounds.Width;

                    // The width never drops below the zone width, when the zone has a fixed size,
                    // or below the minimum label length. The continuous label is then resized to
                    // fit.
                    if (UdfRichText.ParentZoneContainer.IsFixedSize)
                    {
                        UdfRichText.Width = Math.Max(textBounds.Width, UdfRichText.ParentZoneContainer.RotatedBoundsInInches().Width);
                    }
                    else
                    {
                        UdfRichText.Width = Math.Max(textBounds.Width, RichTextEditBox.ParentLabel.EditorSurfaceProperties.MinLabelLength);
                    }


                    RichTextEditBox.ParentLabel.ResizeContinuousLineModeLabelToFitStackedTextShape();
                    StackedTextShape stackedTextShape = this.ParentGroup as StackedTextShape;
                    if (stackedTextShape != null)
                    {
                        stackedTextShape.Draw();
                    }

                    UdfRichText.IsWrapText = true;
                }

                InvalidateRichTextEditBoxPosition();

                var parentStackedTextShape = this.ParentGroup as StackedTextShape;
                // In wiremark mode, each change is written straight into the entity so the parent
                // can update the wiremark text before any commit.
                if (parentStackedTextShape != null && parentStackedTextShape.IsWiremarkMode)
                {
                    this.UdfRichText.Value = (sender as RichTextEditBox).Document.Save();
                    parentStackedTextShape.UpdateWireMarkText(this);
                }
            }

        }

        /// <summary>
        /// Occurs when the RichTextEditBox.Visual is loaded, focus it now
        /// if we wait this long.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void RichTextEditBox_Loaded(object sender, RoutedEventArgs e)
        {
            RichTextEditBox box = sender as RichTextEditBox;

            if (box != null)
            {
                box.Focus();
            }
        }

        private void AutoFitTextToBounds()
        {
            if (UdfRichText.AutoFit)
            {
                // These bounds are in inches. Multiplying by 96 converts them to
                // device-independent units for the auto-fit engine.
                Rect fontsizeBounds = new Rect(LabelEntity.Position, new Size(LabelEntity.Width, LabelEntity.Height));

                if (this.IsPartOfStackedTextShape())
                {
                    bool isFixedSize = UdfRichText.ParentZoneContainer.IsFixedSize;
                    // Inside a stacked shape, the width comes from the parent. The height is
                    // doubled for fixed-size zones, or given 1% slack otherwise, so height does
                    // not limit the fit.
                    fontsizeBounds.Width = this.GetParentStackedTextShape().RotatedBoundsInInches.Width;
                    if (isFixedSize)
                    {
                        fontsizeBounds.Height *= 2;
                    }
                    else
                    {
                        fontsizeBounds.Height *= 1.01;
                    }

                    AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(UdfRichText, UdfRichText.Value, new Size(fontsizeBounds.Width * 96, fontsizeBounds.Height * 96));

                    // In fixed-size zones, the fitted size of the first run never exceeds the
                    // original font size.
                    if (isFixedSize && UdfRichText.Value.Paragraphs[0].Runs[0].Font.Size > UdfRichText.OriginalFontSizeForLinemodeAutosizeFont)
                    {
                        UdfRichText.Value.Paragraphs[0].Runs[0].Font.Size = UdfRichText.OriginalFontSizeForLinemodeAutosizeFont;
                    }

                }
                else
                {
                    AutoFitEngine.Instance.SingleLineAutoFitTextToBounds(UdfRichText, UdfRichText.Value, new Size(fontsizeBounds.Width * 96, fontsizeBounds.Height * 96));
                }
            }
        }
        #endregion


        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // Allow to insert text in rich text
            if (IsOpenForEditing)
            {
                return null;
            }

            Point point = hitTestParameters.HitPoint;
            if (LabelEntity == null)
            {
                return base.HitTestCore(hitTestParameters);
            }
            var bounds = LabelEntity.GetBoundsInDots();
            Point toCheck = point;
            // The hit point is rotated back by the shape rotation around its centre or its
            // top-left anchor, then tested against the unrotated bounds.
            if (Rotation != 0)
            {
                Point center = bounds.GetCenter();
                if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
                {
                    center = bounds.TopLeft;
                }

                RotateTransform rotate = new RotateTransform(-Rotation, center.X, center.Y);
                toCheck = rotate.Transform(point);
            }
            if (bounds.Contains(toCheck))
            {
                return new PointHitTestResult(this, point);
            }

            return base.HitTestCore(hitTestParameters);
        }

        #region Automation
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new RichTextShapeAutomationPeer(this);
        }
        #endregion

        #region Dispose Methods

        public override void Dispose()
        {
            Clear();
            base.Dispose();
        }

        public override void ShapeRemovingFromLabel()
        {
            Clear();
            base.ShapeRemovingFromLabel();
        }

        /// <summary>
        /// This detaches the property handler from the entity. Dispose and removal from the label
        /// both call it before the base cleanup.
        /// </summary>
        protected void Clear()
        {
            if (LabelEntity != null)
            {
                LabelEntity.PropertyChanged -= UdfRichText_PropertyChanged;
            }
        }

        #endregion
    }
}
