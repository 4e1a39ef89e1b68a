/*
 * Wraps one label entity as an editable image shape; the entity is either a raster ImageEntity or
 * a GroupEntity whose children are flattened vector polylines, and nearly every member branches on
 * which of the two it holds. Opening for editing raises the bubbling PromptForImage event, and a
 * handler fills the event args with a path, a colour and cancel flags. ApplyImage takes such args
 * and passes them to LoadImage. LoadImage either loads the bytes into the raster entity and its
 * related copies, or replaces the entity through ReloadVectorImage or LoadSvgImage, and pushes
 * history items as it goes. The SizingType and the dynamic properties CENTER_IMAGE,
 * MAINTAIN_ASPECT_RATIO_IMAGE and PREVENT_RECOLORING, stored on the entity itself, drive handle
 * behaviour and resize clamping. PNG export resizes the entity for a moment, draws it into a
 * bitmap, and then resizes it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PrintEngine.BuildUDF;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.Renderers;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.Logging;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Because the wrapped entity can be swapped at run time (raster to vector and back),
    /// entity-typed views must be re-read after any load instead of cached across calls.
    /// </summary>
    public class ImageShape : ShapeBase
    {
        #region Dependency Properties

        /// <summary>
        /// Bubbling routed event raised from OpenForEditImageEntity. WPF invokes handlers
        /// synchronously inside RaiseEvent, so anything a handler writes into the args (path,
        /// colour, Cancel, DeleteEmptyShapeOnCancel) is already there when the method reads them on
        /// the next line.
        /// </summary>
        public static readonly RoutedEvent PromptForImageEvent = EventManager.RegisterRoutedEvent(
            "PromptForImage", RoutingStrategy.Bubble, typeof(EventHandler<PromptForImageEventArgs>), typeof(ImageShape));

        /// <summary>
        /// Plain CLR event wrapper over the routed event, so handlers attach with += and still
        /// receive bubbled notifications from child shapes.
        /// </summary>
        public event EventHandler<PromptForImageEventArgs> PromptForImage
        {
            add { AddHandler(PromptForImageEvent, value); }
            remove { RemoveHandler(PromptForImageEvent, value); }
        }

        /// <summary>
        /// Raised only from the catch block of LoadImage. A handler that sets
        /// CancelFurtherProcessing makes LoadImage return false, which ApplyImage then turns into
        /// CancelImageLoading.
        /// </summary>
        public static readonly RoutedEvent ImageLoadFailedEvent = EventManager.RegisterRoutedEvent(
            "ImageLoadFailed", RoutingStrategy.Bubble, typeof(EventHandler<ImageLoadFailedEventArgs>), typeof(ImageShape));

        public event EventHandler<ImageLoadFailedEventArgs> ImageLoadFailed
        {
            add { AddHandler(ImageLoadFailedEvent, value); }
            remove { RemoveHandler(ImageLoadFailedEvent, value); }
        }
        /// <summary>
        /// Only raster images carry a SizeType; on a vector group UdfImage is null and the call
        /// does nothing. The stored value later decides adorner rules in CreateHandles and factor
        /// clamping in both ResizeShape overloads.
        /// </summary>
        public void SetSizingType(SizingType sizingtype)
        {
            // Guard keeps the call harmless for vector groups and for any other entity type.
            if (UdfImage != null)
            {
                UdfImage.SizeType = sizingtype;
            }
        }
        #endregion Dependency Properties

        #region Other Member Variables

        /// <summary>
        /// Holds the byte array last handed to ReloadVectorImage; no other member in this class
        /// assigns it.
        /// </summary>
        private byte[] _shapeImageData;
        /// <summary>
        /// Cheap fingerprint of the last loaded image, computed in LoadImage and returned by
        /// GetShapeHashValue; it stays 0 until the first load that has data or a path.
        /// </summary>
        private int _shapeHashValue;
        /// <summary>
        /// When true, OpenForEditImageEntity copies the picker's foreground colour onto the entity,
        /// and ReloadVectorImage asks the converter for Transparent and then adopts the first
        /// child's colours.
        /// </summary>
        private bool _keepOriginalColor;
        #endregion

        #region Properties

        /// <summary>
        /// Plain field-backed flag; nothing here persists it on the entity, unlike the three
        /// dynamic-property flags below.
        /// </summary>
        public bool KeepOriginalColor
        {
            get
            {
                return _keepOriginalColor;
            }
            set
            {
                _keepOriginalColor = value;
            }
        }

        /// <summary>
        /// Stored as the CENTER_IMAGE dynamic property. The getter falls back to false for entities
        /// without dynamic properties, but the setter casts directly, so it requires LabelEntity to
        /// be an EntityWithDynamicProperties.
        /// </summary>
        public bool CenterImageInBoundingBox
        {
            // Short-circuit order matters: the null and type checks run before the extension
            // method is reached.
            get { return LabelEntity != null && LabelEntity is EntityWithDynamicProperties && LabelEntity.IsImageCentered(); }
            set { ((EntityWithDynamicProperties)LabelEntity).SetProperty("CENTER_IMAGE", value); }
        }

        /// <summary>
        /// Stored as MAINTAIN_ASPECT_RATIO_IMAGE. For vector groups CreateHandles reads it to lock
        /// the aspect ratio and to turn off edge resizing. It is also handed to the SVG and XAML
        /// converters when a vector image is rebuilt.
        /// </summary>
        public bool MaintainImageAspectRatioLoadingIntoBoundingBox
        {
            get { return LabelEntity != null && LabelEntity is EntityWithDynamicProperties && LabelEntity.IsMaintainAspectRatio(); }
            set { ((EntityWithDynamicProperties)LabelEntity).SetProperty("MAINTAIN_ASPECT_RATIO_IMAGE", value); }
        }

        /// <summary>
        /// Stored as PREVENT_RECOLORING. ApplyImage sets it when the prompt asks to keep the
        /// background colour, instead of overwriting the entity's ForeColor.
        /// </summary>
        public bool PreventRecoloring
        {
            get { return LabelEntity != null && LabelEntity is EntityWithDynamicProperties && LabelEntity.PreventRecoloring(); }
            set { ((EntityWithDynamicProperties)LabelEntity).SetProperty("PREVENT_RECOLORING", value); }
        }

        /// <summary>
        /// Reads and writes go to the group when the entity is a vector group, and to the entity's
        /// own ForeColor otherwise.
        /// </summary>
        public Color ForeGroundColor
        {
            get
            {
                if (PolyPolyLineEntityVectorObject != null)
                    return PolyPolyLineEntityVectorObject.ForeColor;
                else
                    return LabelEntity.ForeColor;
            }
            set
            {
                // For vector groups every child gets the colour as both fore and back colour, so
                // filled polylines come out as one solid colour; the raster branch only touches
                // ForeColor.
                if (PolyPolyLineEntityVectorObject != null)
                {
                    PolyPolyLineEntityVectorObject.ForeColor = value;
                    foreach (EntityBase entity in PolyPolyLineEntityVectorObject.EntityList)
                    {
                        entity.ForeColor = value;
                        entity.BackColor = value;
                    }
                }
                else
                    LabelEntity.ForeColor = value;
            }
        }

        /// <summary>
        /// Type-tested view of the same LabelEntity as PolyPolyLineEntityVectorObject; at most one
        /// of the two is non-null. Both are null when the entity is some other type.
        /// </summary>
        internal ImageEntity UdfImage
        {
            get { return LabelEntity as ImageEntity; }
        }

        /// <summary>
        /// Non-null only when the entity is a GroupEntity, the form a loaded vector image takes
        /// here.
        /// </summary>
        internal GroupEntity PolyPolyLineEntityVectorObject
        {
            get { return LabelEntity as GroupEntity; }
        }

        /// <summary>
        /// Empty means a raster with no file path and no data stream, or a vector group with no
        /// children; any other entity type also counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // A raster counts as non-empty as soon as it has either a path or in-memory data;
                // it does not need both.
                if (UdfImage != null)
                    return string.IsNullOrEmpty(UdfImage.FilePath) && UdfImage.ImageDataStream == null;

                if (PolyPolyLineEntityVectorObject == null)
                    return true;

                return PolyPolyLineEntityVectorObject.EntityList.Count <= 0;
            }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Image shapes are always openable; OpenForEditing uses that to start the picker flow.
        /// </summary>
        public ImageShape(EntityBase labelEntity, int labelNumber)
            : base(labelEntity, labelNumber)
        {
            CanOpenForEditing = true;
        }
        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Draws in three layers: base content first, then the entity through the renderer picked
        /// by its TypeId, then the error outline and the selection outline on top.
        /// </summary>
        public override void Draw(SyranexDrawingContext drawingContext)
        {
            base.Draw(drawingContext);

            var renderer = RendererFactory.GetRenderer(LabelEntity.TypeId);
            // Computed once and shared by both render branches and by the dashed outline step
            // below.
            bool drawAsErrorState = LabelEntity.IsDynamicallyGeneratedImageInErrorState();

            if (PolyPolyLineEntityVectorObject != null)
            {
                var overrides = new RenderOverride();
                // Labels numbered past the last printable label are template copies, so their
                // objects are drawn greyed.
                if (OwnerLabelNumber > Region.LabelContents.LastPrintableLabelNbr)
                    overrides.GrayTemplateObjects = true;
                if (drawAsErrorState)
                {
                    // In error state the renderer draws a dotted red placeholder instead of the
                    // image; the dashed outline further down is drawn in addition to it.
                    overrides.ImagePlaceholderMode = ImagePlaceholderMode.DottedRedSquare;
                }
                renderer.Render(drawingContext, PolyPolyLineEntityVectorObject, DrawMode.Normal, overrides);
            }
            else
            {
                // Raster images get a draw colour derived from their ForeColor and a transparent
                // background, so the label shows through.
                var overrides = new RenderOverride
                {
                    OverrideForeColor = this.GetDrawColor(UdfImage.ForeColor),
                    DrawTransparentBackground = true
                };
                if (OwnerLabelNumber > Region.LabelContents.LastPrintableLabelNbr)
                    overrides.GrayTemplateObjects = true;
                if (drawAsErrorState)
                {
                    overrides.ImagePlaceholderMode = ImagePlaceholderMode.DottedRedSquare;
                }

                // Only the raster render is wrapped: a failing bitmap is logged, and the error
                // outline and selection outline still draw. The vector render above has no such
                // guard.
                try
                {
                    renderer.Render(drawingContext, UdfImage, DrawMode.Normal, overrides);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }

            if (drawAsErrorState)
            {
                // The outline rotates with the entity about its bounds centre, for example (10,20)
                // for bounds at (0,0) sized 20 by 40, unless the rotation anchor is the top-left
                // corner.
                Point boundsCenter = new Point(BoundsInDots.Left + BoundsInDots.Width / 2, BoundsInDots.Top + BoundsInDots.Height / 2);

                if (LabelEntity.RotationAnchor == PositionPoint.TopLeft)
                    boundsCenter = BoundsInDots.TopLeft;

                // Push and Pop must stay paired; without the Pop, the rotation would also apply to
                // the selection outline drawn afterwards.
                drawingContext.PushTransform(new RotateTransform(LabelEntity.Rotation, boundsCenter.X, boundsCenter.Y));
                drawingContext.DrawRectangle(Brushes.Transparent, new Pen(Brushes.Red, 1.0) { DashStyle = DashStyles.Dash }, BoundsInDots);
                drawingContext.Pop();
            }

            DrawSelectionOutline(drawingContext);
        }

        /// <summary>
        /// Runs the picker flow only when the base class allows editing, then closes editing right
        /// away if it is still open; picking an image is a one-shot action, not a lasting edit
        /// mode.
        /// </summary>
        public override bool OpenForEditing()
        {
            if (base.OpenForEditing())
            {
                OpenForEditImageEntity();

                // Closing before the redraw means Draw and MoveAndDrawHandles see the shape in its
                // non-editing state.
                if (IsOpenForEditing)
                    CloseEditing();

                Draw();
                MoveAndDrawHandles();
            }

            // Whatever state the shape is left in after that sequence is reported to the caller.
            return IsOpenForEditing;
        }

        /// <summary>
        /// Handles the image shape when opening the editing on that shape
        /// </summary>
        /// <returns>True if image shape opened editing text, otherwise false</returns>
        private bool OpenForEditImageEntity()
        {
            // Check if the label is databound or if it is coming from the template
            if (LabelEntity.IsTemplate || (LabelEntity is IDataBoundEntity && ((IDataBoundEntity)LabelEntity).IsDataBound))
                return false;

            // Template and data-bound entities have already returned false above, so only
            // free-standing images reach the picker.
            ImageEntity image = UdfImage;
            GroupEntity vectorImage = PolyPolyLineEntityVectorObject;

            // Neither raster nor vector: there is no image to replace, so editing just closes.
            if (image == null && vectorImage == null)
            {
                CloseEditing();
                return IsOpenForEditing;
            }

            // Show the image picker
            var args = new PromptForImageEventArgs(PromptForImageEvent, this);

            // Pre-fills the picker with the current file, taken from FilePath for rasters or from
            // the ImagePath dynamic property for vector groups.
            if (image != null)
            {
                if (!string.IsNullOrEmpty(image.FilePath))
                    args.ImagePath = image.FilePath;
            }
            else
            {
                if (vectorImage.ContainsStringPropertyKey("ImagePath") && !string.IsNullOrEmpty(vectorImage.GetStringProperty("ImagePath")))
                    args.ImagePath = vectorImage.GetStringProperty("ImagePath");

                // Reads the aspect-ratio setting through the extension method and writes it back
                // as MAINTAIN_ASPECT_RATIO_IMAGE on the same entity, so the property exists before
                // the picker result is applied.
                MaintainImageAspectRatioLoadingIntoBoundingBox = vectorImage.IsMaintainAspectRatio();
            }

            args.ForegroundColor = LabelEntity.ForeColor;

            // Handlers run before this returns, so every field of args below reflects the user's
            // choice.
            RaiseEvent(args);

            // For a vector group this is always false, so the code after the cancel and validity
            // checks treats it as a newly created shape.
            bool wasImageLoaded = image != null ? image.IsLoaded : false;

            // The cancel path may delete the shape when nothing was loaded and the handler asked
            // for that; see CancelImageLoading.
            if (args.Cancel)
                return CancelImageLoading(args.DeleteEmptyShapeOnCancel, wasImageLoaded);

            // File verification happens in the file picker, but someone copying and pasting a wrong file name is no big deal
            if (!ImageEntity.IsValidFile(args.ImagePath))
            {
                // An invalid path closes editing without raising ImageChanged, so the existing
                // image stays as it was.
                CloseEditing();
                return IsOpenForEditing;
            }

            // A raster that never finished loading counts as new; that turns on the minimum-size
            // check below.
            bool isNewShapeCreated = !wasImageLoaded;

            // With KeepOriginalColor set, the picker's colour is written onto the entity before
            // any resizing.
            if (KeepOriginalColor)
                this.LabelEntity.ForeColor = args.ForegroundColor;
            if (image != null)
            {
                // LockSize forces the default-size path even for existing images; SetDefaultSize
                // then keeps the bitmap's native size because keepOriginalSize is true.
                bool forceDefaultSize = image.SizeType == SizingType.LockSize;

                // if the image is too small, set it to a usable size
                if ((isNewShapeCreated && (image.Width < 0.05 || image.Height < 0.05)) || forceDefaultSize)
                {
                    // Not loaded yet means there are no bitmap dimensions, so a square is used: on
                    // a 4 by 2 inch sub-label, Min(4,2)/2 gives 1 by 1 inch.
                    if (!image.IsLoaded)
                    {
                        // Default to half of the smaller label dimension
                        double defaultImageSizeInInches = Math.Min(Region.PageProperties.SubLabelWidth, Region.PageProperties.SubLabelHeight) / 2.0;
                        image.Width = image.Height = defaultImageSizeInInches;
                    }
                    else
                    {
                        // default to size that fits label
                        double destinationLabelWidth;
                        double destinationLabelHeight;
                        // Landscape uses the sub-label sizes as they are; portrait swaps them. A 2
                        // wide by 3 high sub-label in portrait is passed as width 3, height 2.
                        if (Region.PageProperties.PageOrientation == PageOrientation.Landscape)
                        {
                            destinationLabelHeight = Region.PageProperties.SubLabelHeight;
                            destinationLabelWidth = Region.PageProperties.SubLabelWidth;
                        }
                        else
                        {
                            destinationLabelWidth = Region.PageProperties.SubLabelHeight;
                            destinationLabelHeight = Region.PageProperties.SubLabelWidth;
                        }
                        // Note the argument order, height before width, which matches
                        // SetDefaultSize's (labelHeight, labelWidth) signature.
                        this.SetDefaultSize(forceDefaultSize, this.GetEditorSurface().LabelViewRotation, destinationLabelHeight, destinationLabelWidth);
                    }

                    // set the default position
                    SetDefaultPosition(image, forceDefaultSize);
                }
            }

            // ImageChanged is raised with the chosen path whenever the flow gets past the cancel
            // and validity checks, including when a LockSize image was only re-sized.
            var imageChangedArgument = new ImageChangedEventArgs(Label.ImageChangedEvent, this, args.ImagePath, this);
            RaiseEvent(imageChangedArgument);

            return IsOpenForEditing;
        }

        /// <summary>
        /// Convenience overload for the current raster; on a vector group UdfImage is null and the
        /// target overload returns at once.
        /// </summary>
        public void SetDefaultPosition(bool keepOriginalSize)
        {
            SetDefaultPosition(UdfImage, keepOriginalSize);
        }

        /// <summary>
        /// Moves the image inside the label: the position is converted to dots, and unless
        /// keepOriginalSize is set, ConstrainRectToLabel is raised with the current BoundsInDots. A
        /// handler returns a transform in Result that is applied to the top-left point, and the
        /// result is converted back to inches.
        /// </summary>
        public void SetDefaultPosition(ImageEntity imageEntity, bool keepOriginalSize)
        {
            if (imageEntity == null)
            {
                return; // edge case
            }

            var position = imageEntity.Position.InchesToDots();

            if (!keepOriginalSize)
            {
                var actualBounds = BoundsInDots;

                var args = new ConstrainRectToLabelEventArgs(ConstrainRectToLabelEvent, this, actualBounds);
                RaiseEvent(args);
                // A null Result means no handler supplied a correction, so the position is only
                // round-tripped through dots and inches.
                if (args.Result != null)
                {
                    position = args.Result.Transform(position);
                }
            }

            imageEntity.Position = position.DotsToInches();
        }

        /// <summary>
        /// Requires the entity to be a raster: UdfImage is dereferenced without a check. Sets the
        /// image to the bitmap's native size and, unless keepOriginalSize is set, fits it to half
        /// the label along its limiting axis and moves it so the rotation stays about the new
        /// centre.
        /// </summary>
        public void SetDefaultSize(bool keepOriginalSize, double labelViewRotation, double labelHeight, double labelWidth)
        {
            ImageEntity imageEntity = UdfImage;
            // This call comes before OriginalBitmapWidth and OriginalBitmapHeight are read, so
            // those values reflect the loaded bitmap.
            imageEntity.GetBitmapImage();
            double bitmapImageWidth = imageEntity.OriginalBitmapWidth;
            double bitmapImageHeight = imageEntity.OriginalBitmapHeight;
            // default to actual size
            imageEntity.Width = bitmapImageWidth;
            imageEntity.Height = bitmapImageHeight;

            if (!keepOriginalSize)
            {
                // default to size that fits label
                //if a drawing surface (a label) is set then resize automatically
                var rotationTransform = new RotateTransform(-1 * labelViewRotation);
                Rect labelBoundingRect = new Rect(0, 0, labelWidth * 96, labelHeight * 96);
                labelBoundingRect = rotationTransform.TransformBounds(labelBoundingRect);

                double imageSizeAfterTransformaton = 0;
                // Compares aspect ratios. With a label box of 384 by 192 and a 300 by 100 bitmap,
                // 0.5 times 300 gives 150, which is greater than 100, so the image is wider than
                // the label. The width becomes half the label width and the height follows from
                // 100/300. A 200 by 100 bitmap gives exactly 100, so it takes the else branch and
                // is sized by half the label height.
                if (labelBoundingRect.Height / labelBoundingRect.Width * bitmapImageWidth > bitmapImageHeight)
                {
                    imageSizeAfterTransformaton = labelBoundingRect.Width.DotsToInches() / 2;
                    imageEntity.Height = imageSizeAfterTransformaton * bitmapImageHeight / bitmapImageWidth;
                    imageEntity.Width = imageSizeAfterTransformaton;
                }
                else
                {
                    imageSizeAfterTransformaton = labelBoundingRect.Height.DotsToInches() / 2;
                    imageEntity.Width = imageSizeAfterTransformaton * bitmapImageWidth / bitmapImageHeight;
                    imageEntity.Height = imageSizeAfterTransformaton;
                }

                // First the image rect is rotated about its own top-left to find where it lands
                // under the view rotation.
                rotationTransform.CenterX = imageEntity.Position.X;
                rotationTransform.CenterY = imageEntity.Position.Y;

                var rectImg = new Rect(imageEntity.Position, new Size(imageEntity.Width, imageEntity.Height));
                var rectImgInLabelResolution = rotationTransform.TransformBounds(rectImg);
                // Then the pivot moves to the centre of that rotated rect and the angle becomes
                // the negated entity rotation. The top-left is rotated about that centre, so the
                // rotated image stays centred where it was.
                rotationTransform.CenterX = rectImgInLabelResolution.Left + rectImgInLabelResolution.Width / 2;
                rotationTransform.CenterY = rectImgInLabelResolution.Top + rectImgInLabelResolution.Height / 2;
                rotationTransform.Angle = -imageEntity.Rotation;
                imageEntity.Position = rotationTransform.Transform(imageEntity.Position);
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Uses custom handles only when ResizeForRotation reports a non-axis-aligned vector group;
        /// otherwise the base handles are used. In both cases a final pass sets KeepAspectRatio and
        /// AllowResize on every adorner to match the image type and SizingType.
        /// </summary>
        protected override void CreateHandles(Color handleColor, Color secondaryHandleColor)
        {
            Tuple<double, double> resize = ResizeForRotation();
            if (null != resize)
            {
                //update the bounds so we have the most recent values, especially if we come from code
                if (null != this.LabelEntity)
                {
                    //The rotation is trigger from code, so we need to recalculate the positions
                    this.LabelEntity.UpdateEntityState(this.OwnerLabelNumber);
                }

                // Old handles are removed first so the layer does not collect duplicates each time
                // this runs.
                DeleteHandles();

                // Without permission this returns before the adorner pass too, so no handles exist
                // to configure.
                if (!CheckForPermissionOfHandles())
                {
                    return;
                }
                handleColor = this.GetSelectionDrawColor(handleColor);
                var bounds = this.BoundsInDots;
                // Rect.Inflate grows each side, so the width changes by twice the amount. For
                // target extent T and width W, both in dots, the new width is W + 2(T - W + 0.05T)
                // = 2.1T - W. For example, T=120 and W=100 give 152.
                bounds.Inflate(resize.Item1.InchesToDots() - bounds.Width + 0.05 * resize.Item1.InchesToDots(), resize.Item2.InchesToDots() - bounds.Height + 0.05 * resize.Item2.InchesToDots());
                Point newCenter = bounds.GetCenter();
                if (null != this.LabelEntity && this.LabelEntity.RotationAnchor == PositionPoint.TopLeft)
                {
                    newCenter = bounds.TopLeft;
                }
                // The corner handles sit on the inflated box rotated by the shape's Rotation about
                // its centre, or about its top-left for a TopLeft anchor.
                RotateTransform currentTransform = new RotateTransform(Rotation, newCenter.X, newCenter.Y);
                Point topLeft = currentTransform.Transform(bounds.TopLeft);
                Point bottomRight = currentTransform.Transform(bounds.BottomRight);
                Point topRight = currentTransform.Transform(bounds.TopRight);
                Point bottomLeft = currentTransform.Transform(bounds.BottomLeft);
                EditorSurface editorSurface = this.GetEditorSurface();
                double labelViewRotation = 0;

                if (null != editorSurface)
                {
                    labelViewRotation = editorSurface.LabelViewRotation;
                }
                HandleLayer handleLayer = HandleLayer.GetHandleLayer(this);

                if (null == handleLayer)
                {
                    return;
                }
                // Each corner handle gets the opposite corner as its second point; the edge
                // handles below follow the same pattern with opposite midpoints.
                handleLayer.Add(this.CreateHandle(topLeft, bottomRight, HandleType.TopLeft, GetHandleCursor(HandleType.TopLeft, Rotation, labelViewRotation), handleColor));
                handleLayer.Add(this.CreateHandle(bottomRight, topLeft, HandleType.BottomRight, GetHandleCursor(HandleType.BottomRight, Rotation, labelViewRotation), handleColor));
                handleLayer.Add(this.CreateHandle(topRight, bottomLeft, HandleType.TopRight, GetHandleCursor(HandleType.TopRight, Rotation, labelViewRotation), handleColor));
                handleLayer.Add(this.CreateHandle(bottomLeft, topRight, HandleType.BottomLeft, GetHandleCursor(HandleType.BottomLeft, Rotation, labelViewRotation), handleColor));
                // Edge handles use the uninflated bounds again, so they sit on the real box while
                // the corners sit on the enlarged one.
                bounds = this.BoundsInDots;
                var rotatedBounds = currentTransform.TransformBounds(bounds);
                Point topMiddle = rotatedBounds.GetMiddleTop();
                Point bottomMiddle = rotatedBounds.GetMiddleBottom();
                Point leftMiddle = rotatedBounds.GetMiddleLeft();
                Point rightMiddle = rotatedBounds.GetMiddleRight();
                // Rotation is bucketed into four 90-degree sectors centred on 0, 90, 180 and 270.
                // Each sector assigns a different side of the unrotated bounds to each named edge
                // handle. For example, 100 degrees falls in 45 to 135, so TopCenter goes on the
                // rotated midpoint of the right edge.
                if (Rotation >= 315 || Rotation < 45)
                {
                    topMiddle = currentTransform.Transform(bounds.GetMiddleTop());
                    bottomMiddle = currentTransform.Transform(bounds.GetMiddleBottom());
                    leftMiddle = currentTransform.Transform(bounds.GetMiddleLeft());
                    rightMiddle = currentTransform.Transform(bounds.GetMiddleRight());
                }
                else if (Rotation >= 45 && Rotation < 135)
                {
                    topMiddle = currentTransform.Transform(bounds.GetMiddleRight());
                    bottomMiddle = currentTransform.Transform(bounds.GetMiddleLeft());
                    leftMiddle = currentTransform.Transform(bounds.GetMiddleTop());
                    rightMiddle = currentTransform.Transform(bounds.GetMiddleBottom());
                }
                else if (Rotation >= 135 && Rotation < 225)
                {
                    topMiddle = currentTransform.Transform(bounds.GetMiddleBottom());
                    bottomMiddle = currentTransform.Transform(bounds.GetMiddleTop());
                    leftMiddle = currentTransform.Transform(bounds.GetMiddleRight());
                    rightMiddle = currentTransform.Transform(bounds.GetMiddleLeft());
                }
                else
                {
                    topMiddle = currentTransform.Transform(bounds.GetMiddleLeft());
                    bottomMiddle = currentTransform.Transform(bounds.GetMiddleRight());
                    leftMiddle = currentTransform.Transform(bounds.GetMiddleBottom());
                    rightMiddle = currentTransform.Transform(bounds.GetMiddleTop());
                }
                handleLayer.Add(this.CreateHandle(topMiddle, bottomMiddle, HandleType.TopCenter, GetHandleCursor(HandleType.TopCenter, Rotation, labelViewRotation), handleColor));
                handleLayer.Add(this.CreateHandle(bottomMiddle, topMiddle, HandleType.BottomCenter, GetHandleCursor(HandleType.BottomCenter, Rotation, labelViewRotation), handleColor));
                handleLayer.Add(this.CreateHandle(leftMiddle, rightMiddle, HandleType.CenterLeft, GetHandleCursor(HandleType.CenterLeft, Rotation, labelViewRotation), handleColor));
                handleLayer.Add(this.CreateHandle(rightMiddle, leftMiddle, HandleType.CenterRight, GetHandleCursor(HandleType.CenterRight, Rotation, labelViewRotation), handleColor));

                UpdateHandleSizing();
            }
            else
            {
                base.CreateHandles(handleColor, secondaryHandleColor);
            }

            // Runs after either branch, so the aspect and resize rules below apply to custom
            // handles and base handles alike.
            HandleLayer layer = HandleLayer.GetHandleLayer(this);

            if (layer == null)
                return;

            var adorners = layer.GetAdorners(this);

            if (adorners != null)
            {
                // Rules, checked in order. Neither raster nor vector: corner handles keep the
                // ratio. Vector: the MAINTAIN_ASPECT_RATIO_IMAGE flag decides, and when it is set,
                // Horizontal and Vertical handles cannot resize. Raster WidthToHeight: ratio
                // locked and edge handles disabled. Stretch: free. LockSize: no resizing at all.
                // Other SizeType values leave the adorners as created.
                foreach (HandleBase adorner in adorners.Cast<HandleBase>())
                {
                    if (UdfImage == null)
                    {
                        if (PolyPolyLineEntityVectorObject == null)
                        {
                            // corner handles keep the aspect ratio
                            if (!(adorner is Horizontal) && !(adorner is Vertical))
                            {
                                adorner.KeepAspectRatio = true;
                            }
                        }
                        else if (MaintainImageAspectRatioLoadingIntoBoundingBox)
                        {
                            adorner.KeepAspectRatio = true;
                            if (adorner is Horizontal || adorner is Vertical)
                                adorner.AllowResize = false;
                        }
                        else
                        {
                            adorner.KeepAspectRatio = false;
                        }
                    }
                    else if (UdfImage.SizeType == SizingType.WidthToHeight)
                    {
                        adorner.KeepAspectRatio = true;

                        if (adorner is Horizontal || adorner is Vertical)
                            adorner.AllowResize = false;
                    }
                    else if (UdfImage.SizeType == SizingType.Stretch)
                    {
                        adorner.KeepAspectRatio = false;
                        adorner.AllowResize = true;
                    }
                    else if (UdfImage.SizeType == SizingType.LockSize)
                    {
                        adorner.AllowResize = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null unless the entity is a GroupEntity whose rotation, truncated to an int, is
        /// non-zero and not a multiple of 90; 90.7 degrees truncates to 90 and counts as
        /// axis-aligned. Only the first child is examined, and only when it is a
        /// PolyPolyLineEntity.
        /// </summary>
        private Tuple<double, double> ResizeForRotation()
        {
            if ((int)this.LabelEntity.Rotation != 0 && (int)this.LabelEntity.Rotation % 90 != 0 && this.LabelEntity is GroupEntity)
            {
                PolyPolyLineEntity entities = (this.LabelEntity as GroupEntity).EntityList.FirstOrDefault() as PolyPolyLineEntity;
                if (null != entities)
                {
                    var allPoints = entities.PolyLines;
                    double foundMaxY = Double.NegativeInfinity;
                    double foundMinY = Double.PositiveInfinity;
                    double foundMinX = Double.PositiveInfinity;
                    double foundMaxX = Double.NegativeInfinity;
                    // Every point is rotated about the child's centre (Width/2, Height/2), and the
                    // result is the width and height of the rotated points' bounding box. A 1 by 1
                    // child with points at its corners, rotated 45 degrees, gives about 1.414 by
                    // 1.414.
                    double cosAngle = Math.Cos(this.LabelEntity.Rotation * (Math.PI / 180));
                    double sinAngle = Math.Sin(this.LabelEntity.Rotation * (Math.PI / 180));
                    foreach (PolyLine polyLine in allPoints)
                    {

                        foreach (Point allpoint in polyLine.Points)
                        {
                            double newX = cosAngle * (allpoint.X - entities.Width / 2) - sinAngle * (allpoint.Y - entities.Height / 2) + entities.Width / 2;
                            double newY = sinAngle * (allpoint.X - entities.Width / 2) + cosAngle * (allpoint.Y - entities.Height / 2) + entities.Height / 2;
                            if (newX < foundMinX)
                            {
                                foundMinX = newX;
                            }
                            if (newX > foundMaxX)
                            {
                                foundMaxX = newX;
                            }
                            if (newY > foundMaxY)
                            {
                                foundMaxY = newY;
                            }
                            if (newY < foundMinY)
                            {
                                foundMinY = newY;
                            }
                        }
                    }

                    // If the child has no points, the min and max keep their infinite seeds and
                    // both results come out as positive infinity.
                    double resizedWidthInInches = Math.Abs(foundMaxX - foundMinX);
                    double resizedHeightInInches = Math.Abs(foundMaxY - foundMinY);
                    return Tuple.Create(resizedWidthInInches, resizedHeightInInches);
                }
            }
            return null;
        }

        /// <summary>
        /// For a vector group at a non-axis-aligned angle, the unrotated bounds are grown equally
        /// on each side (half the difference per side) to the rotated polyline extent and returned.
        /// In every other case the bounds are rotated by any parent zone and then by the shape's
        /// own rotation, and the axis-aligned result is returned.
        /// </summary>
        public override Rect RotatedBoundsInInches
        {
            get
            {
                //update the bounds so we have the most recent values, especially if we come from code
                Tuple<double, double> resize = ResizeForRotation();
                if (null != resize)
                {
                    Rect resizedBoundsInInches = this.BoundsInInches;
                    Point resizedCenter = resizedBoundsInInches.GetCenter();
                    if (null != this.LabelEntity && this.LabelEntity.RotationAnchor == PositionPoint.TopLeft)
                    {
                        resizedCenter = resizedBoundsInInches.TopLeft;
                    }
                    RotateTransform resizedTransform = new RotateTransform(Rotation, resizedCenter.X, resizedCenter.Y);
                    resizedBoundsInInches.Inflate((resize.Item1 - resizedBoundsInInches.Width)
                                             / 2, (resize.Item2 - resizedBoundsInInches.Height) / 2);
                    return resizedBoundsInInches;
                }

                Rect newBoundsInInches = this.BoundsInInches;
                //take into account the rotated label bounds, if the element is inside a rotated zone
                //  zone rotation is applied to all inner entites
                if (ParentGroup != null)
                {
                    var zone = ParentGroup.LabelEntity as ZoneContainerEntity;
                    var labelEntityRotation = zone.Rotation;
                    var rotationCenter = zone.ZoneBounds.GetCenter();
                    var transform = new RotateTransform(labelEntityRotation, rotationCenter.X, rotationCenter.Y);
                    newBoundsInInches = transform.TransformBounds(newBoundsInInches);
                }
                Point newCenter = newBoundsInInches.GetCenter();
                if (null != this.LabelEntity && this.LabelEntity.RotationAnchor == PositionPoint.TopLeft)
                {
                    newCenter = newBoundsInInches.TopLeft;
                }
                // The shape's own rotation uses the same centre-or-top-left pivot rule as Draw and
                // CreateHandles.
                RotateTransform currentTransform = new RotateTransform(Rotation, newCenter.X, newCenter.Y);
                newBoundsInInches = currentTransform.TransformBounds(newBoundsInInches);
                return newBoundsInInches;
            }
        }

        /// <summary>
        /// Vector groups resize freely on both axes. A raster that is not set to Stretch uses the
        /// smaller factor for both axes, so 1.5 and 1.2 become 1.2 and 1.2. Requires a raster when
        /// the entity is not a vector group.
        /// </summary>
        public override void ResizeShape(double horizontalFactor, double verticalFactor,
            Point anchorPoint, IShapePreview shapePreview)
        {
            if (PolyPolyLineEntityVectorObject != null)
            {
                PolyPolyLineEntityVectorObject.Resize(horizontalFactor, verticalFactor);
                // InvalidateMeasure makes layout pick up the new entity size.
                this.InvalidateMeasure();
                return;
            }

            if (UdfImage.SizeType != SizingType.Stretch)
            {
                if (horizontalFactor < verticalFactor)
                    verticalFactor = horizontalFactor;
                else
                    horizontalFactor = verticalFactor;
            }

            UdfImage.Resize(horizontalFactor, verticalFactor);
            this.InvalidateMeasure();
        }

        /// <summary>
        /// Same as the overload above, except that the caller's ResizeType picks which factor wins:
        /// UseHorizontal copies the horizontal factor, and any other value copies the vertical one.
        /// </summary>
        public override void ResizeShape(double horizontalFactor, double verticalFactor,
            Point anchorPoint, ResizeType sizeType)
        {
            if (PolyPolyLineEntityVectorObject != null)
            {
                PolyPolyLineEntityVectorObject.Resize(horizontalFactor, verticalFactor);
                this.InvalidateMeasure();
                return;
            }

            if (UdfImage.SizeType != SizingType.Stretch)
            {
                if (sizeType == ResizeType.UseHorizontal)
                    verticalFactor = horizontalFactor;
                else
                    horizontalFactor = verticalFactor;
            }

            UdfImage.Resize(horizontalFactor, verticalFactor);
            this.InvalidateMeasure();
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ImageShapeAutomationPeer(this);
        }

        /// <summary>
        /// Rasters defer to SupportsDataBinding, vector groups always allow binding, and any other
        /// entity type never does.
        /// </summary>
        public override bool CanDataBind
        {
            get
            {
                if (UdfImage != null)
                    return UdfImage.SupportsDataBinding;

                if (PolyPolyLineEntityVectorObject != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Loads new image content and returns false only when an ImageLoadFailed handler asks for
        /// that. A fingerprint is computed first; then the raster, or the group replaced by a
        /// raster, is loaded, or the vector image is rebuilt. After that, undo history is pushed,
        /// and exceptions are routed to the failure event.
        /// </summary>
        public bool LoadImage(byte[] imageData, string imagePath, bool isMetafile, bool isVectorFile, bool isNewShapeCreated)
        {
            bool success = true;
            byte[] afterChangeImageData = null;
            if (imageData != null)
            {
                // About 256 bytes are sampled at a stride of length/256 (at least 1) and summed,
                // then XORed with the length shifted left 10 bits. A 1000-byte image has stride 3
                // and samples 334 bytes. In an unchecked context the shift wraps for lengths of 2
                // MiB and more.
                int divisor = 256;
                int imageDataLength = imageData.Length;
                int step = imageData.Length / divisor;
                int shapeHashValue = 0;
                if (step < 1)
                    step = 1;
                for (var index = 0; index < imageDataLength; index += step)
                {
                    shapeHashValue += imageData[index];
                }
                shapeHashValue ^= imageDataLength << 10;
                this._shapeHashValue = shapeHashValue;
            }
            else if (imagePath != null)
            {
                // With no data, the path's characters are summed and XORed with that sum shifted
                // left 10. For "ab": 97+98=195, and 195 XOR 199680 = 199875. When both data and
                // path are null, the previous hash is kept.
                int shapeHashValue = 0;
                for (var index = 0; index < imagePath.Length; index++)
                {
                    shapeHashValue += imagePath[index];
                }
                shapeHashValue ^= shapeHashValue << 10;
                this._shapeHashValue = shapeHashValue;
            }
            // The old path and bytes are captured before any load so ChangedImageHistoryItem can
            // record the before and after states.
            ImageEntity imageEntity = UdfImage;
            var oldImagePath = imageEntity != null ? imageEntity.FilePath : string.Empty;
            var oldImageData = imageEntity != null && imageEntity.ImageDataStream != null ? imageEntity.ImageDataStream.ToArray() : null;
            var oldBounds = this.BoundsInInches;
            try
            {
                if (!isVectorFile)
                {
                    // The conversion from XAML to Udf saves the vector drawing as a polypolyline. 
                    // It should not happen so we have to make sure that the ImagePath is saved on the converted polypolyline so
                    // we'll remove the image and replace it with a Group that contains the polypolyline.
                    if (LabelEntity is GroupEntity)
                    {
                        // Clone the Group because we want to maintain all the properties, such as Rotation, TemplateObjectId, etc.
                        Rect bounds = new Rect(LabelEntity.Position, new Size(LabelEntity.Width, LabelEntity.Height));
                        // The replacement raster copies the group's bounds and TemplateObjectId
                        // before loading; ReplaceLabelEntity is then called with false, so no
                        // delete history item is pushed for the group.
                        imageEntity = MakeCoreEntities.CreateImage(LabelEntity.ParentRegion, bounds, string.Empty, false);
                        imageEntity.TemplateObjectId = LabelEntity.TemplateObjectId;
                        imageEntity.Load(imageData, imagePath, isMetafile);

                        // Swap out the old label entity for the new one
                        ReplaceLabelEntity(imageEntity, false);
                    }
                    else
                    {
                        // For a new shape, a clone of the entity as it is before Load is pushed as
                        // a DeleteSelectionHistoryItem.
                        if (isNewShapeCreated)
                            RaisePushHistoryItemEvent(new DeleteSelectionHistoryItem((EntityBase)LabelEntity.Clone(), Region, OwnerLabelNumber, null, null, true));
                        // imageEntity is UdfImage here, so a LabelEntity that is neither a group
                        // nor a raster fails at this call and ends up in the catch block below.
                        imageEntity.Load(imageData, imagePath, isMetafile);

                        // Apply changes to copies
                        var copies = ObjectCopiesHelper.GetRelatedEntities(imageEntity) as List<EntityBase>;

                        // The loaded bytes of the main entity are captured so every copy's history
                        // item records the same after-state.
                        if (imageEntity != null)
                            afterChangeImageData = imageEntity.ImageDataStream != null ? imageEntity.ImageDataStream.ToArray() : null;

                        // Each related copy is looked up by ID in the same region. Image copies
                        // get the main entity's size and monochrome flag and are reloaded from the
                        // same inputs. Each one gets its own ChangedImageHistoryItem only when the
                        // original had both a path and data.
                        for (int i = 0; i < copies.Count(); ++i)
                        {
                            var entity = imageEntity.ParentRegion.LabelEntities.FirstOrDefault(x => x.ID == copies[i].ID);

                            if (entity != null)
                            {
                                //change not only image, but also label-wide proerties (i.e. size 
                                if (entity is ImageEntity otherImage)
                                {
                                    otherImage.Height = imageEntity.Height;
                                    otherImage.Width = imageEntity.Width;
                                    otherImage.MonochormizeImage = imageEntity.MonochormizeImage;

                                    otherImage.Load(imageData, imagePath, isMetafile);

                                    if (imageEntity != null && !isVectorFile && oldImagePath != "" && oldImageData != null)
                                        this.RaisePushHistoryItemEvent(new ChangedImageHistoryItem(otherImage, oldImagePath, oldImageData, imagePath, afterChangeImageData));
                                }
                            }
                        }
                    }
                }
                // Vector image handling
                else
                {
                    // Vector input always rebuilds the entity through ReloadVectorImage, passing
                    // the shape's current centring and aspect-ratio flags.
                    ReloadVectorImage(imageData, imagePath, CenterImageInBoundingBox, isNewShapeCreated, MaintainImageAspectRatioLoadingIntoBoundingBox);
                }

                InvalidateMeasure();

                // Recaptured because the group-replacement branch above did not set it;
                // imageEntity now refers to the new raster.
                if (imageEntity != null)
                    afterChangeImageData = imageEntity.ImageDataStream != null ? imageEntity.ImageDataStream.ToArray() : null;

                // A new shape pushes CreateShapeHistoryItem, but only if the entity is now a
                // raster; after a vector load UdfImage is null and nothing is pushed here.
                // Existing rasters push a change item only when they had both an old path and old
                // data.
                if (isNewShapeCreated)
                {
                    if (UdfImage != null)
                        this.RaisePushHistoryItemEvent(new CreateShapeHistoryItem(false, Region, UdfImage, OwnerLabelNumber, null, true));
                }
                else if (imageEntity != null && !isVectorFile && oldImagePath != "" && oldImageData != null)
                {
                    this.RaisePushHistoryItemEvent(new ChangedImageHistoryItem(imageEntity, oldImagePath, oldImageData, imagePath, afterChangeImageData));
                }
            }
            catch (System.Exception exc)
            {
                // The failure is logged and reported. Unless a handler sets
                // CancelFurtherProcessing, LoadImage still returns true after an exception.
                ProxyLogger.Instance.Error(exc);
                var imageLoadFailedArgs = new ImageLoadFailedEventArgs(ImageLoadFailedEvent, this, imagePath, imageEntity, exc);
                RaiseEvent(imageLoadFailedArgs);
                if (imageLoadFailedArgs.CancelFurtherProcessing)
                    success = false;
            }

            return success;
        }

        /// <summary>
        /// Replaces the current entity with a flattened vector group parsed from SVG bytes. The
        /// group is scaled to fit the current box, optionally recoloured and centred, given the old
        /// identity and properties, swapped into the region, and the shape is resized. Returns
        /// early when there is no entity or the entity has no label content.
        /// </summary>
        public void LoadSvgImage(byte[] imageData, string imageFilePath, bool centerImageInBoundingBox,
        bool maintainImageAspectRatioLoadingIntoBoundingBox, bool keepOriginalColor)
        {
            var currentImageShape = this.LabelEntity;

            if (currentImageShape == null)
                return;
            var labelContent = currentImageShape.Contents.FirstOrDefault();

            var parentRegion = currentImageShape.ParentRegion;

            if (labelContent == null)
            {
                return;
            }
            this.MaintainImageAspectRatioLoadingIntoBoundingBox = maintainImageAspectRatioLoadingIntoBoundingBox;
            this.CenterImageInBoundingBox = centerImageInBoundingBox;

            // A zero-sized box would make the scale factors zero, so a 0.01 by 0.01 box is used
            // instead.
            if (currentImageShape.Width == 0 || currentImageShape.Height == 0)
            {
                currentImageShape.SetBounds(new Rect(currentImageShape.Position, new Size(0.01, 0.01)));
            }

            var svgReader = new SvgRuntime.SvgToUdfLoader();
            GroupEntity newSvgImage;

            using (var ms = new MemoryStream(imageData))
            {
                newSvgImage =
                    svgReader.LoadToFlattenedEntity(ms, SvgRuntime.DisplaySetting.Detailed,
                        SvgRuntime.TextRenderSetting.Bezier);
            }

            newSvgImage.ParentRegion = currentImageShape.ParentRegion;
            var scaleX = LabelEntity.Width / newSvgImage.Width;
            var scaleY = LabelEntity.Height / newSvgImage.Height;
            double scale = 1.0;

            // Uniform fit using the tighter axis: a 2 by 1 box and a 4 by 4 SVG give scaleX 0.5
            // and scaleY 0.25, so the scale is 0.25 and the result is 1 by 1.
            scale = Math.Min(scaleX, scaleY);

            newSvgImage.Resize(scale, scale);

            foreach (var newEntity in newSvgImage.EntityList)
            {
                if (newEntity is PolyPolyLineEntity)
                {
                    var poly = newEntity as PolyPolyLineEntity;
                    foreach (PolyLine line in poly.PolyLines)
                    {
                        // Stroke thickness is multiplied by the same scale here, in addition to
                        // the Resize call above.
                        line.Thickness = line.Thickness * scale;
                    }
                    if (!keepOriginalColor)
                    {
                        // Unless original colours are kept, every polyline child takes the
                        // entity's ForeColor.
                        poly.ForeColor = currentImageShape.ForeColor;

                        // Always change group background.
                        bool changeBackColor = true;

                        // If background property of the group is NULL, that means we should keep the background color of the child.
                        if (currentImageShape is ImageEntity) changeBackColor = this.GetEditorSurface().DefaultProperties.LabelEntityProperties.BackColor != null;

                        // Back colour is copied only when the entity is not a raster, or the
                        // editor's default back colour is non-null. A transparent entity back
                        // colour leaves the child's own colour.
                        if (changeBackColor)
                            poly.BackColor = currentImageShape.BackColor != System.Windows.Media.Colors.Transparent ? currentImageShape.BackColor : poly.BackColor;
                    }
                }
            }
            if (keepOriginalColor)
            {
                newSvgImage.SetProperty("PREVENT_RECOLORING", true);
            }
            else
            {
                newSvgImage.ForeColor = currentImageShape.ForeColor;
                // Whenever the group has children, this ends up as the first child's back colour:
                // a differing value is chosen directly, and an equal one is the same colour
                // anyway. With no children, the entity's colour is used.
                newSvgImage.BackColor = newSvgImage.EntityList.Any() && currentImageShape.BackColor != newSvgImage.EntityList.First().BackColor ? newSvgImage.EntityList.First().BackColor : currentImageShape.BackColor;
            }
            if (centerImageInBoundingBox)
            {
                double newPosX = currentImageShape.Position.X;
                double newPosY = currentImageShape.Position.Y;

                // Offsets by half the slack, and only on an axis where the SVG is smaller; the
                // min-scale fit means one axis usually matches. Example: a 2 by 1 box with a 1 by
                // 1 SVG gets an x offset of 0.5 and no y offset.
                if (newSvgImage.Width < currentImageShape.Width)
                {
                    // set offset in xdirection
                    double offsetX = (currentImageShape.Width - newSvgImage.Width) / 2;
                    newPosX += offsetX;
                }
                if (newSvgImage.Height < currentImageShape.Height)
                {
                    // set offset in ydirection
                    double offsetY = (currentImageShape.Height - newSvgImage.Height) / 2;
                    newPosY += offsetY;
                }

                newSvgImage.Position = new Point(newPosX, newPosY);
            }
            else
            {
                newSvgImage.Position = currentImageShape.Position;
            }

            newSvgImage.Name = currentImageShape.Name;

            // GroupEntity operator "<<" will set TypeId to Generic Shapes, need to set it back to vector image
            newSvgImage.ShapeTypeId = new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E");
            newSvgImage.Rotation = currentImageShape.Rotation;
            newSvgImage.TemplateObjectId = currentImageShape.TemplateObjectId;
            newSvgImage.SetProperty("ImagePath", imageFilePath);
            newSvgImage.SetProperty("MAINTAIN_ASPECT_RATIO_IMAGE", maintainImageAspectRatioLoadingIntoBoundingBox);
            newSvgImage.SetProperty("CENTER_IMAGE", centerImageInBoundingBox);

            // Requires the old entity to support dynamic properties. The three keys just set are
            // skipped so the new values are not overwritten by old ones.
            foreach (KeyValuePair<string, object> pair in
                (currentImageShape as PrintEngine.UDF.EntityWithDynamicProperties).DynamicProperties)
            {
                if (!String.Equals(pair.Key, "ImagePath") &&
                    !String.Equals(pair.Key, "MAINTAIN_ASPECT_RATIO_IMAGE") &&
                    !String.Equals(pair.Key, "CENTER_IMAGE"))
                {
                    newSvgImage.SetDynamicProperty(pair);
                }
            }

            // Order matters: the shape is bound to the new group first, then the region removes
            // the old entity and adds the new one under the first content's label number, and
            // finally the shape size is synced.
            this.ChangeEntity(newSvgImage);

            parentRegion.RemoveLabelEntity(currentImageShape);
            parentRegion.AddLabelEntity(newSvgImage, labelContent.LabelNumber);
            this.SetShapeSize(new Size(newSvgImage.Width, newSvgImage.Height));
        }

        /// <summary>
        /// Returns the distinct polyline fill colours in order of first appearance. Every child is
        /// expected to be a PolyPolyLineEntity. A raster yields a single Black entry whatever its
        /// real colours are.
        /// </summary>
        public List<Color> GetUniqueImageShapeColors()
        {
            List<Color> uniqueColors = new List<Color>();
            if (PolyPolyLineEntityVectorObject != null)
            {

                foreach (var entityInside in PolyPolyLineEntityVectorObject.EntityList)
                {
                    foreach (var polyLine in (entityInside as PolyPolyLineEntity).PolyLines)
                    {
                        if (!uniqueColors.Contains(polyLine.FillColor))
                        {
                            uniqueColors.Add(polyLine.FillColor);
                        }
                    }
                }
            }
            else
            {
                uniqueColors.Add(Colors.Black);
            }
            return uniqueColors;
        }

        /// <summary>
        /// Overwrites only the fill colour of every polyline in every child; rasters are left
        /// unchanged.
        /// </summary>
        public void SetImageShapeColors(Color destColor)
        {
            if (PolyPolyLineEntityVectorObject != null)
            {
                foreach (var entityInside in PolyPolyLineEntityVectorObject.EntityList)
                {
                    foreach (var polyLine in (entityInside as PolyPolyLineEntity).PolyLines)
                    {
                        polyLine.FillColor = destColor;
                    }
                }
            }
        }
        /// <summary>
        /// Writes the PNG produced by SaveImageShapeToPNGMemoryStream to a file. When that method
        /// returns null, no file is created. Exceptions are logged, with the path when there is
        /// one, and not rethrown.
        /// </summary>
        public void SaveImageShapeToPNGFile(string pathtosave, double desiredwidth, double desiredheight)
        {
            MemoryStream pngbitmapMemStream = null;
            try
            {
                pngbitmapMemStream = SaveImageShapeToPNGMemoryStream(desiredwidth, desiredheight);
                if (pngbitmapMemStream != null)
                {
                    // The encoder leaves the stream positioned at its end, so it is rewound before
                    // copying.
                    pngbitmapMemStream.Position = 0;
                    // File.Create overwrites an existing file at the path.
                    using (BinaryWriter Writer = new BinaryWriter(File.Create(pathtosave)))
                    {
                        using (BinaryReader Reader = new BinaryReader(pngbitmapMemStream))
                        {
                            Writer.Write(Reader.ReadBytes((int)pngbitmapMemStream.Length));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (!string.IsNullOrWhiteSpace(pathtosave))
                {
                    ProxyLogger.Instance.Error(string.Format("Failed to save to: {0}", pathtosave), ex);
                }
                else
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }
            finally
            {
                // Disposing the BinaryReader already closed the stream; calling Dispose on a
                // MemoryStream again has no effect.
                if (pngbitmapMemStream != null)
                {
                    pngbitmapMemStream.Dispose();
                }
            }
        }

        /// <summary>
        /// 0 until LoadImage has hashed some data or a path.
        /// </summary>
        public int GetShapeHashValue()
        {
            return this._shapeHashValue;
        }

        /// <summary>
        /// Renders the shape to a 96-DPI PNG in a new MemoryStream that the caller owns, positioned
        /// at its end. Returns null when either side of the bounds in dots is under 4 or over
        /// 10000, or when the entity is neither raster nor vector.
        /// </summary>
        public MemoryStream SaveImageShapeToPNGMemoryStream(double desiredwidth, double desiredheight)
        {
            double X_DEST = this.BoundsInDots.Left;
            double Y_DEST = this.BoundsInDots.Top;

            double WIDTH_SRC = this.BoundsInDots.Width;
            double HEIGHT_SRC = this.BoundsInDots.Height;

            if (WIDTH_SRC < 4 || HEIGHT_SRC < 4 || HEIGHT_SRC > 10000 || WIDTH_SRC > 10000)
            {
                return null;
            }

            // A desired size under 4 on either axis falls back to the shape's own size on both
            // axes.
            if (desiredwidth < 4 || desiredheight < 4)
            {
                desiredwidth = WIDTH_SRC;
                desiredheight = HEIGHT_SRC;
            }

            //change size for zoom image
            double horizontalFactor = desiredwidth / WIDTH_SRC;
            double verticalFactor = desiredheight / HEIGHT_SRC;


            if (PolyPolyLineEntityVectorObject != null)
                PolyPolyLineEntityVectorObject.Resize(horizontalFactor, verticalFactor);
            else if (UdfImage != null)
                UdfImage.Resize(horizontalFactor, verticalFactor);
            else
                return null;


            // Bitmap dimensions are truncated to whole pixels, so a desired width of 400.9 gives
            // 400.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)desiredwidth, (int)desiredheight, 96, 96, PixelFormats.Pbgra32);
            DrawingVisual drawingVisual = new DrawingVisual();

            // Handles are hidden during the render and restored afterwards so they do not appear
            // in the image.
            var oldShowBoundsHandles = ShowBoundsHandles;

            ShowBoundsHandles = false;
            using (var dc = SyranexDrawingContext.Create(drawingVisual.RenderOpen(), SyranexDrawingContext.AutoClose.ClosedManually, SyranexDrawingContext.MonochromizeMode.Enabled, null, null, false))
            {
                // The shift by the pre-resize top-left puts the shape at the bitmap's origin.
                dc.PushTransform(new TranslateTransform(-X_DEST, -Y_DEST));
                this.Draw(dc);
            }
            ShowBoundsHandles = oldShowBoundsHandles;


            bmp.Render(drawingVisual);

            //restore original size for the zoom object
            if (PolyPolyLineEntityVectorObject != null)
                PolyPolyLineEntityVectorObject.Resize(1 / (horizontalFactor), 1 / (verticalFactor));
            else if (UdfImage != null)
                UdfImage.Resize(1 / (horizontalFactor), 1 / (verticalFactor));
            else
                return null;

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            MemoryStream pngbitmapMemStream = new MemoryStream();
            if (pngbitmapMemStream != null)
            {
                encoder.Save(pngbitmapMemStream);
                return pngbitmapMemStream;
            }
            return null;
        }

        /// <summary>
        /// Take the changes made on the label and apply them to the image.
        /// </summary>
        /// <param name="args">The prompt result holding the chosen image</param>
        /// <returns>True if successful and the shape is still available, false if it was cancelled and the shape is removed</returns>
        public bool ApplyImage(PromptForImageEventArgs args)
        {
            // Applies a prompt result: saves the current loaded state, monochrome flag and colour
            // handling, then calls LoadImage. After that it re-reads the possibly replaced entity,
            // sizes and positions new or LockSize rasters, settles monochrome for the label's
            // colour type, scales tiny new vector images, and raises ImageChanged.
            ImageEntity image = UdfImage;
            GroupEntity vectorImage = PolyPolyLineEntityVectorObject;
            EditorSurface drawingSurface = this.GetEditorSurface();

            bool monochromize = false;
            bool wasImageLoaded = false;

            if (image != null)
            {
                wasImageLoaded = image.IsLoaded;
                monochromize = image.MonochormizeImage;

                // A missing MAINTAIN_ASPECT_RATIO_IMAGE key defaults to true; an existing key is
                // written back unchanged.
                if (image.ContainsBooleanPropertyKey("MAINTAIN_ASPECT_RATIO_IMAGE"))
                {
                    this.MaintainImageAspectRatioLoadingIntoBoundingBox = image.GetBoolProperty("MAINTAIN_ASPECT_RATIO_IMAGE");
                }
                else
                {
                    this.MaintainImageAspectRatioLoadingIntoBoundingBox = true;
                }
                // Either recolouring is blocked through PREVENT_RECOLORING, or the prompt's
                // foreground colour is applied; never both.
                if (args.PreventBackgroundColorChanging)
                {
                    this.PreventRecoloring = true;
                }
                else
                {
                    image.ForeColor = args.ForegroundColor;
                }
            }
            else if (vectorImage != null)
            {
                monochromize = vectorImage.MonochormizeImage;
                // A vector group counts as loaded as soon as it has any child.
                if (vectorImage.EntityList.Count > 0)
                    wasImageLoaded = true;
                if (vectorImage.ContainsBooleanPropertyKey("MAINTAIN_ASPECT_RATIO_IMAGE"))
                {
                    this.MaintainImageAspectRatioLoadingIntoBoundingBox = vectorImage.GetBoolProperty("MAINTAIN_ASPECT_RATIO_IMAGE");
                }
                else
                {
                    this.MaintainImageAspectRatioLoadingIntoBoundingBox = true;
                }
                if (args.PreventBackgroundColorChanging)
                {
                    this.PreventRecoloring = true;
                }
                else
                {
                    vectorImage.ForeColor = args.ForegroundColor;
                }
            }

            bool isNewShapeCreated = !wasImageLoaded;

            // Use values of the current image entity.
            // During LoadImage call, IsLoaded flag and Width and Height values (if image is not loaded yet) are set.
            if (!LoadImage(args.ImageData, args.ImagePath, args.IsMetafile, args.IsVectorFile, isNewShapeCreated)) // Bad image, back out
            {
                return CancelImageLoading(args.DeleteEmptyShapeOnCancel, wasImageLoaded);
            }

            // LoadImage may have swapped raster and vector, so both views are fetched again.
            image = UdfImage;
            vectorImage = PolyPolyLineEntityVectorObject;

            if (image != null)
            {
                // Restores the flag saved before loading, since the entity may be a new object.
                image.MonochormizeImage = monochromize;

                bool forceDefaultSize = image.SizeType == SizingType.LockSize;

                // if the image is too small, set it to a usable size
                if ((isNewShapeCreated && (image.Width < 0.05 || image.Height < 0.05)) || forceDefaultSize)
                {
                    // It's a new image, so we need to constrain its position on the label
                    Point newPosition;

                    // Same square default as in OpenForEditImageEntity. The fit below, unlike that
                    // path, uses the sub-label width and height without a portrait swap.
                    if (!image.IsLoaded)
                    {
                        // Default to half of the smaller label dimension
                        double defaultImageSizeInInches = Math.Min(Region.PageProperties.SubLabelWidth, Region.PageProperties.SubLabelHeight) / 2.0;
                        image.Width = image.Height = defaultImageSizeInInches;
                    }
                    else if (image != null)
                    {
                        image.GetBitmapImage();// get information about the size, heigth, dpi etc. of the image this will be used for computing the transform needed for the rotate the image to the label size on which it is.
                        double bitmapImageWidth = image.OriginalBitmapWidth;
                        double bitmapImageHeight = image.OriginalBitmapHeight;
                        // default to actual size
                        image.Width = bitmapImageWidth;
                        image.Height = bitmapImageHeight;

                        if (!forceDefaultSize)
                        {
                            // default to size that fits label
                            //if a drawing surface (a label) is set then resize automatically
                            double destinationLabelWidth = Region.PageProperties.SubLabelWidth;
                            double destinationLabelHeight = Region.PageProperties.SubLabelHeight;
                            var rotationTransform = new RotateTransform(-1 * drawingSurface.LabelViewRotation);
                            Rect labelBoundingRect = new Rect(0, 0, destinationLabelWidth * 96, destinationLabelHeight * 96);
                            labelBoundingRect = rotationTransform.TransformBounds(labelBoundingRect);

                            double imageSizeAfterTransformaton = 0;
                            // Same aspect comparison and half-label fit as in SetDefaultSize; see
                            // the example there.
                            if (labelBoundingRect.Height / labelBoundingRect.Width * bitmapImageWidth > bitmapImageHeight)
                            {
                                imageSizeAfterTransformaton = labelBoundingRect.Width.DotsToInches() / 2;
                                image.Height = imageSizeAfterTransformaton * bitmapImageHeight / bitmapImageWidth;
                                image.Width = imageSizeAfterTransformaton;
                            }
                            else
                            {
                                imageSizeAfterTransformaton = labelBoundingRect.Height.DotsToInches() / 2;
                                image.Width = imageSizeAfterTransformaton * bitmapImageWidth / bitmapImageHeight;
                                image.Height = imageSizeAfterTransformaton;
                            }
                            rotationTransform.CenterX = image.Position.X;
                            rotationTransform.CenterY = image.Position.Y;

                            var rectImg = new Rect(image.Position, new Size(image.Width, image.Height));
                            var rectImgInLabelResolution = rotationTransform.TransformBounds(rectImg);
                            rotationTransform.CenterX = rectImgInLabelResolution.Left + rectImgInLabelResolution.Width / 2;
                            rotationTransform.CenterY = rectImgInLabelResolution.Top + rectImgInLabelResolution.Height / 2;
                            rotationTransform.Angle = -image.Rotation;
                            image.Position = rotationTransform.Transform(image.Position);
                        }
                    }
                    // LockSize images keep the position they got above. Other images are moved by
                    // the ConstrainRectToLabel result, which is used without a null check, so a
                    // handler must set Result.
                    newPosition = image.Position.InchesToDots();

                    if (!forceDefaultSize)
                    {
                        var actualBounds = BoundsInDots;

                        var constrainRectArg = new ConstrainRectToLabelEventArgs(ConstrainRectToLabelEvent, this, actualBounds);
                        RaiseEvent(constrainRectArg);
                        newPosition = constrainRectArg.Result.Transform(newPosition);
                    }

                    image.Position = newPosition.DotsToInches();
                }

                // Monochrome stays on only for printable images on a Monochrome or TwoColor label.
                // The colour type comes from the editor surface, or from the args when there is no
                // surface. Non-printable images always lose it.
                if (image.CanPrint)
                {
                    if (drawingSurface != null)
                    {
                        if (drawingSurface.LabelProperties.ColorType != ColorType.Monochrome && drawingSurface.LabelProperties.ColorType != ColorType.TwoColor)
                            image.MonochormizeImage = false;
                    }
                    else if (args.ColorType != ColorType.Monochrome && args.ColorType != ColorType.TwoColor)
                        image.MonochormizeImage = false;
                }
                else
                {
                    image.MonochormizeImage = false;
                }

                if (image.MonochormizeImage && image.GetColors().ToList().Count == 1) // Only one color that wasn't black/white/red or else we would've printed it
                    image.MonochormizeImage = false;

                // Related copies take the final monochrome setting so they print the same way.
                foreach (var item in ObjectCopiesHelper.GetRelatedEntities(image).OfType<ImageEntity>())
                    item.MonochormizeImage = image.MonochormizeImage;
            }
            else if (vectorImage != null)
            {
                // Restores the saved flag on the vector entity in the same way as for rasters.
                vectorImage.MonochormizeImage = monochromize;

                // a new vector image that is too small is scaled to half of the smaller label dimension
                if (isNewShapeCreated && (vectorImage.Width < 0.05 || vectorImage.Height < 0.05) && !wasImageLoaded)
                {
                    double scaleFactor;
                    // Scales uniformly so the group's size along the smaller sub-label dimension
                    // becomes half of it. For a 2 by 3 sub-label and a group 0.02 wide, the factor
                    // is 1/0.02 = 50, which makes it 1 inch wide.
                    if (Region.PageProperties.SubLabelWidth < Region.PageProperties.SubLabelHeight)
                    {
                        scaleFactor = Region.PageProperties.SubLabelWidth / 2.0 / vectorImage.Width;
                        vectorImage.Resize(scaleFactor, scaleFactor);
                    }
                    else
                    {
                        scaleFactor = Region.PageProperties.SubLabelHeight / 2.0 / vectorImage.Height;
                        vectorImage.Resize(scaleFactor, scaleFactor);
                    }
                }
            }

            // Raised after both branches, so listeners see the final size and position.
            var imageChangedArgument = new ImageChangedEventArgs(Label.ImageChangedEvent, this, args.ImagePath, this);
            RaiseEvent(imageChangedArgument);

            return IsOpenForEditing;
        }

        /// <summary>
        /// Rebuilds the entity from vector data through the XAML/WMF converter and swaps it in. The
        /// bool parameters shadow the like-named properties; LoadImage passes those properties'
        /// values.
        /// </summary>
        private void ReloadVectorImage(byte[] imageData, string imagePath, bool CenterImageInBoundingBox, bool isNewShapeCreated, bool MaintainImageAspectRatioLoadingIntoBoundingBox)
        {
            this._shapeImageData = imageData;

            // The converter receives the current bounds, so a zero size is replaced with 0.01 by
            // 0.01.
            if (LabelEntity.Width == 0 || LabelEntity.Height == 0)
            {
                LabelEntity.SetBounds(new Rect(LabelEntity.Position, new Size(0.01, 0.01)));
            }

            Rect shapeBounds = new Rect(LabelEntity.Position, new Size(LabelEntity.Width, LabelEntity.Height));

            var newImageLabelColor = LabelEntity.ForeColor;
            // Transparent asks the converter to keep the file's own colours.
            if (this.KeepOriginalColor)
                newImageLabelColor = Colors.Transparent;
            var newImageLabelEntity = Wmf2UdfConvertor.GetUdfEntityFromXamlPath(imageData, imagePath, newImageLabelColor, ToolBase.CurrentLabel.LabelColor, shapeBounds, CenterImageInBoundingBox, MaintainImageAspectRatioLoadingIntoBoundingBox, false);

            newImageLabelEntity.ParentRegion = LabelEntity.ParentRegion;
            // The old entity takes the converted position before the swap, so the position is
            // consistent while ReplaceLabelEntity runs.
            LabelEntity.Position = newImageLabelEntity.Position;
            newImageLabelEntity.Name = LabelEntity.Name;
            newImageLabelEntity.ShapeTypeId = new Guid("006A4243-C44E-47D3-86E4-690ADD99A87E");
            newImageLabelEntity.TemplateObjectId = LabelEntity.TemplateObjectId;
            if (this.KeepOriginalColor)
            {
                // Requires at least one converted child; its colours become the entity's colours.
                this.LabelEntity.ForeColor = newImageLabelEntity.EntityList[0].ForeColor;
                this.LabelEntity.BackColor = newImageLabelEntity.EntityList[0].BackColor;
            }
            ReplaceLabelEntity(newImageLabelEntity, isNewShapeCreated);

            // Clearing the error state and storing ImagePath happen after the swap, so they land
            // on the entity the shape now holds.
            newImageLabelEntity.RemoveIsDynamicallyGeneratedImageInErrorState();
            newImageLabelEntity.SetProperty("ImagePath", imagePath);
        }

        /// <summary>
        /// Swaps the shape's entity inside one change block. It may move OwnerLabelNumber to the
        /// lowest label the old entity appears on, optionally records the old entity for undo, and
        /// reselects the new entity on that label.
        /// </summary>
        private void ReplaceLabelEntity(EntityBase newLabelEntity, bool isNewShapeCreated)
        {

            using (ToolBase.CurrentLabel.EditorSurfaceProperties.DeclareChangeBlock())
            {
                EntityBase oldLabelEntity = LabelEntity;
                // Get the label to which it belongs and its position and nbr of counts
                int contentCount = oldLabelEntity.Contents.Count();

                LabelContent firstContent = null;
                // Finds the content with the lowest LabelNumber; it stays null only when there are
                // no contents, which the count check below rules out before use.
                foreach (LabelContent lc in oldLabelEntity.Contents)
                {
                    if (firstContent != null && firstContent.LabelNumber > lc.LabelNumber)
                        firstContent = lc;
                    else if (firstContent == null)
                        firstContent = lc;
                }


                // Only entities shared across several labels move the owner, and only downward.
                // Contents on labels 3, 5 and 7 with owner 5 give owner 3.
                if (contentCount > 1)
                {
                    if (firstContent.LabelNumber < OwnerLabelNumber)
                        OwnerLabelNumber = firstContent.LabelNumber;
                }

                // For a new shape, the old entity is recorded as a DeleteSelectionHistoryItem
                // before it is replaced.
                if (isNewShapeCreated)
                    this.RaisePushHistoryItemEvent(new DeleteSelectionHistoryItem(LabelEntity, Region, OwnerLabelNumber, null, null, true));


                // Calls the single-argument overload, which takes care of the actual swap.
                ReplaceLabelEntity(newLabelEntity);

                var drawingSurface = GetEditorSurface();
                if (drawingSurface != null)
                {
                    // Selection is reset on the owner label so only the new entity is selected,
                    // and listeners are then notified.
                    drawingSurface.SelectionManager.DeselectAllEntitiesOnLabel(OwnerLabelNumber, Region);

                    drawingSurface.SelectionManager.SelectLabelEntity(newLabelEntity, OwnerLabelNumber, Region);

                    drawingSurface.OnSelectionChanged();
                }
            }
        }

        /// <summary>
        /// Handles closing the editing on the image during image load, returns whether or not the image should still be opened for editing
        /// </summary>
        /// <param name="deleteEmptyShapeOnCancel">If an image had not been loaded, true will delete the empty image shape</param>
        /// <param name="imageLoaded">If the image has been loaded, false to delete the existing image shape</param>
        /// <returns>True if the image shape is still open for editing, false if it has been cancelled</returns>
        private bool CancelImageLoading(bool deleteEmptyShapeOnCancel, bool imageLoaded)
        {
            // Three outcomes. If deletion is requested and nothing was loaded, editing closes and
            // the shape is removed from the label. Otherwise, if something was loaded or the shape
            // is not empty, editing closes and the shape is redrawn with its handles. In the
            // remaining case (no deletion requested, nothing loaded, empty shape) nothing changes
            // and the shape stays open.
            if (deleteEmptyShapeOnCancel && !imageLoaded)
            {
                CloseEditing();
                // Removal is requested through the RemoveShapeFromLabel routed event, which
                // bubbles up to whatever owns the shape.
                this.RaiseEvent(new RoutedEventArgs(ShapeBase.RemoveShapeFromLabelEvent, this));
            }
            else if (imageLoaded || !IsEmpty)
            {
                CloseEditing();
                Draw();
                MoveAndDrawHandles();
            }

            // The caller returns this value, which reflects whichever branch ran.
            return IsOpenForEditing;
        }
        #endregion Private Methods
    }
}
