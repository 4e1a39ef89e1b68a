/*
 * Draws a gray background grid for the editor surface at 60% opacity, in millimetre or inch steps
 * depending on the unit passed to the constructor. Width and height are taken as inches and turned
 * into dots by the InchesToDots and InchesToMM extensions, so each line position is computed in
 * physical units and converted at draw time. The zoom factor sets the density: for millimetres it
 * picks one fixed spacing, for inches it adds quarter, eighth and sixteenth subdivisions as it
 * grows. Only the zoom can change after construction; setting it recomputes the millimetre spacing
 * and requests a redraw.
 */
using System;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common.Framework.Extensions;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// Represents the editor grid.
    /// </summary>
    internal class GridElement : UIElement
    {
        /// <summary>
        /// Label width in inches, fixed after construction; it is the length of horizontal lines
        /// and the right-hand cut-off for vertical ones.
        /// </summary>
        private double _width;
        /// <summary>
        /// Label height in inches, fixed after construction; it is the length of vertical lines and
        /// the bottom cut-off for horizontal ones.
        /// </summary>
        private double _height;
        /// <summary>
        /// Spacing between millimetre lines, in millimetres, as chosen by
        /// CalculateMmGridLineDistance; it must stay in step with _zoomFactor.
        /// </summary>
        private Double _mmGridLineDistance;

        /// <summary>
        /// Current zoom, compared against fixed thresholds (50, 120 and 140 for inches, 50 to 500
        /// for millimetres) to choose how fine the grid is.
        /// </summary>
        private Double _zoomFactor;
        /// <summary>
        /// Selects the drawing path: Inches draws the inch grid, any other value draws millimetres.
        /// </summary>
        private RulerUnit _unitOfMeasure;


        /// <summary>
        /// Sets the zoom factor;
        /// </summary>
        /// <value>The zoom factor.</value>
        public Double ZoomFactor 
        { 
            get { return _zoomFactor; }
            set
            {
                _zoomFactor = value;
                // Spacing depends only on zoom, so it is refreshed here; without this the
                // millimetre grid would keep the density of the old zoom.
                _mmGridLineDistance = CalculateMmGridLineDistance(_zoomFactor);
                // Makes OnRender run again with the new density.
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GridElement"/> class.
        /// </summary>
        /// <param name="width">The width.</param>
        /// <param name="height">The height.</param>
        /// <param name="zoomFactor">The zoom factor.</param>
        /// <param name="unitOfMeasure">The unit of measure.</param>
        public GridElement(double width, double height, double zoomFactor, RulerUnit unitOfMeasure)
        {
            _width = width;
            _height = height;
            _zoomFactor = zoomFactor;
            _unitOfMeasure = unitOfMeasure;
            // Computed up front so the first render already has a spacing;
            // CalculateMmGridLineDistance never returns less than 0.5, which keeps the millimetre
            // loops advancing.
            _mmGridLineDistance = CalculateMmGridLineDistance(_zoomFactor);
        }


        /// <summary>
        /// renders a grid for the editing area with pen gray opacity
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            // A hidden or collapsed grid draws nothing.
            if (Visibility != Visibility.Visible)
            {
                return;
            }

            // Every line below is drawn at 60% opacity; the Pop at the end must stay paired with
            // this push.
            drawingContext.PushOpacity(0.6);

            // Both passes use the same unit; inch and millimetre lines are never mixed.
            if (_unitOfMeasure == RulerUnit.Inches)
            {
                DrawHorizontalInches(drawingContext);
                DrawVerticalInches(drawingContext);
            }
            else
            {
                DrawHorizontalMM(drawingContext);
                DrawVerticalMM(drawingContext);
            }

            // Removes the opacity pushed above so later drawing in this context is not dimmed.
            drawingContext.Pop();

        }

       


        /// <summary>
        /// Draws a horizontal grid lines in millimeters.
        /// </summary>
        /// <param name="drawingContext">DrawingContext object</param>
        private void DrawHorizontalMM(DrawingContext drawingContext)
        {
            // Height rounded to whole millimetres bounds the loop; e.g. 2 in is 50.8 mm and rounds
            // to 51, so with a 5 mm step lines fall at 0, 5, up to 50.
            int heightInMM = Convert.ToInt32(_height.InchesToMM());

            // i is a millimetre offset from the top edge; stepping by the zoom-dependent distance
            // gives lines at 0, d, 2d and so on.
            for (double i = 0.0; i < heightInMM; i += _mmGridLineDistance)
            {
                double startX = 0;
                double startY = i.MMToDots();
                double endX = _width.InchesToDots();
                double endY = startY;

                // Rounding can let a position pass the real bottom edge; such lines are skipped
                // rather than drawn below the label.
                if (startY > _height.InchesToDots())
                    continue;

                // All millimetre lines use the same thin 0.2 pen whatever the spacing.
                Pen gridPenMM = new Pen(Brushes.Gray, 0.2);

                drawingContext.DrawLine(gridPenMM,
                                        new Point(startX, startY),
                                        new Point(endX, endY));
            }
        }


        /// <summary>
        /// Draws a vertical grid lines in millimeters.
        /// </summary>
        /// <param name="drawingContext">DrawingContext object</param>
        private void DrawVerticalMM(DrawingContext drawingContext)
        {
            // Same rounding as the horizontal pass, applied to the width.
            int widthInMM = Convert.ToInt32(_width.InchesToMM());

            for (double i = 0.0; i < widthInMM; i += _mmGridLineDistance)
            {
                double startX = i.MMToDots();
                double startY = 0.0;
                double endX = startX;
                double endY = _height.InchesToDots();

                // Skips columns that rounding pushed past the right edge.
                if (startX > _width.InchesToDots())
                    continue;

                Pen gridPenMM = new Pen(Brushes.Gray, 0.2);

                drawingContext.DrawLine(gridPenMM,
                                        new Point(startX, startY),
                                        new Point(endX, endY));
            }
        }

        /// <summary>
        /// Maps zoom to millimetre spacing. Each later check that matches overwrites the earlier
        /// result, so the smallest threshold the zoom fits wins: above 500 gives 0.5 mm, above 250
        /// up to 500 gives 1, above 100 up to 250 gives 2, above 50 up to 100 gives 5, and 50 or
        /// less gives 10. E.g. zoom 200 passes the 500 and 250 checks, fails 100, and ends at 2 mm.
        /// Reordering the checks would change the result.
        /// </summary>
        private static double CalculateMmGridLineDistance(double zoomFactor)
        {
            //In "visibility" of the grid zoom factors for milimeters and inches are same 
            //Default is GridLines show every 0.5mm
            double result = 0.5;

            //show every 1mm
            if (zoomFactor <= 500)
            {
                result = 1.0;
            }

            //show every 2mm
            if (zoomFactor <= 250)
            {
                result = 2.0;
            }

            //show every 5mm
            if (zoomFactor <= 100)
            {
                result = 5.0;
            }

            //show every 10mm          
            if (zoomFactor <= 50)
            {
                result = 10.0;
            }
            return result;
        }

        /// <summary>
        /// Draws the horizontal inch lines.
        /// </summary>
        /// <param name="drawingContext">DrawingContext object</param>
        private void DrawHorizontalInches(DrawingContext drawingContext)
        {
            // Convert.ToInt32 rounds to the nearest integer rather than truncating, and a
            // fractional height is then bumped by one: 2.3 in gives 2 then 3, 2.7 in gives 3 then
            // 4.
            int heightInInches = Convert.ToInt32(_height);

            // The extra inch of looping lets the partial last inch still get its subdivisions;
            // positions past the bottom are filtered by the height checks.
            if (heightInInches != _height)
            {
                heightInInches++;
            }

            // One iteration per whole inch from the top; i is in inches.
            for (double i = 0.0; i < heightInInches; i++)
            {
                //Draw inch lines.
                #region Inch Lines

                double startX = 0;
                double startY = i.InchesToDots();
                double endX = _width.InchesToDots();
                double endY = startY;

                // Drops the whole-inch line when it lies below the label, e.g. the 3 in line on a
                // 2.7 in label.
                if (startY <= _height.InchesToDots())
                {
                    // Whole-inch lines use the widest pen, 0.4, so they stand out from
                    // subdivisions.
                    Pen gridPen = new Pen(Brushes.Gray, .4);

                    drawingContext.DrawLine(gridPen,
                                            new Point(startX, startY),
                                            new Point(endX, endY));
                }
                #endregion

                //Draw Eight lines
                DrawEightHorzLine(drawingContext, i, endX);

                // Quarter lines appear from zoom 50 up; below that only whole inches are drawn,
                // since eighths also need 120.
                if (_zoomFactor >= 50)
                {
                    // 0.25 is exact in binary, so j takes exactly i+0.25, i+0.5 and i+0.75 with no
                    // drift; the half-inch line is drawn as one of these quarters.
                    for (double j = (i + 0.25); j <= (i + 0.75); j += 0.25)
                    {
                        //Draw quater inch lines.
                        #region Quater Inch Lines
                        startX = 0;
                        startY = j.InchesToDots();
                        endX = _width.InchesToDots();
                        endY = startY;

                        if (startY <= _height.InchesToDots())
                        {
                            // Horizontal quarter lines use a 0.2 pen.
                            Pen gridPen = new Pen(Brushes.Gray, .2);

                            drawingContext.DrawLine(gridPen,
                                                    new Point(startX, startY),
                                                    new Point(endX, endY));
                        }
                        #endregion

                        //Draw Eight lines
                        DrawEightHorzLine(drawingContext, j, endX);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a line between between two lines at 120 zoom or above
        /// </summary>
        /// <param name="drawingContext">DrawingContext object</param>
        /// <param name="lineBefore">Line before the actual drawing line</param>
        private void DrawEightHorzLine(DrawingContext drawingContext, double lineBefore, double widthInDots)
        {
            //Draw Eight lines
            if (_zoomFactor >= 120)
            {
                // Runs only at zoom 120 and above, where the caller's quarter lines (zoom 50 up)
                // are always drawn too, so eighths never appear without quarters.
                double startX = 0;
                // The eighth line sits 0.125 in below lineBefore; being called once per inch and
                // once per quarter, it covers every odd eighth, e.g. from inch 1: 1.125, 1.375,
                // 1.625, 1.875.
                double startY = lineBefore + 0.125;
                startY = startY.InchesToDots();
                double endX = widthInDots;
                double endY = startY;
                
                // Same bottom-edge cut-off as the inch and quarter lines.
                if (startY <= _height.InchesToDots())
                {
                    Pen gridPen = new Pen(Brushes.Gray, .2);

                    drawingContext.DrawLine(gridPen,
                                            new Point(startX, startY),
                                            new Point(endX, endY));
                }
                // Sixteenths are placed around the eighth just computed, so they are reached only
                // when the zoom-120 condition holds as well.
                DrawSixteenthHorzLine(drawingContext, lineBefore + 0.125, endX);
            }
        }

        /// <summary>
        /// Draws a line between between two lines at 140 zoom or above
        /// </summary>
        /// <param name="drawingContext">DrawingContext object</param>
        /// <param name="inchEighth">Line before the actual drawing line</param>
        private void DrawSixteenthHorzLine(DrawingContext drawingContext, double inchEighth, double widthInDots)
        {
            //Draw Sixteenth lines
            if (_zoomFactor >= 140)
            {
                // Runs only from zoom 140, which also satisfies the caller's 120 check.
                double startX = 0;
                // The two lines lie 0.0625 in either side of the eighth, e.g. 1.0625 and 1.1875
                // around 1.125; across all callers this gives a line every sixteenth of an inch.
                double startY = inchEighth - 0.0625;
                startY = startY.InchesToDots();
                double endX = widthInDots;
                double endY = startY;

                if (startY <= _height.InchesToDots())
                {
                    Pen gridPen = new Pen(Brushes.Gray, .2);

                    drawingContext.DrawLine(gridPen,
                                            new Point(startX, startY),
                                            new Point(endX, endY));
                }
                // The second sixteenth reuses the x range and pen width; only the y position
                // changes.
                startY = inchEighth + 0.0625;
                startY = startY.InchesToDots();
                endY = startY;

                if (startY <= _height.InchesToDots())
                {
                    Pen gridPen = new Pen(Brushes.Gray, .2);

                    drawingContext.DrawLine(gridPen,
                                            new Point(startX, startY),
                                            new Point(endX, endY));
                }
            }
        }

        /// <summary>
        /// Draws the vertical inches.
        /// </summary>
        /// <param name="drawingContext">DrawingContext object</param>
        private void DrawVerticalInches(DrawingContext drawingContext)
        {
            // Same round-then-bump as DrawHorizontalInches, applied to the width: a 3.4 in label
            // rounds to 3 and loops over 4 inches.
            int widthInInches = Convert.ToInt32(_width);

            if (widthInInches != _width)
            {
                widthInInches++;
            }

            for (double i = 0.0; i < widthInInches; i++)
            {
                //Draw inch lines.
                #region Inch Lines
                double startX = i.InchesToDots();
                double startY = 0.0;
                double endX = startX;
                double endY = _height.InchesToDots();

                // Skips the column when rounding has taken it past the right edge.
                if (startX <= _width.InchesToDots())
                {
                    Pen gridPen = new Pen(Brushes.Gray, .4);

                    drawingContext.DrawLine(gridPen,
                                            new Point(startX, startY),
                                            new Point(endX, endY));
                }
                #endregion

                //Draw eighth lines
                DrawEightVertLine(drawingContext, i, endY);

                // Same zoom-50 threshold for quarter columns as the horizontal pass.
                if (_zoomFactor >= 50)
                {
                    for (double j = (i + 0.25); j <= (i + 0.75); j += 0.25)
                    {
                        //Draw quarter inch lines.
                        #region Quarter Inch Lines
                        startX = j.InchesToDots();
                        startY = 0.0;
                        endX = startX;
                        endY = _height.InchesToDots();

                        if (startX <= _width.InchesToDots())
                        {
                            // Vertical quarter lines use a 0.3 pen, between the 0.4 inch pen and
                            // the 0.2 subdivision pen.
                            Pen gridPen = new Pen(Brushes.Gray, .3);

                            drawingContext.DrawLine(gridPen,
                                                    new Point(startX, startY),
                                                    new Point(endX, endY));
                        }
                        #endregion

                        //Draw eighth lines
                        DrawEightVertLine(drawingContext, j, endY);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a line between between two lines at 120 zoom or above
        /// </summary>
        /// <param name="drawingContext">DrawingContext object</param>
        /// <param name="lineBefore">Line before the actual drawing line</param>
        private void DrawEightVertLine(DrawingContext drawingContext, double lineBefore, double heigthInDots)
        {
            //Draw Eight lines
            if (_zoomFactor >= 120)
            {
                // Mirrors DrawEightHorzLine on the x axis: the eighth column is 0.125 in right of
                // lineBefore, and heigthInDots is the line length given by the caller.
                double startX = lineBefore + 0.125;
                startX = startX.InchesToDots();
                double startY = 0.0;
                double endX = startX;
                double endY = heigthInDots;

                if (startX <= _width.InchesToDots())
                {
                    Pen gridPen = new Pen(Brushes.Gray, .2);

                    drawingContext.DrawLine(gridPen,
                                            new Point(startX, startY),
                                            new Point(endX, endY));
                }
                // Sixteenth columns are placed around this eighth, reached only when zoom is at
                // least 120.
                DrawSixteenthVertLine(drawingContext, lineBefore + 0.125, heigthInDots);
            }
        }

        /// <summary>
        /// Draws a line between between two lines at 140 zoom or above
        /// </summary>
        /// <param name="drawingContext">DrawingContext object</param>
        /// <param name="inchEighth">Line before the actual drawing line</param>
        private void DrawSixteenthVertLine(DrawingContext drawingContext, double inchEighth, double heigthInDots)
        {
            //Draw Sixteenth lines
            if (_zoomFactor >= 140)
            {
                // Columns 0.0625 in either side of the eighth; at zoom 140 and up this completes a
                // column every sixteenth of an inch.
                double startX = inchEighth - 0.0625;
                startX = startX.InchesToDots();
                double startY = 0.0;
                double endX = startX;
                double endY = heigthInDots;

                if (startX <= _width.InchesToDots())
                {
                    Pen gridPen = new Pen(Brushes.Gray, .2);

                    drawingContext.DrawLine(gridPen,
                                            new Point(startX, startY),
                                            new Point(endX, endY));
                }
                // The second column shares the y range and pen width; only x moves.
                startX = inchEighth + 0.0625;
                startX = startX.InchesToDots();
                endX = startX;

                if (startX <= _width.InchesToDots())
                {
                    Pen gridPen = new Pen(Brushes.Gray, .2);

                    drawingContext.DrawLine(gridPen,
                                            new Point(startX, startY),
                                            new Point(endX, endY));
                }
            }
        }

    }
}
