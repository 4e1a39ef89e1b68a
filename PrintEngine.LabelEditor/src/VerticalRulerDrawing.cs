using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// A construct to be embedded into a VerticalRuler that stores all the visuals and actions
    /// that are needed to display the ruler itself.  This is done in this way for reasons of
    /// perforamnce during the zooming of the ruler.  Since the VerticalRulerDrawing (myruler.RealRuler)
    /// just contains a few calculations and drawing visuals, it is extremely fast to reconstruct it
    /// with the new zoom values so that it can be redrawn.
    /// </summary>
    public class VerticalRulerDrawing : FrameworkElement
    {
        /// <summary>
        /// The type of the container to embed this element into.
        /// </summary>
        public VerticalRuler VerticalRuler => VisualParent as VerticalRuler;

        /// <summary>
        /// Conversion between 1 mm and 1/96 in (1:3.78)
        /// </summary>
        private const double mmHeight = 3.7795275590551185;

        /// <summary>
        /// Proxy for the rulers zoom factor
        /// </summary>
        protected int ZoomFactor => VerticalRuler != null ? VerticalRuler.ZoomFactor : 100;

        /// <summary>
        /// Proxy for the vertical scrollbar offset position
        /// </summary>
        protected double VerticalScrollOffset
        {
            get
            {
                if (VerticalRuler != null && VerticalRuler.LabelSurface != null && VerticalRuler.LabelSurface.EditorSurfaceProperties != null)
                {
                    return VerticalRuler.LabelSurface.EditorSurfaceProperties.VerticalOffset;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Proxy for the current ruler units
        /// </summary>
        protected RulerUnit Unit => VerticalRuler != null ? VerticalRuler.Unit : RulerUnit.Inch;

        /// <summary>
        /// The height of the current media.
        /// </summary>
        protected double PartHeight
        {
            get
            {
                if (VerticalRuler != null && VerticalRuler.PartInfo != null)
                {
                    return (VerticalRuler.PartInfo.OutputOrientation == LabelOutputOrientation.LongSideFirst) ? VerticalRuler.PartInfo.Height / 10000.0 : VerticalRuler.PartInfo.Width / 10000.0;
                }

                return 1.0;
            }
        }

        /// <summary>
        /// The amount to move the ruler down on the surface visually.
        /// </summary>
        public double LabelSurfaceTopOffset { get; set; } = 0;

        /// <summary>
        /// The height of the part (or two parts in case of double-sided), in inches.
        /// </summary>
        protected double RulerHeight
        {
            get
            {
                if (VerticalRuler != null && VerticalRuler.PartInfo != null && VerticalRuler.PartInfo.IsDoubleSided)
                {
                    return PartHeight * 2.0;
                }

                return PartHeight;
            }
        }

        /// <summary>
        /// Returns the scale factor for
        /// zoom value.
        /// </summary>
        private double ScaleFactor => ZoomFactor > 0 ? (100.0 / ZoomFactor) : 1.0;

        /// <summary>
        /// Render ruler.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Drawing coordinates are scaled by ScaleFactor so that, after the container's zoom is
            // applied, pens and text keep their screen size; at ZoomFactor 200 the factor is 0.5,
            // so a 1.0 pen becomes 0.5.
            base.OnRender(drawingContext);

            // The amount to increment tick marks by.
            double increment = 0;

            // Ruler marks should be 1/96 of an inch. (0.26 millimeters)
            double penSize = 1.0 * this.ScaleFactor;
            // The pen width is multiplied by ScaleFactor, so tick lines stay one
            // device-independent pixel wide at any zoom.
            Pen dotPen = new Pen(Brushes.Black, penSize);


            double labelSurfaceActualHeight = 0;
            // Size of the scroll area above the top edge of the label.
            double topScrollOffset = 0d;
            // Offset of the bottom edge of the viewable area.
            double bottomScrollOffset = 0d;

            // OnRender reads VerticalRuler without a null check, so it expects this element to
            // already sit inside a VerticalRuler when it renders.
            if (this.VerticalRuler.LabelSurface != null && this.VerticalRuler.LabelSurface.EditorSurfaceProperties != null)
            {
                labelSurfaceActualHeight = this.VerticalRuler.LabelSurface.ActualHeight;
                topScrollOffset = this.VerticalRuler.LabelSurface.EditorSurfaceProperties.VerticalOffset * this.ScaleFactor;
                // The bottom bound adds one extra inch (96 dots) to the viewport height, so the
                // tick for the partly visible last inch is still drawn.
                bottomScrollOffset = topScrollOffset + (this.VerticalRuler.LabelSurface.EditorSurfaceProperties.ViewportHeight + 96.0) * this.ScaleFactor;
            }

            if (this.VerticalRuler.LabelSurface != null && this.VerticalRuler.LabelSurface.EditorSurfaceProperties != null)
            {
                // At 90 or 270 degrees of view rotation the surface lies on its side, so its width
                // is the extent along this ruler.
                if (this.VerticalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation != 0 &&
                    this.VerticalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation != 180 )
                {
                    labelSurfaceActualHeight = this.VerticalRuler.LabelSurface.ActualWidth;
                }
            }

            // Since we are using dots in a vertical direction then we want the largest of either:
            //  - the height of the ruler (which is the page height in the media info * the dpi)
            //  - the maximum number of dots we will have to show, which could be larger than the page height.
            //  - the label surface actual height which is large.
            double rulerHeightInDotsPlusMargins = Math.Max(Math.Max(this.ActualHeight * this.ScaleFactor, this.RulerHeight * 96.0), labelSurfaceActualHeight);

            //When the label surface is shinked that top scroll offset will be normal (no reference for bottom coordinate it will also be normal).
            //When scrolled down offset will be normal.
            //When scrolled up offset will become -ve (will be normal if scroll down to edge).
            //When top offset is less than 96 dpi that mean this is +ve and already scrolled down so removing margins.
            //When topscroll offset is more than 96 this will be -ve for sure and calculation will be normal.
            if (topScrollOffset < 96.0)
            {
                // Offsets under one inch snap to zero, and larger ones drop one inch, which
                // matches the 96-dot margin added to the height below. For example, an offset of
                // 250 becomes 154 and an offset of 80 becomes 0.
                topScrollOffset = 0;
            }
            else if (topScrollOffset >= 96.0)
            {
                topScrollOffset -= 96.0;
            }

            // This is a one-inch margin of 96 dots, so the ruler runs past the end of the part.
            rulerHeightInDotsPlusMargins += 96.0;

            //Calculate the number of markers to draw on the ruler.
            double topMostViewableinInchesFromOffsets = topScrollOffset.DotsToInches();
            double bottomMostViewableinInchesFromOffsets = bottomScrollOffset.DotsToInches();

            //Recalibrate the rulerHeight to calculate the correct last marker number.
            double totalHeightPlusTopMargin = rulerHeightInDotsPlusMargins + this.LabelSurfaceTopOffset;
            double RulerWidth = this.ActualWidth * this.ScaleFactor;

            //This is required for repositioning of ruler loaction when scroll.
            drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, (RulerWidth), rulerHeightInDotsPlusMargins));

            //This will only draw the unprintable area on the ruler
            if (this.VerticalRuler.PartInfo != null && this.VerticalRuler.LabelSurface != null && this.VerticalRuler.LabelSurface.EditorSurfaceProperties.ShowUnprintableMargins)
            {
                // The shaded band starts where the label ends (labelHeight) and its length is
                // whatever of the total ruler height the label leaves over.
                double unprintableStartOffset;
                double labelHeight;

                //On Continuous
                if (((this.VerticalRuler.PartInfo.OutputOrientation == LabelOutputOrientation.LongSideFirst && (this.VerticalRuler.PartInfo.Rotation == 90 || this.VerticalRuler.PartInfo.Rotation == 270)) ||
                    (this.VerticalRuler.PartInfo.OutputOrientation == LabelOutputOrientation.ShortSideFirst && (this.VerticalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation == 90 || this.VerticalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation == 270))) ||
                    ((this.VerticalRuler.PartInfo.OutputOrientation == LabelOutputOrientation.LongSideFirst && (this.VerticalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation == 0 || this.VerticalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation == 180))))
                {
                    // An auto-sized continuous label uses its computed length instead of the fixed
                    // page length, so the shading follows the content.
                    if (this.VerticalRuler.AutosizeLabel && this.VerticalRuler.PartInfo.IsContinuous)
                    {
                        unprintableStartOffset = totalHeightPlusTopMargin - this.VerticalRuler.LabelSurface.AutoSizeCalculatedLength;
                        labelHeight = (this.VerticalRuler.LabelSurface.AutoSizeCalculatedLength + LabelSurfaceTopOffset);
                    }
                    else
                    {
                        unprintableStartOffset = totalHeightPlusTopMargin - this.VerticalRuler.LabelSurface.PartInfo.LabelPageLength.InchesToDots();
                        labelHeight = (this.VerticalRuler.LabelSurface.PartInfo.LabelPageLength.InchesToDots() + LabelSurfaceTopOffset);
                    }
                }
                //Die cut
                else
                {
                    //Calculating the required print position.
                    unprintableStartOffset = totalHeightPlusTopMargin - this.VerticalRuler.LabelSurface.PartInfo.LabelPageWidth.InchesToDots();
                    // In the die-cut branch, labelHeight includes LabelSurfaceTopOffset, like
                    // the other branches.
                    labelHeight = (this.VerticalRuler.LabelSurface.PartInfo.LabelPageWidth.InchesToDots() + LabelSurfaceTopOffset);
                }

                // The length is clamped at zero, because Rect rejects a negative height when the
                // label is longer than the ruler.
                unprintableStartOffset = (unprintableStartOffset >= 0) ? unprintableStartOffset : 0;
                SolidColorBrush unprintableBrush = new SolidColorBrush(Color.FromArgb(255, 149, 149, 149));
                //Drawing only required area.
                drawingContext.DrawRectangle(unprintableBrush, null, new Rect(0, labelHeight, RulerWidth, unprintableStartOffset));
            }

            // The top most viewable in mm.
            double topMostViewableinMM = (Math.Round(topMostViewableinInchesFromOffsets.InchesToMM() / 10.0)) * 10;

            // The bottom most viable in mm.
            double bottomMostViewableinMM = Math.Ceiling(bottomMostViewableinInchesFromOffsets.InchesToMM());

            if (this.Unit == RulerUnit.Inch)
            {
                // The loop runs from the floor of the top inch to the ceiling of the bottom inch.
                // For example, a view from 1.3 to 4.2 inches draws inches 1 through 4.
                int bottomMostViewableinInches = (int)Math.Ceiling(bottomMostViewableinInchesFromOffsets);

                // Iterate over the number of markers to draw on the ruler and draw them.
                for (int index = (int)Math.Floor(topMostViewableinInchesFromOffsets); index < bottomMostViewableinInches; index++)
                {
                    this.DrawInch(drawingContext, dotPen, index);
                    // After the loop, increment is the bottom of the last drawn inch, and it sets
                    // the height of the outline rectangle.
                    increment = (index + 1) * 96.0;
                }
            }
            else
            {
                // This converts the ruler height from dots to millimetres: 96 dots per inch and
                // 25.4 mm per inch, so 960 dots gives 254 mm.
                double topHeightInMM = rulerHeightInDotsPlusMargins / 96.0 * 25.4;
                // TickEnumerator chooses the spacing and label density from the zoom and from the
                // visible span in millimetres, starting at the top value, which is rounded to a
                // multiple of 10.
                TickEnumerator tickEnumerator = new TickEnumerator(this.ZoomFactor,
                                                                Convert.ToInt32(bottomMostViewableinMM - topMostViewableinMM),
                                                                topMostViewableinMM);

                //Complimenting with the handling of that "minor pixel movement" when scrolling vertically up and down 
                drawingContext.PushGuidelineSet(this.GetGuidelines((double)topMostViewableinMM, (double)bottomMostViewableinMM, tickEnumerator));
                foreach (Tick tick in tickEnumerator)
                {
                    this.DrawMM(drawingContext, dotPen, tick);
                }
                // This pops the guideline set that was pushed before the loop. The pushes and pops
                // must stay paired, or the later outline would snap to these guidelines.
                drawingContext.Pop();
                // mmHeight turns millimetres back into dots: 254 mm times 3.78 is about 960 dots.
                increment = topHeightInMM * VerticalRulerDrawing.mmHeight;
            }

            double height = increment;
            double startYForText = LabelSurfaceTopOffset;
            // The outline starts at LabelSurfaceTopOffset, so it lines up with the tick origin and
            // not with the top of the control.
            drawingContext.DrawRectangle(null, dotPen, new Rect(0, startYForText, RulerWidth, height));
        }

        /// <summary>
        /// This is for avoiding maximum "minor pixel movements" in ruler per DPI sizes.
        /// To get exact value of mm as inch 
        /// e.g. (10 MM).InchesToDot should be 377.95 but round of is 384.88 On handling this movement is lesser.
        /// </summary>
        /// <returns></returns>
        private GuidelineSet GetGuidelines(double topMostViewableinMM, double bottomMostViewableinMM, TickEnumerator tickEnumerator)
        {
            GuidelineSet guidelineSet = new GuidelineSet();
            // It steps by the enumerator's increment, so each guideline lands on a drawn tick. The
            // +0.5 centres a one-pixel line on a device pixel so it is not split across two.
            for (double i = topMostViewableinMM; i < bottomMostViewableinMM; i += tickEnumerator.Increment)
            {
                guidelineSet.GuidelinesY.Add((i * mmHeight) + LabelSurfaceTopOffset + 0.5);
            }
            return guidelineSet;
        }

        /// <summary>
        /// Clip the layout to ensure that it is only showing numbers associated with visible areas on the screen.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // The base result is ignored; only the rectangle built below is used as the clip.
            base.GetLayoutClip(layoutSlotSize);
            double offsetY;
            double height;
            double width;

            if (this.VerticalScrollOffset == 0)
            {
                // When not scrolled, the clip reaches above the top by the width of a "0" label,
                // so the rotated "0" drawn above the origin tick is not cut off.
                double zeroWidth = (this.GetFormattedText("0").Width + this.ScaleFactor) / this.ScaleFactor;
                offsetY = -zeroWidth;
                height = this.RenderSize.Height + zeroWidth;
                width = this.RenderSize.Width;
            }
            else
            {
                offsetY = this.VerticalScrollOffset;
                height = this.RenderSize.Height;
                width = this.RenderSize.Width;
            }

            // The clip is given in the same scaled units as the drawing, so it is multiplied by
            // ScaleFactor like every other coordinate.
            offsetY = offsetY * this.ScaleFactor;
            height = height * this.ScaleFactor;
            width = width * this.ScaleFactor;

            return new RectangleGeometry(new Rect(0, offsetY, width, height));
        }

        /// <summary>
        /// Draws an ruler marker for every inch.
        /// </summary>
        /// <param name="drawingContext">The drawing context to draw on.</param>
        /// <param name="pen">The pen to draw with.</param>
        /// <param name="inch">The inch to draw for.</param>
        private void DrawInch(DrawingContext drawingContext, Pen pen, int inch)
        {
            /* Offsets for various locations of lines on the ruler. */
            double halfWidth = (this.ActualWidth * this.ScaleFactor); // Full line
            // Each fraction of the width is measured back from the right edge, so shorter ticks
            // mark finer divisions: 1/16 spans a fifth of the width, 1/8 a quarter, 1/4 a third,
            // and 1/2 half.
            double eightPercentofWidth = halfWidth - (halfWidth / 5.0); // 1/16, 3/16, 5/16, 7/16, 9/16, 11/16, 13/16, 15/16
            double forthPercentofWidth = halfWidth - (halfWidth / 4.0); // 1/8, 3/8, 5/8, 7/8
            double thirdPercentofWidth = halfWidth - (halfWidth / 3.0); // 1/4, 3/4
            double halfPercentofWidth = halfWidth - (halfWidth / 2.0); // 1/2


            // Each inch is 96 dots and each sixteenth is 6 dots, so the fractional offsets below
            // step by 6.0.
            double lineOffsetY = (inch * 96.0) + LabelSurfaceTopOffset;

            //  This is for constructing any line at pixel boundary 
            double lineOffsetOverBoundaryOneSixteenthOf1Inch = (lineOffsetY + 6.0);
            double lineOffsetOverBoundaryOneEighthOf1Inch = (lineOffsetOverBoundaryOneSixteenthOf1Inch + 6.0);
            double lineOffsetOverBoundaryThreeSixteenthOf1Inch = (lineOffsetOverBoundaryOneEighthOf1Inch + 6.0);
            double lineOffsetOverBoundaryOneQuarterOf1Inch = (lineOffsetOverBoundaryThreeSixteenthOf1Inch + 6.0);
            double lineOffsetOverBoundaryFiveSixteenthOf1Inch = (lineOffsetOverBoundaryOneQuarterOf1Inch + 6.0);
            double lineOffsetOverBoundaryThreeEighthOf1Inch = (lineOffsetOverBoundaryFiveSixteenthOf1Inch + 6.0);
            double lineOffsetOverBoundarySevenSixteenthOf1Inch = (lineOffsetOverBoundaryThreeEighthOf1Inch + 6.0);
            double lineOffsetOverBoundaryHalfOf1Inch = (lineOffsetOverBoundarySevenSixteenthOf1Inch + 6.0);
            double lineOffsetOverBoundaryNineSixteenthOf1Inch = (lineOffsetOverBoundaryHalfOf1Inch + 6.0);
            double lineOffsetOverBoundaryFiveEighthOf1Inch = (lineOffsetOverBoundaryNineSixteenthOf1Inch + 6.0);
            double lineOffsetOverBoundaryElevenSixteenthOf1Inch = (lineOffsetOverBoundaryFiveEighthOf1Inch + 6.0);
            double lineOffsetOverBoundaryThreeQuarterOf1Inch = (lineOffsetOverBoundaryElevenSixteenthOf1Inch + 6.0);
            double lineOffsetOverBoundaryThirteenSixteenthOf1Inch = (lineOffsetOverBoundaryThreeQuarterOf1Inch + 6.0);
            double lineOffsetOverBoundarySevenEighthOf1Inch = (lineOffsetOverBoundaryThirteenSixteenthOf1Inch + 6.0);
            double lineOffsetOverBoundaryFifteenSixteenthOf1Inch = (lineOffsetOverBoundarySevenEighthOf1Inch + 6.0);

            System.Windows.Media.GuidelineSet guidelines = new System.Windows.Media.GuidelineSet();
            //Constructing all the pixel boundaries from which line is to be drawn.
            guidelines.GuidelinesY.Add(lineOffsetY + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryOneSixteenthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryOneEighthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryThreeSixteenthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryOneQuarterOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryFiveSixteenthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryThreeEighthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundarySevenSixteenthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryHalfOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryNineSixteenthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryFiveEighthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryElevenSixteenthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryThreeQuarterOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryThirteenSixteenthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundarySevenEighthOf1Inch + 0.5);
            guidelines.GuidelinesY.Add(lineOffsetOverBoundaryFifteenSixteenthOf1Inch + 0.5);
            // The guidelines snap every sixteenth line to whole pixels. The set must be popped
            // before the label text is drawn.
            drawingContext.PushGuidelineSet(guidelines);

            /* 
             * Draw Horizontal Lines
             */
            // The 0th marker is a full line
            drawingContext.DrawLine(pen, new Point(0, lineOffsetY), new Point(halfWidth, lineOffsetY));

            // Finer ticks appear only as zoom rises: halves from 50, eighths and quarters from 75,
            // and sixteenths from 100. This keeps dense marks from running together.
            if (this.ZoomFactor >= 50)
            {
                // .50 markers is 1/2 of the line width
                drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryHalfOf1Inch), new Point(halfPercentofWidth, lineOffsetOverBoundaryHalfOf1Inch));

                if (this.ZoomFactor >= 75)
                {
                    drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryOneEighthOf1Inch), new Point(forthPercentofWidth, lineOffsetOverBoundaryOneEighthOf1Inch));
                    drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryOneQuarterOf1Inch), new Point(thirdPercentofWidth, lineOffsetOverBoundaryOneQuarterOf1Inch));
                    drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryThreeEighthOf1Inch), new Point(forthPercentofWidth, lineOffsetOverBoundaryThreeEighthOf1Inch));
                    drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryFiveEighthOf1Inch), new Point(forthPercentofWidth, lineOffsetOverBoundaryFiveEighthOf1Inch));
                    drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryThreeQuarterOf1Inch), new Point(thirdPercentofWidth, lineOffsetOverBoundaryThreeQuarterOf1Inch));
                    drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundarySevenEighthOf1Inch), new Point(forthPercentofWidth, lineOffsetOverBoundarySevenEighthOf1Inch));

                    if (this.ZoomFactor >= 100)
                    {
                        //We will not show unwanted line lost to many line on screen not able to interpret each line
                        drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryOneSixteenthOf1Inch), new Point(eightPercentofWidth, lineOffsetOverBoundaryOneSixteenthOf1Inch));
                        drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryThreeSixteenthOf1Inch), new Point(eightPercentofWidth, lineOffsetOverBoundaryThreeSixteenthOf1Inch));
                        drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryFiveSixteenthOf1Inch), new Point(eightPercentofWidth, lineOffsetOverBoundaryFiveSixteenthOf1Inch));
                        drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundarySevenSixteenthOf1Inch), new Point(eightPercentofWidth, lineOffsetOverBoundarySevenSixteenthOf1Inch));
                        drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryNineSixteenthOf1Inch), new Point(eightPercentofWidth, lineOffsetOverBoundaryNineSixteenthOf1Inch));
                        drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryElevenSixteenthOf1Inch), new Point(eightPercentofWidth, lineOffsetOverBoundaryElevenSixteenthOf1Inch));
                        drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryThirteenSixteenthOf1Inch), new Point(eightPercentofWidth, lineOffsetOverBoundaryThirteenSixteenthOf1Inch));
                        drawingContext.DrawLine(pen, new Point(halfWidth, lineOffsetOverBoundaryFifteenSixteenthOf1Inch), new Point(eightPercentofWidth, lineOffsetOverBoundaryFifteenSixteenthOf1Inch));
                    }
                }
            }

            drawingContext.Pop();

            //Preparing text and rotaing it at the end with 90 degree.
            FormattedText desinationText = this.GetFormattedText(inch.ToString(CultureInfo.InvariantCulture));
            double centerX = this.ScaleFactor;
            // The text is rotated -90 degrees about a point just above the tick, so the number
            // reads upward beside its line.
            double centerY = lineOffsetY - this.ScaleFactor;

            //Push the rotate transform with default point and draw rotated text.
            drawingContext.PushTransform(new RotateTransform(-90, centerX, centerY));
            drawingContext.DrawText(desinationText, new Point(centerX, centerY));
            drawingContext.Pop();
        }

        /// <summary>
        /// Draws an ruler marker for every mm.
        /// </summary>
        /// <param name="drawingContext">The drawing context to draw on.</param>
        /// <param name="pen">The pen to draw with.</param>
        /// <param name="tick">The tick to draw.</param>
        private void DrawMM(DrawingContext drawingContext, Pen pen, Tick tick)
        {
            double halfWidth = (this.ActualWidth * this.ScaleFactor);
            // A tick's position is in millimetres and is turned into dots with mmHeight, relative
            // to the same top offset used for inches.
            double lineOffsetY = (tick.Position * mmHeight) + LabelSurfaceTopOffset;
            // TickSize is a fraction of the width; ticks are drawn from the right edge inward.
            double startOfTickMark = (halfWidth * (1.0 - tick.TickSize));
            drawingContext.DrawLine(pen, new Point(startOfTickMark, lineOffsetY), new Point(halfWidth, lineOffsetY));

            if (tick.DisplayText)
            {
                //Preparing text and rotaing it at the end with 90 degree.
                FormattedText desinationText = this.GetFormattedText(tick.Position.ToString(CultureInfo.InvariantCulture));
                double centerX = this.ScaleFactor;
                double centerY = (lineOffsetY) - this.ScaleFactor;

                //Push the rotate transform with default point and draw rotated text.
                drawingContext.PushTransform(new RotateTransform(-90, centerX, centerY));
                drawingContext.DrawText(desinationText, new Point(centerX, centerY));
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Hepler function to build formatted text.
        /// </summary>
        private FormattedText GetFormattedText(string text)
        {
            // The font size is 12, scaled like the pens, so labels keep the same size on screen at
            // any zoom.
            const double fontSize = 12 * 1.0;

            return new FormattedText(text,
                                    CultureInfo.CurrentCulture,
                                    FlowDirection.LeftToRight,
                                    new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                                    fontSize * this.ScaleFactor,
                                    Brushes.Black);
        }

    }
}
