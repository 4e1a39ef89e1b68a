/*
 * Represents a barcode on the label editing surface, wrapping a BarcodeEntity and drawing it
 * through a type-specific IRenderer. 1D barcodes are rendered directly each time Draw runs, while
 * 2D barcodes are rendered once, unrotated at the origin, into a cached visual that is then
 * translated and rotated onto the surface. A PropertyChanged handler on the entity drops that
 * cache, re-checks data validity and copies density and height back to the editor's selection
 * properties. Resizing clamps the scale factors to optional min/max limits, then adjusts density
 * and recomputes the entity size from the renderer's measurement.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Media;
using PrintEngine.BarcodeLibrary;
using PrintEngine.BarcodeLibrary.Renderer;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelProperties;
using PrintEngine.Logging;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Shape for one barcode entity; most barcode properties are thin pass-throughs to UdfBarcode,
    /// so setting them changes the underlying entity directly.
    /// </summary>
    public class BarcodeShape : ShapeBase, IBarcodeShape
    {
        /// <summary>
        /// CLR wrapper over the routed PromptForBarcodeDataEvent, so handlers attached here are
        /// found when OpenForEditing raises it and it bubbles up.
        /// </summary>
        public event EventHandler<PromptForBarcodeDataEventArgs> PromptForBarcodeData
        {
            add { AddHandler(PromptForBarcodeDataEvent, value); }
            remove { RemoveHandler(PromptForBarcodeDataEvent, value); }
        }

        /// <summary>
        /// Changes to these properties can change whether the barcode data is valid, so the
        /// property-changed handler re-runs IsValidData for them.
        /// </summary>
        private static readonly string[] ValidationPropertyNames = { "BarcodeType", "Value", "CanSelect", "IsUnique", "Font", "Height", "Density", "Ratio", "CheckDigitAlgorithm" };
        /// <summary>
        /// Changes to these properties stop the property-changed handler before its validation and
        /// human-readable steps, after the cache is cleared and density/height are synced.
        /// </summary>
        private static readonly string[] IgnorePropertyNames = { "Parent", "ParentRegion", "Width", "ZOrder", "CanPrint" };
        /// <summary>
        /// Property name the shape raises when it is deselected; the property-changed handler
        /// reacts to it by refreshing human-readable text for barcodes that are not data bound.
        /// </summary>
        protected static readonly string FakeUnselectedBarcodePropertyName = "UnselectedBarcode";

        //Add the PromptForBarcodeData event handler for sharing this event between shapes
        public static readonly RoutedEvent PromptForBarcodeDataEvent = EventManager.RegisterRoutedEvent("PromptForBarcodeData",
                                                                        RoutingStrategy.Bubble, typeof(EventHandler<PromptForBarcodeDataEventArgs>), typeof(BarcodeShape));

        /// <summary>
        /// Cached rendering of a 2D barcode at rotation 0 and at the origin; null means Draw must
        /// rebuild it.
        /// </summary>
        private SyranexDrawingVisual m_SavedVisual = null;
        /// <summary>
        /// In-bounds result from the previous 2D draw; a change forces the cached visual to be
        /// rebuilt.
        /// </summary>
        private bool m_PrevInBounds = false;
        /// <summary>
        /// Result of the last IsValidData call; it starts true and gates sizing, resize density
        /// updates and the red error frame.
        /// </summary>
        private bool m_IsValidData = true;
        /// <summary>
        /// Owner label number at the previous 2D draw; -1 guarantees the first draw does not match
        /// it.
        /// </summary>
        private int m_PrevOwnerLabelNumber = -1;

        /// <summary>
        /// Renderer chosen once from the entity's type id; Draw, measurement and validity checks
        /// all go through it.
        /// </summary>
        private readonly IRenderer m_renderer;
        /// <summary>
        /// Rounding direction used when snapping density to a valid option after a resize; false
        /// rounds down.
        /// </summary>
        private bool m_shouldRoundDensityUp = false;
        /// <summary>
        /// Builds the shape, picks the renderer for the entity type and subscribes to entity
        /// property changes so the cached visual and validity stay current.
        /// </summary>
        public BarcodeShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            HasBarcodeData = true;

            CanOpenForEditing = true;

            m_renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);

            // Clear removes this subscription on Dispose, ShapeRemovingFromLabel and finalization.
            LabelEntity.PropertyChanged += NotifyPropertyChanged_PropertyChanged;
        }

        /// <summary>
        /// Finalizer also detaches the entity PropertyChanged handler through Clear.
        /// </summary>
        ~BarcodeShape()
        {
            Clear();
        }

        public override bool CanDataBind
        {
            get
            {
                // Data binding is only offered when the base allows it, the entity can be selected
                // and it has no pick list.
                return base.CanDataBind && LabelEntity.CanSelect && !LabelEntity.HasPickList();
            }
        }

        /// <summary>
        /// Validity as recorded by the last IsValidData call, not a fresh check.
        /// </summary>
        public bool IsDataValid
        {
            get
            {
                return m_IsValidData;
            }
        }

        public UdfFont Font
        {
            get { return UdfBarcode.Font; }
        }

        public string Value
        {
            get
            {
                return UdfBarcode.Value;
            }
            set
            {
                UdfBarcode.Value = value;
            }
        }

        /// <summary>
        /// Setting a non-string value stores null, because the as-cast fails.
        /// </summary>
        public object ValueAsObject
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value as string;
            }
        }

        public string FontFamily
        {
            get { return Font.FontFamily; }
            set { Font.FontFamily = value; }
        }

        public double FontSize
        {
            get { return Font.Size; }
            set { Font.Size = value; }
        }

        /// <summary>
        /// Changing the type redraws at once, since type decides between the 1D and 2D drawing
        /// paths.
        /// </summary>
        public BarcodeType BarcodeType
        {
            get { return UdfBarcode.BarcodeType; }
            set
            {
                UdfBarcode.BarcodeType = value;
                Draw();
            }
        }

        public PositionPoint HumanReadableLocation
        {
            get
            {
                return UdfBarcode.HumanReadableLocation;
            }
            set
            {
                UdfBarcode.HumanReadableLocation = value;
            }
        }

        public double XYRatio
        {
            get { return UdfBarcode.XYRatio; }
            set { UdfBarcode.XYRatio = value; }
        }

        /// <summary>
        /// Read-only here; resizing writes density straight to UdfBarcode instead.
        /// </summary>
        public double Density
        {
            get { return UdfBarcode.Density; }
        }

        /// <summary>
        /// Null when the entity is not a BarcodeEntity; several members below check for that,
        /// others do not.
        /// </summary>
        public BarcodeEntity UdfBarcode
        {
            get { return LabelEntity as BarcodeEntity; }
        }

        public bool HasBarcodeData { get; set; }

        /// <summary>
        /// Barcodes never offer horizontal alignment in the editor.
        /// </summary>
        public bool CanUserSetHorizontalAlign
        {
            get { return false; }
        }

        /// <summary>
        /// Draws the barcode. 1D barcodes are re-measured and rendered directly, with rotation
        /// handled by the renderer; 2D barcodes go through the cached visual described below. On
        /// the 1D path a render failure is logged, with ArgumentException (directly or as the inner
        /// exception) reduced to its message, and the entity size is reset to the shape's current
        /// bounds in inches. Both paths finish with the validity/human-readable frame and the
        /// selection outline.
        /// </summary>
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            if (!BarcodeTypesInfo.Is2DBarcode(UdfBarcode.BarcodeType)) //this is associated 1D barcode.
            {
                try
                {
                    // Measuring first keeps Width/Height in step with the current data before
                    // rendering.
                    UpdateLabelEntitySize();
                    RenderOverride renderOverride = new RenderOverride()
                    {
                        OverrideForeColor = GetDrawColor(UdfBarcode.ForeColor),
                        DrawTransparentBackground = true
                    };

                    // Objects on labels past the last printable label are drawn grayed as template
                    // objects.
                    if (OwnerLabelNumber > Region.LabelContents.LastPrintableLabelNbr)
                    {
                        renderOverride.GrayTemplateObjects = true;
                    }
                    m_renderer.Render(drawingContext, UdfBarcode, DrawMode.Drawing, renderOverride);
                }
                catch (System.Exception e)
                {
                    if (e is ArgumentException || ((e.InnerException != null) && (e.InnerException is ArgumentException)))
                    {
                        ProxyLogger.Instance.Error(string.Format("{0} {1}() 1D barcode had failure: {2}", nameof(BarcodeShape), nameof(Draw), e.Message));
                    }
                    else
                    {
                        ProxyLogger.Instance.Error(e);
                    }
                    // Restores the entity size from the shape's bounds so a failed render leaves a
                    // usable box to select and frame.
                    var size = BoundsInInches.Size;
                    LabelEntity.Width = size.Width;
                    LabelEntity.Height = size.Height;

                    Point rotatePoint = new Point(BoundsInDots.Left + BoundsInDots.Width / 2.0, BoundsInDots.Top + BoundsInDots.Height / 2.0);
                    if (UdfBarcode.RotationAnchor == PositionPoint.TopLeft) { rotatePoint = BoundsInDots.TopLeft; }
                    drawingContext.PushTransform(new RotateTransform(UdfBarcode.Rotation, rotatePoint.X, rotatePoint.Y));
                    drawingContext.Pop();
                }
                finally
                {
                    // Runs in finally so the error frame still appears when rendering throws.
                    HighlightFrameforBarcodeAssociated(drawingContext);
                }

                DrawSelectionOutline(drawingContext);
                return;
            }

            // Asks the surface through a routed event whether the shape lies inside the label; the
            // answer is one of the cache keys.
            CheckIfShapeIsInLabelBoundsEventArgs CheckIfShapeIsInLabelBoundsEventArgs = new CheckIfShapeIsInLabelBoundsEventArgs(CheckIfShapeIsInLabelBoundsEvent, this);
            RaiseEvent(CheckIfShapeIsInLabelBoundsEventArgs);
            bool inBounds = CheckIfShapeIsInLabelBoundsEventArgs.ShapeIsInLabelBounds;

            //Update visual
            if ((m_SavedVisual == null) || (inBounds != m_PrevInBounds) || (OwnerLabelNumber != m_PrevOwnerLabelNumber))
            {
                // builtVisual keeps a reference to the new visual so the finally block below can
                // restore it after property changes clear the field.
                m_SavedVisual = new SyranexDrawingVisual();
                var builtVisual = m_SavedVisual;

                // The visual is built unrotated; the saved rotation is put back in the finally
                // block and applied only when the cache is drawn.
                double rotation = UdfBarcode.Rotation;
                SyranexDrawingContext dc = SyranexDrawingContext.Create(m_SavedVisual.RenderOpen(), SyranexDrawingContext.AutoClose.RenderOpen, SyranexDrawingContext.MonochromizeMode.Default, null, null, false);
                try
                {
                    // Positions are in inches and the surface works at 96 units per inch, so
                    // translating by -Position*96 draws the barcode at the visual's origin; e.g.
                    // Position.X 1.5 shifts by -144.
                    dc.PushTransform(new TranslateTransform(-(LabelEntity.Position.X * 96.0), -(LabelEntity.Position.Y * 96.0)));
                    try
                    {
                        var renderOverride = new RenderOverride()
                        {
                            OverrideForeColor = GetDrawColor(UdfBarcode.ForeColor),
                            DrawTransparentBackground = true
                        };

                        // Setting Rotation and resizing can raise entity property changes, and the
                        // handler nulls m_SavedVisual for anything but Position; restoring it
                        // keeps the visual being built.
                        var oldVisual = m_SavedVisual;
                        UdfBarcode.Rotation = 0.0;
                        // Uses CalculateBounds rather than Measure and skips handle updates, since
                        // rotation is temporarily zero here.
                        UpdateLabelEntitySize(true, false);
                        if (OwnerLabelNumber > Region.LabelContents.LastPrintableLabelNbr)
                        {
                            renderOverride.GrayTemplateObjects = true;
                        }
                        m_SavedVisual = oldVisual;

                        m_renderer.Render(dc, UdfBarcode, DrawMode.Drawing, renderOverride);
                    }
                    catch (System.Exception e)
                    {
                        if (e is ArgumentException || ((e.InnerException != null) && (e.InnerException is ArgumentException)))
                        {
                            ProxyLogger.Instance.Error(string.Format("{0} {1}() 2D barcode had failure: {2}", nameof(BarcodeShape), nameof(Draw), e.Message));
                        }
                        else
                        {
                            ProxyLogger.Instance.Error(e);
                        }
                        // On failure the visual holds a red dashed rectangle over the shape bounds
                        // in place of the barcode.
                        dc.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Red, 1.0) { DashStyle = DashStyles.Dash }, BoundsInDots);
                    }
                    finally
                    {
                        // Restores rotation and redraws handles whether or not rendering
                        // succeeded, then puts back the visual being built for the same reason as
                        // above.
                        var oldVisual = builtVisual;
                        UdfBarcode.Rotation = rotation;
                        MoveAndDrawHandles();
                        m_SavedVisual = oldVisual;
                    }
                    // Pops the origin translation pushed before rendering.
                    dc.Pop();
                }
                finally
                {
                    if (dc != null)
                        ((IDisposable)dc).Dispose();
                }
            }

            // Records the keys for this build so the next Draw reuses the cache while they stay
            // the same.
            m_PrevInBounds = inBounds;
            m_PrevOwnerLabelNumber = OwnerLabelNumber;

            //Now draw the cached visual w/ transparency
            drawingContext.PushTransform(new TranslateTransform(LabelEntity.Position.X * 96.0, LabelEntity.Position.Y * 96.0));
            // Rotation pivot in the cached visual's coordinates: the origin (top-left) by default,
            // or the centre for a centre anchor; e.g. Width 2 and Height 1 inches give a pivot of
            // (96, 48).
            double pointX = 0.0d;
            double pointY = 0.0d;
            if (LabelEntity.RotationAnchor == PositionPoint.Center)
            {
                pointX = (((LabelEntity.Width / 2)) * 96);
                pointY = (((LabelEntity.Height / 2)) * 96);
            }
            drawingContext.PushTransform(new RotateTransform(LabelEntity.Rotation, pointX, pointY));
            // Direct2D draws the visual's Drawing directly; otherwise the visual is painted as a
            // brush filling the entity's size in units.
            if (drawingContext.IsDirect2dBeingUsed)
            {
                drawingContext.DrawDrawing(m_SavedVisual.Drawing);
            }
            else
            {
                VisualBrush brh = new VisualBrush(m_SavedVisual);
                drawingContext.DrawRectangle(brh, null, new Rect(0, 0, LabelEntity.Width * 96.0, LabelEntity.Height * 96.0));
            }
            drawingContext.Pop();
            drawingContext.Pop();

            // The frame is drawn outside the two transforms because it uses the shape's own bounds
            // in dots.
            HighlightFrameforBarcodeAssociated(drawingContext);

            DrawSelectionOutline(drawingContext);
        }

        /// <summary>
        /// Opens the shape for editing and raises PromptForBarcodeData, passing whether it was a
        /// valid data-bound object and whether it lacks data. Only when it was not a valid
        /// data-bound object does the handler's Cancel decide the outcome: with data the shape
        /// closes and redraws, without data it closes and asks to be removed from the label, and if
        /// not cancelled it is marked as having data, closed, resized and redrawn.
        /// </summary>
        public override bool OpenForEditing()
        {
            if (base.OpenForEditing())
            {
                //Determine if we need to prompt...
                bool wasValidDataBoundObject = IsValidDataBoundObject;

                //If the data is not valid due to a missing object then we need to prompt the user
                PromptForBarcodeDataEventArgs PromptForBarcodeDataEventArgs = new PromptForBarcodeDataEventArgs(PromptForBarcodeDataEvent, this, wasValidDataBoundObject, !HasBarcodeData);
                RaiseEvent(PromptForBarcodeDataEventArgs);

                // A valid data-bound object needs no follow-up; the prompt event is still raised
                // for it.
                if (!wasValidDataBoundObject)
                {
                    if (PromptForBarcodeDataEventArgs.Cancel)
                    {
                        if (HasBarcodeData)
                        {
                            CloseEditing();
                            Draw();
                            MoveAndDrawHandles();
                        }
                        else
                        {
                            // A new barcode with no data that the user cancels is removed by
                            // raising RemoveShapeFromLabelEvent.
                            CloseEditing();
                            RaiseEvent(new RoutedEventArgs(RemoveShapeFromLabelEvent, this));
                            return IsOpenForEditing;
                        }
                    }
                    else
                    {
                        //We want to add the barcode if it had no data when we pasted it in edit mode (or got there by default because it had no data)
                        HasBarcodeData = true;
                        // Marking HasBarcodeData first means a later cancelled prompt keeps the
                        // shape instead of removing it.
                        CloseEditing();
                        UpdateLabelEntitySize();
                        Draw();
                        MoveAndDrawHandles();
                    }
                }
            }

            return IsOpenForEditing;
        }

        /// <summary>
        /// Resize used with a shape preview. Factors are clamped first, the base resizes the
        /// bounds, then density follows: flexible barcodes scale density by the horizontal factor,
        /// others snap density to a valid option and are re-measured. Errors are logged and not
        /// rethrown.
        /// </summary>
        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview)
        {
            // Density is read before the base resize so both the clamp and flexible scaling work
            // from the starting value; 0 when there is no barcode entity.
            var previousDensity = UdfBarcode != null ? UdfBarcode.Density : 0;

            ClampResizeFactors(ref horizontalFactor, ref verticalFactor, previousDensity);

            base.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, shapePreview);
            // Invalid data cannot be measured, so only the base resize applies.
            if (!m_IsValidData)
            {
                return;
            }
            try
            {
                if (UdfBarcode != null && UdfBarcode.AllowsFlexibleSizing)
                {
                    // Flexible sizing scales density linearly with width; e.g. density 10 and
                    // factor 1.2 give 12.
                    UdfBarcode.Density = previousDensity * horizontalFactor;
                    UpdateLabelEntitySize(false);
                }
                else
                {
                    // Fit-to-frame barcodes snap density before the first re-measure as well as
                    // after it.
                    if (UdfBarcode.IsFitToFrame)
                    {
                        UpdateDensityBarcodePropertiesValueOnResize();
                    }

                    if (m_IsValidData)
                    {
                        UpdateLabelEntitySize(false);
                    }

                    // Density is snapped to a valid option and the size re-measured so the frame
                    // matches the snapped density.
                    UpdateDensityBarcodePropertiesValueOnResize();


                    if (m_IsValidData)
                    {
                        UpdateLabelEntitySize(false);
                    }
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error("BarcodeShape ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, IShapePreview shapePreview): ", ex);
            }
        }

        /// <summary>
        /// Resize without a preview; same clamping and density steps as the overload above, but it
        /// proceeds without first checking data validity. UpdateLabelEntitySize still returns early
        /// on invalid data.
        /// </summary>
        public override void ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, ResizeType sizeType)
        {
            var previousDensity = UdfBarcode != null ? UdfBarcode.Density : 0;

            ClampResizeFactors(ref horizontalFactor, ref verticalFactor, previousDensity);

            base.ResizeShape(horizontalFactor, verticalFactor, anchorPoint, null);
            try
            {
                if (UdfBarcode != null && UdfBarcode.AllowsFlexibleSizing)
                {
                    UdfBarcode.Density = previousDensity * horizontalFactor;
                    UpdateLabelEntitySize(false);
                }
                else
                {
                    if (UdfBarcode.IsFitToFrame)
                    {
                        UpdateDensityBarcodePropertiesValueOnResize();
                    }

                    UpdateLabelEntitySize(false);


                    UpdateDensityBarcodePropertiesValueOnResize();


                    UpdateLabelEntitySize(false);
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error("BarcodeShape ResizeShape(double horizontalFactor, double verticalFactor, Point anchorPoint, ResizeType sizeType): ", ex);
            }
        }

        /// <summary>
        /// Detaches the entity handler before the base disposes the shape.
        /// </summary>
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
        /// Unsubscribes from entity property changes; a null entity is skipped.
        /// </summary>
        protected void Clear()
        {
            if (LabelEntity != null)
                LabelEntity.PropertyChanged -= NotifyPropertyChanged_PropertyChanged;
        }

        /// <summary>
        /// Rebuilds resize handles. The entity state is refreshed for this label first, old handles
        /// are removed, and nothing is added if permission or the handle layer is missing. Corner
        /// handles are placed on the rotated corners about the centre, or the top-left for a
        /// top-left anchor, each paired with its opposite corner. Cursors depend on both shape and
        /// label-view rotation. 2D barcodes get only corner handles; others also get four edge
        /// handles.
        /// </summary>
        protected override void CreateHandles(Color handleColor, Color secondaryColor)
        {
            if (LabelEntity != null)
            {
                LabelEntity.UpdateEntityState(OwnerLabelNumber);
            }
            DeleteHandles();
            if (!CheckForPermissionOfHandles()) return;
            handleColor = GetSelectionDrawColor(handleColor);
            var bounds = BoundsInDots;
            var rotationCenter = bounds.GetCenter();
            if (LabelEntity != null && LabelEntity.RotationAnchor == PositionPoint.TopLeft)
            {
                rotationCenter = bounds.TopLeft;
            }
            // Uses the shape's Rotation with the same anchor rule Draw applies, so handles sit on
            // the drawn corners.
            var rotation = new RotateTransform(Rotation, rotationCenter.X, rotationCenter.Y);
            var tlPoint = rotation.Transform(bounds.TopLeft);
            var brPoint = rotation.Transform(bounds.BottomRight);
            var trPoint = rotation.Transform(bounds.TopRight);
            var blPoint = rotation.Transform(bounds.BottomLeft);

            var editorSurface = GetEditorSurface();
            double labelViewRotation = 0;
            if (editorSurface != null)
            {
                labelViewRotation = editorSurface.LabelViewRotation;
            }

            var handleLayer = HandleLayer.GetHandleLayer(this);
            if (handleLayer == null) return;

            var topLeftPosition = GetHandleCursor(HandleType.TopLeft, Rotation, labelViewRotation);
            handleLayer.Add(CreateHandle(tlPoint, brPoint, HandleType.TopLeft, topLeftPosition, handleColor));

            var bottomRightPosition = GetHandleCursor(HandleType.BottomRight, Rotation, labelViewRotation);
            handleLayer.Add(CreateHandle(brPoint, tlPoint, HandleType.BottomRight, bottomRightPosition, handleColor));

            var topRightPosition = GetHandleCursor(HandleType.TopRight, Rotation, labelViewRotation);
            handleLayer.Add(CreateHandle(trPoint, blPoint, HandleType.TopRight, topRightPosition, handleColor));

            var bottomLeftPosition = GetHandleCursor(HandleType.BottomLeft, Rotation, labelViewRotation);
            handleLayer.Add(CreateHandle(blPoint, trPoint, HandleType.BottomLeft, bottomLeftPosition, handleColor));

            BarcodeEntity barcode = UdfBarcode;
            // Edge handles are added only for 1D barcodes, which can also be stretched along one
            // side.
            if (barcode != null && !BarcodeTypesInfo.Is2DBarcode(barcode.BarcodeType))
            {
                var newBound = rotation.TransformBounds(bounds);
                var middleTopPoint = newBound.GetMiddleTop();
                var middleBottomPoint = newBound.GetMiddleBottom();
                var middleLeftPoint = newBound.GetMiddleLeft();
                var middleRightPoint = newBound.GetMiddleRight();

                // Chooses which unrotated edge midpoint feeds each edge handle, by 90-degree band
                // centred on 0, 90, 180 and 270; e.g. Rotation 100 falls in the 45-135 band, so
                // TopCenter uses the rotated middle-right point.
                if (Rotation >= 315 || Rotation < 45)
                {
                    middleTopPoint = rotation.Transform(bounds.GetMiddleTop());
                    middleBottomPoint = rotation.Transform(bounds.GetMiddleBottom());
                    middleLeftPoint = rotation.Transform(bounds.GetMiddleLeft());
                    middleRightPoint = rotation.Transform(bounds.GetMiddleRight());
                }
                else if (Rotation >= 45 && Rotation < 135)
                {
                    middleTopPoint = rotation.Transform(bounds.GetMiddleRight());
                    middleBottomPoint = rotation.Transform(bounds.GetMiddleLeft());
                    middleLeftPoint = rotation.Transform(bounds.GetMiddleTop());
                    middleRightPoint = rotation.Transform(bounds.GetMiddleBottom());
                }
                else if (Rotation >= 135 && Rotation < 225)
                {
                    middleTopPoint = rotation.Transform(bounds.GetMiddleBottom());
                    middleBottomPoint = rotation.Transform(bounds.GetMiddleTop());
                    middleLeftPoint = rotation.Transform(bounds.GetMiddleRight());
                    middleRightPoint = rotation.Transform(bounds.GetMiddleLeft());
                }
                else
                {
                    middleTopPoint = rotation.Transform(bounds.GetMiddleLeft());
                    middleBottomPoint = rotation.Transform(bounds.GetMiddleRight());
                    middleLeftPoint = rotation.Transform(bounds.GetMiddleBottom());
                    middleRightPoint = rotation.Transform(bounds.GetMiddleTop());
                }

                var middletopPosition = GetHandleCursor(HandleType.TopCenter, Rotation, labelViewRotation);
                handleLayer.Add(CreateHandle(middleTopPoint, middleBottomPoint, HandleType.TopCenter, middletopPosition, handleColor));
                var middleBottomPosition = GetHandleCursor(HandleType.BottomCenter, Rotation, labelViewRotation);
                handleLayer.Add(CreateHandle(middleBottomPoint, middleTopPoint, HandleType.BottomCenter, middleBottomPosition, handleColor));
                var middleLeftPosition = GetHandleCursor(HandleType.CenterLeft, Rotation, labelViewRotation);
                handleLayer.Add(CreateHandle(middleLeftPoint, middleRightPoint, HandleType.CenterLeft, middleLeftPosition, handleColor));
                var middleRightPosition = GetHandleCursor(HandleType.CenterRight, Rotation, labelViewRotation);
                handleLayer.Add(CreateHandle(middleRightPoint, middleLeftPoint, HandleType.CenterRight, middleRightPosition, handleColor));
            }

            UpdateHandleSizing();
        }

        /// <summary>
        /// Fit-to-frame barcodes resize from corners only; others allow all sides. The setter
        /// always throws, so the pattern can only be derived.
        /// </summary>
        public override ResizeHandleType ResizePattern
        {
            set
            {
                throw new InvalidOperationException("Can't set ResizePattern property on Barcode!");
            }
            get
            {
                if (!(LabelEntity as BarcodeEntity).IsFitToFrame)
                    return ResizeHandleType.AllSides;

                return ResizeHandleType.CornersOnly; //Special case for barcode
            }
        }

        /// <summary>
        /// Clears selection, removes handles, closes editing if open, then raises the deselection
        /// pseudo-property so human-readable text can refresh.
        /// </summary>
        public override void Deselect()
        {
            if (IsSelected)
            {
                IsSelected = false;
                DeleteHandles();
                if (IsOpenForEditing)
                    CloseEditing();
                NotifyProperty(FakeUnselectedBarcodePropertyName);
            }
        }

        /// <summary>
        /// Recomputes the entity's Width/Height in inches from the renderer. Nothing changes when
        /// the data is invalid or does not fit the density. useMeasure picks Measure over
        /// CalculateBounds, and template barcodes anchored at the centre keep their horizontal
        /// centre.
        /// </summary>
        public void UpdateLabelEntitySize(bool useMeasure = true, bool moveAndDrawHandles = true)
        {
            // Refreshes m_IsValidData, which callers such as ResizeShape read after this returns.
            IsValidData();
            if (!m_IsValidData)
            {
                return;
            }
            // Centre is taken before the size changes, so the template re-centring below uses the
            // old centre.
            Point center = BoundsInInches.GetCenter();

            Size size = new Size(0, 0);
            if (useMeasure)
            {
                size = m_renderer.Measure(LabelEntity);
            }
            else
            {
                var boundsSize = m_renderer.CalculateBounds(LabelEntity).Size;
                size = new Size(boundsSize.Width, boundsSize.Height);
            }

            if (!IsBarcodeDataValidWithDensity())
            {
                return;
            }
            // Renderer sizes are in 96-per-inch units; e.g. 192 x 48 becomes 2 x 0.5 inches.
            LabelEntity.Width = size.Width / 96.0;
            LabelEntity.Height = size.Height / 96.0;
            // Template barcodes keep their horizontal centre: with centre X 2.0 and new Width 1.5,
            // Position.X becomes 1.25. Other anchors are only logged.
            if (LabelEntity is BarcodeEntity && LabelEntity.IsTemplate)
            {
                if (LabelEntity.RotationAnchor == PositionPoint.Center)
                {
                    LabelEntity.Position = new Point(center.X - (LabelEntity.Width / 2), LabelEntity.Position.Y);
                }
                else
                {
                    ProxyLogger.Instance.ErrorFormat("{0} {1}() doesn't support RotationAnchor = {2}", nameof(BarcodeShape), nameof(UpdateLabelEntitySize), LabelEntity.RotationAnchor.ToString());
                }
            }
            if (LabelEntity is BarcodeEntity & moveAndDrawHandles)
            {
                MoveAndDrawHandles();
            }
        }

        /// <summary>
        /// Validity is checked with a fresh CommonBarcodeRenderer, not the shape's own renderer.
        /// </summary>
        public BarcodeStatus IsBarcodeValid()
        {
            var barcodeRenderer = new CommonBarcodeRenderer();
            return barcodeRenderer.IsBarcodeValid(UdfBarcode);
        }

        public bool HasValue()
        {
            return !string.IsNullOrEmpty(Value);
        }

        /// <summary>
        /// Stores density rounding and printer DPI for later resize snapping; a null argument
        /// leaves that setting unchanged.
        /// </summary>
        public void SetDensityParametersForResize(bool? shouldRoundUp, int? printerDpi)
        {
            if (shouldRoundUp.HasValue)
            {
                m_shouldRoundDensityUp = shouldRoundUp.Value;
            }

            if (printerDpi.HasValue && UdfBarcode != null)
            {
                // Stored as an entity property, which UpdateDensityBarcodePropertiesValueOnResize
                // reads back.
                UdfBarcode.SetProperty<int>("PrinterDpiForDensity", printerDpi.Value);
            }
        }
        #region Private Methods


        /// <summary>
        /// Inclusive on both ends: InRange(5, 5, 10) is true.
        /// </summary>
        private static bool InRange(double value, double start, double end)
        {
            return (value >= start) && (value <= end);
        }

        /// <summary>
        /// Re-asks the renderer and caches the answer in m_IsValidData.
        /// </summary>
        private bool IsValidData()
        {
            m_IsValidData = m_renderer.IsDataValid(UdfBarcode);
            return m_IsValidData;
        }

        private bool IsBarcodeDataValidWithDensity()
        {
            // True unless a BarcodeRenderer explicitly reports false; any other renderer type
            // gives null, and null != false is true.
            return (m_renderer as BarcodeRenderer)?.IsBarcodeDataValidWithDensity(UdfBarcode) != false;
        }

        /// <summary>
        /// Draws a red dashed frame around the barcode and its human-readable shapes when the data
        /// is invalid, does not fit the density, or breaks min/max limits. Otherwise, while
        /// selected and linked to human-readable entities, it draws the frames in magenta.
        /// </summary>
        private void HighlightFrameforBarcodeAssociated(SyranexDrawingContext drawingContext)
        {
            // Ungrouped shapes use rotated bounds so the frame matches the drawn barcode; grouped
            // shapes use their plain bounds.
            var bounds = ParentGroup == null ? RotatedBoundsInDots : BoundsInDots;
            bool isMinMaxViolated = false;
            var barcodeRenderer = m_renderer as BarcodeRenderer;
            if (barcodeRenderer != null)
            {
                isMinMaxViolated = barcodeRenderer.IsMinMaxViolated(UdfBarcode);
            }
            if (!m_IsValidData || !IsBarcodeDataValidWithDensity() || isMinMaxViolated)
            {
                drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Red, 1.0) { DashStyle = DashStyles.Dash }, bounds);
                ProcessHrList(drawingContext, Brushes.Red);
            }
            else
            {
                BarcodeEntity barcode = LabelEntity as BarcodeEntity;
                if (barcode != null)
                {
                    if (IsSelected && barcode.HasHumanReadableEntities())
                    {
                        drawingContext.DrawRectangle(null, new Pen(Brushes.Magenta, 1.0) { DashStyle = DashStyles.Dash }, bounds);
                        ProcessHrList(drawingContext, Brushes.Magenta);
                    }
                }
            }
        }
        /// <summary>
        /// Frames each linked human-readable entity's first shape on the editor surface; nothing is
        /// drawn without an editor surface, and entities without a shape are skipped.
        /// </summary>
        private void ProcessHrList(SyranexDrawingContext drawingContext, SolidColorBrush color)
        {
            var editor = GetEditorSurface();
            if (editor == null) return;
            foreach (var hrEntity in LabelEntity.GetAllHumanReadableEntities())
            {
                var hrShape = editor.GetShapesForEntity(hrEntity).FirstOrDefault();
                if (hrShape != null)
                {
                    //draw a frame around the human readable text.
                    var hrBounds = hrShape.ParentGroup == null ? hrShape.RotatedBoundsInDots : hrShape.BoundsInDots;
                    drawingContext.DrawRectangle(Brushes.Transparent, new Pen(color, 1.0) { DashStyle = DashStyles.Dash }, hrBounds);
                }
            }
        }

        /// <summary>
        /// Snaps density to the nearest valid option for the printer DPI and copies it to the
        /// editor's default barcode properties. Flexible-sizing barcodes, and cases with no editor
        /// surface or default properties, are left unchanged.
        /// </summary>
        private void UpdateDensityBarcodePropertiesValueOnResize()
        {
            var barcodeProperties = UdfBarcode;
            if (barcodeProperties == null || barcodeProperties.AllowsFlexibleSizing)
            {
                return;
            }
            var editorSurface = GetEditorSurface();
            if (editorSurface == null)
            {
                return;
            }

            PrintEngine.LabelProperties.BarcodeProperties propertyForBarcode = editorSurface.DefaultProperties?.BarcodeProperties;
            if (propertyForBarcode == null)
            {
                return;
            }


            // Falls back to 300 DPI when SetDensityParametersForResize has not stored one.
            var printerDpi = barcodeProperties.ContainsIntPropertyKey("PrinterDpiForDensity") ? barcodeProperties.GetIntProperty("PrinterDpiForDensity") : 300;
            var validDensityOptions = DensityCalculatorHelper.GetValidDensityOptions(printerDpi, 1.0, barcodeProperties.BarcodeType == BarcodeType.PostalPostnet || barcodeProperties.BarcodeType == BarcodeType.PostalRoyal);
            // 1 asks GetNearestValidValue to round up, -1 to round down, following
            // m_shouldRoundDensityUp.
            var roundingDirection = m_shouldRoundDensityUp ? 1 : -1;
            var newValue = DensityCalculatorHelper.GetNearestValidValue(validDensityOptions, barcodeProperties.Density, roundingDirection, out int position);

            barcodeProperties.Density = newValue;
            propertyForBarcode.Density = newValue;
        }
        #endregion
        #region INotifyPropertyChanged Implementation

        //Catch any property changes and set the shape to invalidate...
        void NotifyPropertyChanged_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Position alone keeps the cache, because the 2D visual is drawn at the origin and
            // translated at draw time.
            if (e.PropertyName == "Position")
            {
                return;
            }
            m_SavedVisual = null;

            // Tracks whether validity was already re-checked above, so it is not checked twice for
            // the same change.
            var isValidDataChanged = false;
            if (!m_IsValidData)
            {
                if (ValidationPropertyNames.Contains(e.PropertyName))
                {
                    IsValidData();
                    isValidDataChanged = true;
                }
                if (!m_IsValidData)
                {
                    return; //We don't want to draw or re store since we can't draw
                }
            }

            if (e.PropertyName == "Height")
            {
                // Keeps the editor's selection height in step with the entity's height.
                var unitsOfMeasureHolder = GetEditorSurface()?.SelectionProperties?.BarcodeProperties;
                if (unitsOfMeasureHolder != null && UdfBarcode != null)
                {
                    unitsOfMeasureHolder.Height = UdfBarcode.Height;
                }
            }

            //Update the density on density or width changing
            if (e.PropertyName == "Density" || e.PropertyName == "Width")
            {
                // Width changes are included because resizing a flexible barcode changes its
                // density together with its width.
                var barcodePropertyHolder = GetEditorSurface()?.SelectionProperties?.BarcodeProperties;
                if (barcodePropertyHolder != null && UdfBarcode != null)
                {
                    barcodePropertyHolder.Density = UdfBarcode.Density;
                }
            }

            // Ignored names stop here, after the cache and property sync, but before validation
            // and human-readable updates.
            if (IgnorePropertyNames.Contains(e.PropertyName))
            {
                return;
            }

            if (!isValidDataChanged && ValidationPropertyNames.Contains(e.PropertyName))
            {
                m_IsValidData = false;
                IsValidData();
            }
            if (e.PropertyName == FakeUnselectedBarcodePropertyName)
            {
                // Human-readable text is refreshed only when the location is None and the entity
                // is not data bound.
                if (HumanReadableLocation != PositionPoint.None) { return; } //No need to update HR text value in that case
                var dataBoundEntity = LabelEntity as IDataBoundEntity;
                if (dataBoundEntity == null) { return; }
                if (!dataBoundEntity.IsDataBound)
                {
                    var editorSurface = GetEditorSurface();
                    BarcodeHumanReadableEntitiesHelper.UpdateValueForHumanReadableEntities(this, editorSurface);
                }

            }
        }

        /// <summary>
        /// When the entity's UseMinMaxValues flag is set, limits the horizontal factor (and for 2D
        /// barcodes also the vertical one). The upper limit is the smaller of max width over
        /// current width and max X dimension over density, and the lower limit is min X dimension
        /// over density, with a floor of 0.0001. E.g. width 2, BarcodeMaxWidth 3, density 10,
        /// BarcodeMaxXDim 20 and BarcodeMinXDim 5 give the range 0.5 to 1.5, so a factor of 2
        /// becomes 1.5.
        /// </summary>
        private void ClampResizeFactors(ref double horizontalFactor, ref double verticalFactor, double previousDensity)
        {
            if (UdfBarcode == null || !UdfBarcode.ContainsBooleanPropertyKey("UseMinMaxValues") || !UdfBarcode.GetBoolProperty("UseMinMaxValues"))
            {
                return;
            }

            var boundsObject = BoundsInInches.Width;
            bool is2DBarcode = BarcodeTypesInfo.Is2DBarcode(this.BarcodeType);
            double maxValue = double.MaxValue;
            // Floor above zero, so a clamped factor never collapses the shape to zero size.
            double minValue = 0.0001;

            if (boundsObject > 0 && UdfBarcode.ContainsDoublePropertyKey("BarcodeMaxWidth"))
            {
                // Guarded by boundsObject > 0, so an empty shape never divides by zero.
                var maxWidthConstraint = UdfBarcode.GetDoubleProperty("BarcodeMaxWidth") / boundsObject;
                if (maxWidthConstraint < maxValue)
                {
                    maxValue = maxWidthConstraint;
                }
            }

            if (previousDensity > 0 && UdfBarcode.ContainsDoublePropertyKey("BarcodeMaxXDim"))
            {
                var maxHeightConstraint = UdfBarcode.GetDoubleProperty("BarcodeMaxXDim") / previousDensity;
                if (maxHeightConstraint < maxValue)
                {
                    maxValue = maxHeightConstraint;
                }
            }

            if (previousDensity > 0 && UdfBarcode.ContainsDoublePropertyKey("BarcodeMinXDim"))
            {
                var minDimConstraint = UdfBarcode.GetDoubleProperty("BarcodeMinXDim") / previousDensity;
                if (minDimConstraint > minValue)
                {
                    minValue = minDimConstraint;
                }
            }

            if (horizontalFactor > maxValue)
            {
                horizontalFactor = maxValue;
            }

            if (horizontalFactor < minValue)
            {
                horizontalFactor = minValue;
            }

            // Only 2D barcodes clamp height too; for 1D barcodes the vertical factor passes
            // through unchanged.
            if (is2DBarcode)
            {
                if (verticalFactor > maxValue)
                {
                    verticalFactor = maxValue;
                }

                if (verticalFactor < minValue)
                {
                    verticalFactor = minValue;
                }
            }
        }

        /// <summary>
        /// Supplies the barcode-specific automation peer used by UI automation.
        /// </summary>
        protected override System.Windows.Automation.Peers.AutomationPeer OnCreateAutomationPeer()
        {
            return new BarcodeShapeAutomationPeer(this);
        }
        #endregion
    }
}
