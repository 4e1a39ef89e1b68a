/*
 * Draws the horizontal ruler: a white background, an optional grey band past the label's end, inch
 * or millimetre ticks with numbers, and an outline. Values come from the parent HorizontalRuler
 * and its LabelSurface, read through VisualParent, with defaults when no parent is attached.
 * Positions use 96 units per inch, shifted by LabelSurfaceLeftOffset. Stroke, font and clip sizes
 * are multiplied by ScaleFactor so they follow the zoom. The millimetre path takes tick positions
 * and sizes from TickEnumerator.
 */
using System;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    public class HorizontalRulerDrawing : FrameworkElement
    {
        /// <summary>
        /// Units per millimetre at 96 per inch, that is 96 / 25.4; it converts tick positions in
        /// millimetres to drawing units.
        /// </summary>
        private const double mmWidth = 3.7795275590551185;

        public HorizontalRuler HorizontalRuler
        {
            get { return this.VisualParent as HorizontalRuler; }
        }

        protected int ZoomFactor
        {
            get
            {
                if (this.HorizontalRuler != null)
                {
                    return this.HorizontalRuler.ZoomFactor;
                }
                return 100;
            }
        }

        protected double HorizontalScrollOffset
        {
            get
            {
                if (this.HorizontalRuler != null && this.HorizontalRuler.LabelSurface != null
                        && this.HorizontalRuler.LabelSurface.EditorSurfaceProperties != null)
                {
                    return this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.HorizontalOffset;
                }
                return 0;
            }
        }

        protected RulerUnit Unit
        {
            get
            {
                if (this.HorizontalRuler != null)
                {
                    return this.HorizontalRuler.Unit;
                }
                return RulerUnit.Inch;
            }
        }

        /// <summary>
        /// Part dimension that runs along the ruler: Width in portrait output and Height otherwise,
        /// divided by 10000. OnRender multiplies it by 96, so it is used as inches; without a part
        /// it is 1.
        /// </summary>
        protected double PartWidth
        {
            get
            {
                if (this.HorizontalRuler != null && this.HorizontalRuler.PartInfo != null)
                {
                    if (this.HorizontalRuler.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait)
                    {
                        return this.HorizontalRuler.PartInfo.Width / 10000;
                    }
                    return this.HorizontalRuler.PartInfo.Height / 10000;
                }
                return 1;
            }
        }

        public double LabelSurfaceLeftOffset { get; set; }

        /// <summary>
        /// Inverse of the zoom percentage, with a zero or negative zoom falling back to 1 so there
        /// is no division by zero. Example: zoom 50 gives 2, so a 1 unit stroke is drawn 2 units
        /// thick.
        /// </summary>
        private double ScaleFactor
        {
            get
            {
                // 100% zoom -> 1
                // 69% zoom -> 1.4492753623188404
                if (ZoomFactor > 0)
                {
                    return (100 / (double)ZoomFactor);
                }          
                return 1;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var verticalLineOffset = 0.0;

            var strokeThickness = 1 * this.ScaleFactor;
            var pen = new Pen(Brushes.Black, strokeThickness); ;

            var totalSurfaceWidth = 0.0;
            var horizontalScroll = 0.0;
            var viewportRight = 0.0;

            // Scroll offset and the viewport's right edge are both scaled into drawing units. They
            // stay 0 when no surface is attached, and the ruler then draws from its start.
            if (this.HorizontalRuler.LabelSurface != null && this.HorizontalRuler.LabelSurface.EditorSurfaceProperties != null)
            {
                totalSurfaceWidth = this.HorizontalRuler.LabelSurface.ActualWidth;
                horizontalScroll = this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.HorizontalOffset * ScaleFactor;

                // This intentionally uses a uniform margin width in the calculation of viewport right coordinate
                // even though the margin length may differ depending on the scaling.  The ScaleFactor
                // is accounted for when drawing the tick marks.  Because the horizontalScroll is already scaled,
                // it does not need to be accounted for here.
                viewportRight = horizontalScroll + (this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.ViewportWidth + 96) * ScaleFactor;
            }

            if (this.HorizontalRuler.LabelSurface != null && this.HorizontalRuler.LabelSurface.EditorSurfaceProperties != null)
            {

                // When the view is turned 90 or 270 degrees, the surface's height lies along the
                // ruler and replaces the width.
                if (this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation != 0 &&
                    this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation != 180)
                {
                    totalSurfaceWidth = this.HorizontalRuler.LabelSurface.ActualHeight;
                }
            }

            // The background covers the longest of three lengths: the ruler itself, the part
            // length or the surface. Example: a ruler ActualWidth of 400 at zoom 50 gives 800, a 4
            // inch part gives 384 and a surface of 600 gives 600, so 800 is kept.
            double backgroundWidth = Math.Max(Math.Max(ActualWidth * ScaleFactor, PartWidth * 96), totalSurfaceWidth);

            // One inch of margin sits before the label. Example: a scaled scroll of 250 becomes
            // 154, while any scroll below 96 becomes 0.
            const double margin = 96;
            if (horizontalScroll < margin)
            {
                // The margin is still partly on screen, so the ruler starts at the beginning
                horizontalScroll = 0;
            }
            else if(horizontalScroll >= margin)
            {
                // Adjust 96 pixels back one because that's how the scrolling occurs
                horizontalScroll = horizontalScroll - 96;
            }

            // Adds the margin inch to the background. With 800 from the example above this gives
            // 896, so end starts as 9.33 inches.
            backgroundWidth = backgroundWidth + margin;

            double end = backgroundWidth / 96; // total # of inches this backgrond covers.
            // begin and horizontalValue are the first and last visible positions in inches, and
            // the tick loops draw only between them.
            double begin = PrintEngine.Common.Framework.Extensions.DoubleExtensions.DotsToInches(horizontalScroll);
            double horizontalValue = PrintEngine.Common.Framework.Extensions.DoubleExtensions.DotsToInches(viewportRight);

            double backgroundWidthTotal = backgroundWidth + LabelSurfaceLeftOffset;
            double backgroundHeight = ActualHeight * ScaleFactor;

            drawingContext.DrawRectangle(Brushes.White, null, new Rect(0, 0, backgroundWidthTotal, backgroundHeight));

            double backgroundStart;
            // With ShowUnprintableMargins on, a grey band is drawn from the label's end,
            // verticalLineOffset. The label's length lies along the ruler for landscape output
            // with a part rotation of 90 or 270, landscape output with a view rotation of 0 or
            // 180, or portrait output with a view rotation of 90 or 270. Any other case uses the
            // label's width.
            if (this.HorizontalRuler.PartInfo != null && this.HorizontalRuler.LabelSurface != null && this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.ShowUnprintableMargins)
            {

                if ((this.HorizontalRuler.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape &&
                     (this.HorizontalRuler.PartInfo.Rotation == 90 ||
                      this.HorizontalRuler.PartInfo.Rotation == 270))
                    ||
                    (this.HorizontalRuler.PartInfo.OutputOrientation == LabelOutputOrientation.Landscape &&
                     (this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation == 0 ||
                      this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation == 180)
                     ||
                     (this.HorizontalRuler.PartInfo.OutputOrientation == LabelOutputOrientation.Portrait &&
                      (this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation == 90 ||
                       this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.LabelViewRotation == 270))))
                {
                    // For an autosized continuous label, the end is the calculated length plus the
                    // left offset, raised to at least MinLabelLength inches. Example: a length of
                    // 200, an offset of 20 and a 3 inch minimum give 220, which is raised to 288.
                    if (this.HorizontalRuler.AutosizeLabel && this.HorizontalRuler.PartInfo.IsContinuous)
                    {
                        backgroundStart = backgroundWidthTotal - this.HorizontalRuler.LabelSurface.AutoSizeCalculatedLength;
                        verticalLineOffset = this.HorizontalRuler.LabelSurface.AutoSizeCalculatedLength + this.LabelSurfaceLeftOffset;
                        if (verticalLineOffset < this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.MinLabelLength * 96)
                        {
                            verticalLineOffset = this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.MinLabelLength * 96;
                        }
                    }
                    else
                    {
                        // Otherwise the first label's region is searched for this surface's
                        // contents. When single-label sizing is on and the contents have an
                        // override length, that length divided by 10000 is converted from inches
                        // to units. In every other case the part's page length is used.
                        var labelContent = this.HorizontalRuler.LabelSurface.Labels[0].Region.LabelContents.Find(this.HorizontalRuler.LabelSurface.LabelSurfaceNumber);
                        if (this.HorizontalRuler.LabelSurface.EditorSurfaceProperties.ChangeSingleLabelSize &&
                            labelContent.OverrideLabelLength != null)
                        {
                            backgroundStart = backgroundWidthTotal -
                                              PrintEngine.Common.Framework.Extensions.DoubleExtensions.InchesToDots(labelContent.OverrideLabelLength.Value / 10000);
                            verticalLineOffset =
                                PrintEngine.Common.Framework.Extensions.DoubleExtensions.InchesToDots(labelContent.OverrideLabelLength.Value / 10000) +
                                this.LabelSurfaceLeftOffset;
                        }
                        else
                        {
                            backgroundStart = backgroundWidthTotal - PrintEngine.Common.Framework.Extensions.DoubleExtensions.InchesToDots(this.HorizontalRuler.LabelSurface.PartInfo.LabelPageLength);
                            verticalLineOffset = PrintEngine.Common.Framework.Extensions.DoubleExtensions.InchesToDots(this.HorizontalRuler.LabelSurface.PartInfo.LabelPageLength) + this.LabelSurfaceLeftOffset;
                        }
                    }
                }
                else
                {
                    backgroundStart = backgroundWidthTotal - PrintEngine.Common.Framework.Extensions.DoubleExtensions.InchesToDots(this.HorizontalRuler.PartInfo.LabelPageWidth);
                    verticalLineOffset = PrintEngine.Common.Framework.Extensions.DoubleExtensions.InchesToDots(this.HorizontalRuler.PartInfo.LabelPageWidth) + this.LabelSurfaceLeftOffset;
                }
                // The band starts at verticalLineOffset and takes backgroundStart as its width. A
                // zero or negative value in either, or in the height, skips the band.
                if (verticalLineOffset > 0 && backgroundStart > 0 && backgroundHeight > 0)
                {
                    drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(255, 149, 149, 149)), null, new Rect(verticalLineOffset, 0, backgroundStart, backgroundHeight));
                }
            }

            // Inch mode draws each whole inch from the floor of begin up to, but not including,
            // the ceiling of horizontalValue. Example: begin 1.6 and horizontalValue 5.2 draw
            // inches 1 to 5, and end becomes 6 * 96 = 576, the width of the outline.
            if (Unit == RulerUnit.Inch)
            {
                int maxInches = (int)Math.Ceiling(horizontalValue);
                for (int inches = (int)Math.Floor(begin); inches < maxInches; inches++)
                {
                    DrawInch(drawingContext, pen, inches);
                    end = (inches + 1) * 96;
                }
            }
            else // MM
            {
                double millimeterTotal = (end * 25.4);

                // The first tick is begin in millimetres rounded to the nearest 10, so that tick
                // sizes, which depend on the step count from the start, line up with multiples of
                // 10. Example: begin 1.6 inches is 40.64 mm, which gives 40. The enumerator covers
                // the visible span plus 25.4 mm.
                double leftMostViewableInMM = (int)Math.Round(PrintEngine.Common.Framework.Extensions.DoubleExtensions.InchesToMM(begin) / 10.0) * 10;
                double rightMostViewableInMM = Math.Ceiling(PrintEngine.Common.Framework.Extensions.DoubleExtensions.InchesToMM(horizontalValue));
                TickEnumerator tickEnumerator = new TickEnumerator(this.ZoomFactor, Convert.ToInt32(rightMostViewableInMM - leftMostViewableInMM + 25.4), leftMostViewableInMM);
                
                // A guideline set for the tick positions is pushed before the ticks are drawn and
                // popped after, so the ticks snap to device pixels.
                drawingContext.PushGuidelineSet(this.GetGuidelines(leftMostViewableInMM, rightMostViewableInMM, tickEnumerator));              
                foreach (Tick tick in tickEnumerator)
                {
                    DrawMM(drawingContext, pen, tick);
                }
                drawingContext.Pop();
                // end becomes millimeterTotal times mmWidth, which equals end in inches times 96,
                // the background width in units.
                end = (millimeterTotal * mmWidth);
            }

            double startX = LabelSurfaceLeftOffset;
            // In both modes the outline starts at LabelSurfaceLeftOffset and is end units wide.
            drawingContext.DrawRectangle(null, pen, new Rect(startX, 0, end, backgroundHeight));
        }

        /// <summary>
        /// Adds a vertical guideline at each position from the left to the right visible
        /// millimetre, stepping by the enumerator's Increment. The half unit offset centres one
        /// unit strokes on pixels.
        /// </summary>
        private GuidelineSet GetGuidelines(double leftMostViewableInMM, double rightMostViewableInMM, TickEnumerator tickEnumerator)
        {
            GuidelineSet guidelines = new GuidelineSet();
            for (double tickPosition = leftMostViewableInMM; tickPosition < rightMostViewableInMM; tickPosition += tickEnumerator.Increment)
            {
                guidelines.GuidelinesX.Add(tickPosition * mmWidth + LabelSurfaceLeftOffset + 0.5);
            }
            return guidelines;
        }

        /// <summary>
        /// Clips the ruler to the visible span in scaled units. Example: at zoom 50 (ScaleFactor 2)
        /// with no scroll and a "0" label 14 wide, offsetAdjustment is (14 + 2) / 2 = 8. The clip
        /// then starts at -16 and is twice the render width plus 16.
        /// </summary>
        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            base.GetLayoutClip(layoutSlotSize);

            double x, width;

            if (HorizontalScrollOffset == 0)
            {
                // In the center zoom leve, the ruler is offset so that the first tick mark appears on the left edge of the surface.
                // As a quick hack, we extend the clip by that length to have a nicer effect.
                var textSize = this.GetFormattedText("0");

                double offsetAdjustment = (textSize.Width + ScaleFactor) / ScaleFactor;

                x = -offsetAdjustment;
                width = this.RenderSize.Width + offsetAdjustment;
            }
            else
            {
                x = HorizontalScrollOffset;
                width = this.RenderSize.Width;
            }

            var height = this.RenderSize.Height;

            x *= ScaleFactor;
            width *= ScaleFactor;
            height *= ScaleFactor;

            return new RectangleGeometry(new Rect(x, 0, width, height));
        }

        /// <summary>
        /// Draws one inch: a full-height line at its start, then ticks every 6 units, which is a
        /// sixteenth of an inch, rising from the bottom. From zoom 50 the half inch tick reaches
        /// half the height. From zoom 75 quarter inch ticks reach a third and eighth inch ticks a
        /// quarter. From zoom 100 sixteenth ticks reach a fifth. The inch number is drawn just left
        /// of the line.
        /// </summary>
        private void DrawInch(DrawingContext drawingContext, Pen pen, int inchNumber)
        {
            double scaledHeight = ActualHeight * ScaleFactor;
            double fifth = scaledHeight - (scaledHeight / 5.0);
            double quarter = scaledHeight - (scaledHeight / 4.0);
            double third = scaledHeight - (scaledHeight / 3.0);
            double half = scaledHeight - (scaledHeight / 2.0);

            double current = inchNumber * 96 + LabelSurfaceLeftOffset;
            double tic1 = current + 6;
            double tic2 = tic1 + 6;
            double tic3 = tic2 + 6;
            double tic4 = tic3 + 6;
            double tic5 = tic4 + 6;
            double tic6 = tic5 + 6;
            double tic7 = tic6 + 6;
            double tic8 = tic7 + 6;
            double tic9 = tic8 + 6;
            double tic10 = tic9 + 6;
            double tic11 = tic10 + 6;
            double tic12 = tic11 + 6;
            double tic13 = tic12 + 6;
            double tic14 = tic13 + 6;
            double tic15 = tic14 + 6;

            // Each tick position gets a guideline half a unit to its right, and the set is popped
            // before the number is drawn.
            GuidelineSet guidelines = new GuidelineSet();
            guidelines.GuidelinesX.Add(current + 0.5);
            guidelines.GuidelinesX.Add(tic1 + 0.5);
            guidelines.GuidelinesX.Add(tic2 + 0.5);
            guidelines.GuidelinesX.Add(tic3 + 0.5);
            guidelines.GuidelinesX.Add(tic4 + 0.5);
            guidelines.GuidelinesX.Add(tic5 + 0.5);
            guidelines.GuidelinesX.Add(tic6 + 0.5);
            guidelines.GuidelinesX.Add(tic7 + 0.5);
            guidelines.GuidelinesX.Add(tic8 + 0.5);
            guidelines.GuidelinesX.Add(tic9 + 0.5);
            guidelines.GuidelinesX.Add(tic10 + 0.5);
            guidelines.GuidelinesX.Add(tic11 + 0.5);
            guidelines.GuidelinesX.Add(tic12 + 0.5);
            guidelines.GuidelinesX.Add(tic13 + 0.5);
            guidelines.GuidelinesX.Add(tic14 + 0.5);
            guidelines.GuidelinesX.Add(tic15 + 0.5);
            drawingContext.PushGuidelineSet(guidelines);
                                
            drawingContext.DrawLine(pen, new Point(current, 0), new Point(current, scaledHeight));
            if (ZoomFactor >= 50)
            {
                drawingContext.DrawLine(pen, new Point(tic8, scaledHeight), new Point(tic8, half));
                if (ZoomFactor >= 75)
                {
                    drawingContext.DrawLine(pen, new Point(tic2, scaledHeight), new Point(tic2, quarter));
                    drawingContext.DrawLine(pen, new Point(tic4, scaledHeight), new Point(tic4, third));
                    drawingContext.DrawLine(pen, new Point(tic6, scaledHeight), new Point(tic6, quarter));
                    drawingContext.DrawLine(pen, new Point(tic10, scaledHeight), new Point(tic10, quarter));
                    drawingContext.DrawLine(pen, new Point(tic12, scaledHeight), new Point(tic12, third));
                    drawingContext.DrawLine(pen, new Point(tic14, scaledHeight), new Point(tic14, quarter));
                    if (ZoomFactor >= 100)
                    {
                        drawingContext.DrawLine(pen, new Point(tic1, scaledHeight), new Point(tic1, fifth));
                        drawingContext.DrawLine(pen, new Point(tic3, scaledHeight), new Point(tic3, fifth));
                        drawingContext.DrawLine(pen, new Point(tic5, scaledHeight), new Point(tic5, fifth));
                        drawingContext.DrawLine(pen, new Point(tic7, scaledHeight), new Point(tic7, fifth));
                        drawingContext.DrawLine(pen, new Point(tic9, scaledHeight), new Point(tic9, fifth));
                        drawingContext.DrawLine(pen, new Point(tic11, scaledHeight), new Point(tic11, fifth));
                        drawingContext.DrawLine(pen, new Point(tic13, scaledHeight), new Point(tic13, fifth));
                        drawingContext.DrawLine(pen, new Point(tic15, scaledHeight), new Point(tic15, fifth));
                    }
                }                
            }
            drawingContext.Pop();
            FormattedText formattedRuler = this.GetFormattedText(inchNumber.ToString(System.Globalization.CultureInfo.InvariantCulture));
            double xPos = current - (formattedRuler.Width + ScaleFactor);

            drawingContext.DrawText(formattedRuler, new Point(xPos, ScaleFactor));
        }

        /// <summary>
        /// Draws one millimetre tick from the bottom edge up to TickSize of the height. Example: a
        /// height of 20 and a size of 0.5 give a line from 10 to 20. Ticks marked DisplayText also
        /// get their millimetre value to the left of the line.
        /// </summary>
        private void DrawMM(DrawingContext drawingContext, Pen pen, Tick tick)
        {
            double scaledHeight = ActualHeight * ScaleFactor;

            double xOffset = (tick.Position * mmWidth) + LabelSurfaceLeftOffset;
            double scaledTopOffset = scaledHeight * (1 - tick.TickSize);

            drawingContext.DrawLine(pen, new Point(xOffset, scaledTopOffset), new Point(xOffset, scaledHeight));
            if (tick.DisplayText)
            {
                FormattedText formattedMMIndicator = this.GetFormattedText(tick.Position.ToString(System.Globalization.CultureInfo.InvariantCulture));
                double xPos = xOffset - (formattedMMIndicator.Width + ScaleFactor);
                double yPos = ScaleFactor;

                drawingContext.DrawText(formattedMMIndicator, new Point(xPos, yPos));
            }
        }

        /// <summary>
        /// Text is Arial at 12 times ScaleFactor, formatted for the current culture; GetLayoutClip
        /// also uses it to measure the "0" label.
        /// </summary>
        private FormattedText GetFormattedText(string text)
        {
            double scaledFontSize = 12 * ScaleFactor;

            var formattedText = new FormattedText(
                        text,
                        System.Globalization.CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                        scaledFontSize,
                        Brushes.Black);

            return formattedText;
        }
    }
}
