/*
 * Draws a print preview of one label as a WPF control and fits the part's orientation to the
 * chosen display mode. Setting Size stores the given size as is or swapped, sets DisplaySize and
 * the control's size, and rebuilds the render transform. In the opposite mode that transform turns
 * the control by -90 degrees. Changing DisplayMode recovers the size first given and sets it
 * again. Rendering fills the background, draws the part's zones and then hands each label entity
 * to the renderer for its type.
 */
using System;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using LabelZoneInfo = PrintEngine.LabelPartsDB.LabelZoneInfo;
using ZoneShape = PrintEngine.LabelPartsDB.ZoneShape;
using TORVOVO.Common.Components;
using PrintEngine.Renderers;
using PrintEngine.Common.Framework.Renderers;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Content, design file and output part info are fixed by the constructor, but Size is not set
    /// there: it stays 0 x 0, and OnRender draws nothing until a caller assigns it.
    /// </summary>
    public class PrintPreviewItem : System.Windows.Controls.UserControl
    {
        private System.Windows.Media.RotateTransform _rotateTransform;
        private System.Windows.Media.TranslateTransform _translateTransform;
        private PreviewControlDisplayMode _displayMode;
        
        public LabelDesignFile LabelDesignFile { get; private set; }

        /// <summary>
        /// Dereferences LabelDesignFile, so nothing that reads it may run before the constructor
        /// has assigned the design file.
        /// </summary>
        public LabelOutputOrientation Orientation 
        { 
            get
            {
                return LabelDesignFile.PartInfo.OutputOrientation;
            }
        }

        /// <summary>
        /// Set from outside and read by the panel when it places the item in its group: Y counts
        /// from the group top for a portrait part on continuous output, and otherwise from the
        /// group bottom.
        /// </summary>
        public System.Windows.Point OffsetInGroup { get; set; }

        /// <summary>
        /// this is the size property used in the canvas
        /// </summary>
        private System.Windows.Size _size;
        /// <summary>
        /// In the opposite mode the given size is kept, otherwise its width and height are swapped;
        /// DisplaySize copies the stored size except for a landscape part outside Portrait mode,
        /// which gets the given size swapped. Example: given 200 x 100, a landscape part in
        /// Landscape mode stores 200 x 100 with DisplaySize 100 x 200, the footprint after the -90
        /// degree turn; a portrait part in Landscape mode gets 100 x 200 for both.
        /// </summary>
        public System.Windows.Size Size
        {
            get
            {
                return _size;
            }
            set
            {
                if (IsOppositeModeDisplay)
                {
                    _size = new System.Windows.Size(value.Width, value.Height);
                    DisplaySize = _size;
                    if (Orientation == LabelOutputOrientation.Landscape && this.DisplayMode != PreviewControlDisplayMode.Portrait)
                    {
                        DisplaySize = new System.Windows.Size(value.Height, value.Width);
                    }

                    Width = Size.Width;
                    Height = Size.Height;
                }
                else
                {
                    _size = new System.Windows.Size(value.Height, value.Width);
                    DisplaySize = _size;

                    if (Orientation == LabelOutputOrientation.Landscape && this.DisplayMode != PreviewControlDisplayMode.Portrait)
                    {
                        DisplaySize = new System.Windows.Size(value.Width, value.Height);
                    }

                    Width = Size.Width;
                    Height = Size.Height;
                }

                SetTransforms();
            }
        }
        /// <summary>
        /// Used by the panel for visibility tests and to stack items within a group, so it must
        /// match what is seen on screen.
        /// </summary>
        public System.Windows.Size DisplaySize { get; private set; }
         /// <summary>
        /// this is the content drawn on the label.
        /// </summary>
        public LabelContent LabelContent { get; private set; }
        /// <summary>
        /// Background for label.
        /// </summary>
        public System.Windows.Media.Color BackColor { get; private set; }
        /// <summary>
        /// Part Information for actual stock.
        /// </summary>
        public LabelPartInfo OutputPartInfo { get; private set; }
        public System.Guid GroupID { get; private set; }
        public double MinLabelLength { get; private set; }
        public double MaxLabelLength { get; private set; }
        /// <summary>
        /// Shift applied to zones and entities in OnRender, with X and Y swapped outside the
        /// opposite mode; the panel also reads the last item's X when it chooses a group's layout.
        /// </summary>
        public System.Windows.Point ContentOffset { get; private set; }

        public PreviewControlDisplayMode DisplayMode
        {
            get
            {
                return _displayMode;
            }
            set
            {
                // Evaluated under the old mode to undo that mode's swap: a stored 100 x 200 that
                // was swapped from a given 200 x 100 yields 200 x 100 again.
                System.Windows.Size givenSize = IsOppositeModeDisplay ? Size : new System.Windows.Size(Size.Height, Size.Width);
                _displayMode = value;
                // Assigning the size as first given reruns the setter for the new mode, so the
                // stored value is swapped only once for the current mode.
                Size = givenSize;
                SetTransforms();
            }
        }

        /// <summary>
        /// True for a landscape part shown in any mode but Portrait and for a portrait part shown
        /// in Portrait mode; only then is the size kept as given and the control turned -90
        /// degrees.
        /// </summary>
        public bool IsOppositeModeDisplay 
        {
            get 
            {
                return ((Orientation == LabelOutputOrientation.Landscape && DisplayMode != PreviewControlDisplayMode.Portrait)
                    ||
                        (Orientation == LabelOutputOrientation.Portrait && DisplayMode == PreviewControlDisplayMode.Portrait));
            }
        }
        
        public PrintPreviewItem(LabelContent content, LabelDesignFile labelDesignFile, LabelPartInfo outputPartInfo, System.Windows.Media.Color backColor, Guid groupId) :
            this(content, labelDesignFile, outputPartInfo, backColor, groupId, new System.Windows.Point(0, 0))
        { }

        private System.Windows.Media.Pen _outlinePen = new System.Windows.Media.Pen(System.Windows.Media.Brushes.Gray, 1.0);
        public PrintPreviewItem(LabelContent content, LabelDesignFile labelDesignFile, LabelPartInfo outputPartInfo, System.Windows.Media.Color backColor, Guid groupId, System.Windows.Point contentOffset)
        {
            // Sets the field, not the property: the DisplayMode setter reads Orientation, which
            // dereferences LabelDesignFile before it is assigned below, and it would also reassign
            // Size.
            _displayMode = PreviewControlDisplayMode.Landscape;

            LabelContent = content;
            LabelDesignFile = labelDesignFile;
            OutputPartInfo = outputPartInfo;
            BackColor = backColor;
            GroupID = groupId;
            ContentOffset = contentOffset;            
        }
             
        protected override void OnRender(System.Windows.Media.DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            using (var syranexDrawingContext = SyranexDrawingContext.Create(drawingContext, SyranexDrawingContext.AutoClose.Both, SyranexDrawingContext.MonochromizeMode.MonochromePreview, null, null, false))
            {
                OnRender(syranexDrawingContext);
            }
        }

        protected void OnRender(SyranexDrawingContext drawingContext)
        {
            // Drawing stops here when there is no content or part info, or when both dimensions
            // are zero, which is the state until Size is first set.
            if (LabelContent == null || LabelDesignFile.PartInfo == null || (Size.Width == 0 && Size.Height == 0))
                return;

            System.Windows.Media.SolidColorBrush labelBackground;            
            // Outside the opposite mode Size and DisplaySize are equal; in the opposite mode the
            // rectangle takes the unrotated Size, and the control's render transform turns it.
            System.Windows.Rect backgroundRectangle = new System.Windows.Rect(new System.Windows.Point(0, 0), this.IsOppositeModeDisplay ? Size : DisplaySize);

            // With zones, the base is gray and label zones are painted over it in BackColor;
            // without zones, the whole label takes BackColor.
            if (LabelDesignFile.PartInfo.Zones.Count > 0)
                labelBackground = System.Windows.Media.Brushes.Gray;
            else
                labelBackground = new System.Windows.Media.SolidColorBrush(BackColor);
            labelBackground.Freeze();
            
            drawingContext.DrawRectangle(labelBackground, _outlinePen, backgroundRectangle);

            // In the mode (portrait or landscape) that differs from the part orientation
            // the X and Y of the content offset are swapped for the translation
            double xTranslation = this.IsOppositeModeDisplay ? ContentOffset.X : ContentOffset.Y;
            double yTranslation = this.IsOppositeModeDisplay ? ContentOffset.Y : ContentOffset.X;
            // One translation covers both the zones and the entities, and the last Pop in this
            // method removes it.
            drawingContext.PushTransform(new TranslateTransform(xTranslation, yTranslation));
                
            foreach (LabelZoneInfo zoneInfo in LabelDesignFile.PartInfo.Zones)
            {
                if (zoneInfo.ZoneType == ZoneType.Label)
                    labelBackground = new System.Windows.Media.SolidColorBrush(BackColor);
                else
                    labelBackground = System.Windows.Media.Brushes.Gray;

                System.Windows.Rect zoneRectangle = new System.Windows.Rect();

                zoneRectangle.Height = (zoneInfo.Height).PartDimensionInInches().InchesToDots();
                zoneRectangle.Width = (zoneInfo.Width).PartDimensionInInches().InchesToDots();
                zoneRectangle.X = (zoneInfo.OffsetX).PartDimensionInInches().InchesToDots();
                zoneRectangle.Y = (zoneInfo.OffsetY).PartDimensionInInches().InchesToDots();

                // A portrait part outside Portrait mode has each zone turned 90 degrees about the
                // origin and moved right by Size.Width. Example: a zone at (10, 20) sized 30 x 40
                // has rotated bounds at (-60, 10) sized 40 x 30, and with Size.Width 100 it lands
                // at (40, 10).
                if (this.DisplayMode != PreviewControlDisplayMode.Portrait && this.Orientation == LabelOutputOrientation.Portrait)
                {
                    RotateTransform rotateTransform = new RotateTransform(90);
                    zoneRectangle = rotateTransform.TransformBounds(zoneRectangle);
                    zoneRectangle.X =  zoneRectangle.X + this.Size.Width;
                }

                if (zoneInfo.Shape == ZoneShape.Ellipse)
                {   
                    // Ellipses use the raw zone values, swapped outside the opposite mode. A portrait
                    // part in landscape mode takes its center from the rotated zoneRectangle. The
                    // center is the offset plus half the size, and the radii are half the width and height.
                    int x = this.IsOppositeModeDisplay ? zoneInfo.OffsetX : zoneInfo.OffsetY;
                    int y = this.IsOppositeModeDisplay ? zoneInfo.OffsetY : zoneInfo.OffsetX;
                    int width = this.IsOppositeModeDisplay ? zoneInfo.Width : zoneInfo.Height;
                    int height = this.IsOppositeModeDisplay ? zoneInfo.Height : zoneInfo.Width;
                    System.Windows.Point p = new System.Windows.Point((width / 2 + x).PartDimensionInInches().InchesToDots(), (height / 2 + y).PartDimensionInInches().InchesToDots());
                    if (this.DisplayMode != PreviewControlDisplayMode.Portrait && this.Orientation == LabelOutputOrientation.Portrait)
                        p = new System.Windows.Point(zoneRectangle.X + zoneRectangle.Width / 2, zoneRectangle.Y + zoneRectangle.Height / 2);
                    // A default Pen has no brush, so zone shapes are filled without an outline.
                    drawingContext.DrawEllipse(labelBackground, new System.Windows.Media.Pen(), p, width.PartDimensionInInches().InchesToDots() / 2, height.PartDimensionInInches().InchesToDots() / 2);
                }
                else if (zoneInfo.Shape == ZoneShape.Rectangle)
                {
                    drawingContext.DrawRectangle(labelBackground, new System.Windows.Media.Pen(), zoneRectangle);
                }
                else // it's a rounded rectangle
                {
                    drawingContext.DrawRoundedRectangle(labelBackground,
                                                          new System.Windows.Media.Pen(),
                                                          zoneRectangle,
                                                          zoneInfo.CornerRadius.PartDimensionInInches().InchesToDots(),
                                                          zoneInfo.CornerRadius.PartDimensionInInches().InchesToDots());
                }

            }

            // Each entity is drawn in Official mode by the renderer looked up by its TypeId; a
            // zone container first has its own child entities drawn and is then drawn itself like
            // any other entity.
            foreach (EntityBase e in LabelContent.LabelEntities)
            {
                ZoneContainerEntity zoneContainerEntity = e as ZoneContainerEntity;
                if (zoneContainerEntity != null)
                {
                    bool isLocalRotationApplied = false;
                    // The local transform is pushed only for a non-zero rotation, and the flag
                    // makes the matching Pop run only in that case, keeping the push and pop
                    // counts balanced.
                    if (zoneContainerEntity.Rotation != 0.0)
                    {
                        // The pivot is the center of the zone bounds scaled by 96 and shifted by
                        // the container's Position. Example: bounds (1, 2, 3, 4) and Position (10,
                        // 5) give a start of (106, 197) and a pivot of (250, 389).
                        double zoneBoundsX = zoneContainerEntity.ZoneBounds.X * 96;
                        double zoneBoundsY = zoneContainerEntity.ZoneBounds.Y * 96;
                        double zoneBoundsWidth = zoneContainerEntity.ZoneBounds.Width * 96;
                        double zoneBoundsHeight = zoneContainerEntity.ZoneBounds.Height * 96;

                        double zoneStartX = zoneBoundsX + zoneContainerEntity.Position.X;
                        double zoneStartY = zoneBoundsY + zoneContainerEntity.Position.Y;

                        double originX = zoneStartX + zoneBoundsWidth / 2;
                        double originY = zoneStartY + zoneBoundsHeight / 2;

                        if (zoneContainerEntity.Rotation == 180)
                        {
                            // Scaling by -1 on both axes about the pivot has the same result as a
                            // 180 degree turn about it.
                            ScaleTransform localRotateTransform = new ScaleTransform(-1, -1, originX, originY);
                            drawingContext.PushTransform(localRotateTransform);
                        }
                        else
                        {
                            RotateTransform localRotateTransform = new RotateTransform(zoneContainerEntity.Rotation, originX, originY);
                            drawingContext.PushTransform(localRotateTransform);
                        }

                        isLocalRotationApplied = true;
                    }

                    foreach (EntityBase ze in zoneContainerEntity.LabelEntities)
                    {
                            RendererFactory.GetRenderer(ze.TypeId).Render(drawingContext, ze, DrawMode.Official);
                    }

                    if (isLocalRotationApplied)
                    {
                        drawingContext.Pop();
                    }
                }                    
                
                // Runs after that Pop, so the container entity itself is drawn without its local
                // rotation.
                RendererFactory.GetRenderer(e.TypeId).Render(drawingContext, e, DrawMode.Official);

            }

            drawingContext.Pop();
            
        }        

        /// <summary>
        /// Builds a new rotate-then-translate group on each call. In the opposite mode, the -90
        /// degree turn maps (x, y) to (y, -x) and lifts the content above the top edge, and moving
        /// it down by Size.Width brings it back. A 200 x 100 control then shows 100 wide and 200
        /// tall. In any other mode, both transforms leave the control unchanged.
        /// </summary>
        private void SetTransforms()
        {
            System.Windows.Media.TransformGroup transformGroup = new System.Windows.Media.TransformGroup();
            _rotateTransform = new System.Windows.Media.RotateTransform();
            _translateTransform = new System.Windows.Media.TranslateTransform();
            transformGroup.Children.Add(_rotateTransform);
            transformGroup.Children.Add(_translateTransform);
            if (this.IsOppositeModeDisplay)
            {
                _rotateTransform.Angle = -90;                
                _translateTransform.Y = this.Size.Width;
            }
            else
            {
                _rotateTransform.Angle = 0;                               
            }
            // A render transform does not change layout, so the panel still arranges the control
            // by its unrotated Size.
            this.RenderTransform = transformGroup;
        }
    }
}
