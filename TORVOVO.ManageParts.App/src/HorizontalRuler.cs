using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;

namespace TORVOVO.ManageParts.App
{
    /// <summary>
    /// Horizontal ruler that displays in either inch or millimeters depending on set unit
    /// </summary>
    public class HorizontalRuler : FrameworkElement
    {
        /// <summary>
        /// Width of a mm in pixels.
        /// The final value is determined by the ZoomFactor property
        /// </summary>
        private const double MmWidth = 3.7795275590551185;
        
        /// <summary>
        /// Size offered by the last measure pass. It stays 0 by 0 until the first measure, and
        /// while it does DrawLineIfVisibleOnScreen rejects every inch tick.
        /// </summary>
        private Size _availableSize;
        
        /// <summary>
        /// Any value other than RulerUnit.Inch renders in millimetres; see the default branch in
        /// OnRender.
        /// </summary>
        private RulerUnit _rulerUnit;

        /// <summary>
        /// Default is null, which makes PartWidth fall back to 1.0.
        /// </summary>
        public static readonly DependencyProperty PartInfoProperty =
            DependencyProperty.Register("PartInfo", typeof(LabelPartInfo), typeof(HorizontalRuler)
            , new PropertyMetadata());

        /// <summary>
        /// Percent, default 100 meaning 1:1. Plain PropertyMetadata sets no AffectsRender flag, so
        /// changing the zoom does not by itself repaint the ruler.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register(
            "ZoomFactor",
            typeof(int),
            typeof(HorizontalRuler),
            new PropertyMetadata(100));

        /// <summary>
        /// information about the current part/label
        /// </summary>
        public LabelPartInfo PartInfo
        {
            get { return (LabelPartInfo)GetValue(PartInfoProperty); }
            set { SetValue(PartInfoProperty, value); }
        }

        /// <summary>
        /// width of the part in current units
        /// </summary>
        protected double PartWidth
        {
            get
            {
                // Landscape output measures the part along Width, any other orientation along
                // Height.
                if (PartInfo != null)
                {
                    return ((PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
                                ? PartInfo.Width
                                : PartInfo.Height).FromPartUnits(Unit);
                }
                // With no part assigned the width is one unit, so callers still get a nonzero
                // value.
                return 1.0;
            }
        }

        /// <summary>
        /// controls the zoom factor
        /// </summary>
        public int ZoomFactor
        {
            get { return (int)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        /// <summary>
        /// Holds the Horizontal Scroll position of the viewing area
        /// The View is responsible for updating it
        /// </summary>
        public double HorizontalScrollOffset { get; set; }

        /// <summary>
        /// unit in which the ruler displays values
        /// </summary>
        protected RulerUnit Unit
        {
            get { return _rulerUnit; }
            set { _rulerUnit = value; }
        }

        /// <summary>
        /// Scales the coordinates by the zoom factor
        /// </summary>
        private double ScaleFactor => ZoomFactor > 0 ? (double)ZoomFactor / 100 : 1;

        /// <summary>
        /// Keeps the offered size, which OnRender and the visibility checks treat as the visible
        /// extent. FrameworkElement's base returns a zero desired size, so the ruler's real size
        /// comes from how its parent arranges it.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            _availableSize = availableSize;
            return base.MeasureOverride(availableSize);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            const double penThickness = 1.0;
            var pen = new Pen(Brushes.Black, penThickness);

            // The offset is in screen pixels at the current zoom; dividing by ScaleFactor below
            // turns both edges back into unzoomed inches.
            double horizontalScrollOfset = HorizontalScrollOffset;
            //largest/right most x coordinate viewable in screen coordinates.
            double rightMostViewable = horizontalScrollOfset + _availableSize.Width;
            // A negative offset would leave the right edge short of the strip; clamping keeps at
            // least one full strip width covered.
            if (rightMostViewable < _availableSize.Width)
                rightMostViewable = _availableSize.Width;
            double horizontalMaxInInches = (rightMostViewable).DotsToInches() / ScaleFactor;
            double horizontalMinInInches = (horizontalScrollOfset).DotsToInches() / ScaleFactor;
            //draw background as white
            drawingContext.DrawRectangle(
                Brushes.White, null, new Rect(0, 0, ActualWidth, ActualHeight));

            // Background goes first and the border after the switch, so ticks sit on white and the
            // border is drawn over them.
            switch (Unit)
            {
                case RulerUnit.Inch:
                    {
                        // Each DrawInch call draws inch i and its sixteenths to its right, so
                        // looping from floor(min) up to ceil(max) - 1 covers the partly visible
                        // inches at both edges. Example: min 1.4 and max 4.2 draw inches 1 to 4.
                        int maxInch = (int)Math.Ceiling(horizontalMaxInInches);
                        int minInch = (int)Math.Floor(horizontalMinInInches);
                        for (int i = minInch; i < maxInch; i++)
                            DrawInch(drawingContext, pen, i);
                        break;
                    }
                default:
                    {
                        // Both edges are widened outward to whole millimetres, matching the
                        // integer tick positions the enumerator produces.
                        double visibleMinMM = Math.Floor(horizontalMinInInches.InchesToMM());
                        double visibleMaxMM = Math.Ceiling(horizontalMaxInInches.InchesToMM());
                        // Length is the visible span plus 25.4 mm, rounded to nearest by
                        // Convert.ToInt32: a 50 mm span gives 75.4, so 75. Enumeration starts at
                        // the left edge's whole millimetre.
                        var tickEnumerator = new TickEnumerator(ZoomFactor, Convert.ToInt32(visibleMaxMM - visibleMinMM + 25.4), (int)visibleMinMM);
                        // instructs this view that guidelines will be used at 
                        // different locations until the corresponding 'Pop'.
                        drawingContext.PushGuidelineSet(GetGuidelines(visibleMinMM, visibleMaxMM, tickEnumerator));
                        // foreach takes a fresh copy from GetEnumerator, so tickEnumerator itself
                        // is not advanced. The Pop after the loop must come before the border so
                        // the guideline set covers only the ticks.
                        foreach (Tick tick in tickEnumerator)
                        {
                            DrawMM(drawingContext, pen, tick);
                        }
                        // Matching 'Pop' that needs to be called after all the drawing calls are finished
                        drawingContext.Pop();
                        break;
                    }
            }
            //draw border
            drawingContext.DrawRectangle(
                null, pen, new Rect(0, 0, ActualWidth, ActualHeight));
        }

        // creates a guideline set that will be pushed to drawingContext 
        // so that the ticks are drawn as sharp lines instead of blurry ones.
        private GuidelineSet GetGuidelines(double leftMostViewableInMM, double rightMostViewableInMM, TickEnumerator tickEnumerator)
        {
            // One X guideline per enumerator step from the left edge's whole millimetre up to the
            // right edge, each at mm * MmWidth plus half a pixel.
            var guidelineSet = new GuidelineSet();
            // Stepping by Increment keeps one guideline per tick slot: at zoom 80 the step is 5,
            // so 0 to 40 mm yields 8 guidelines.
            for (int mm = (int)leftMostViewableInMM; mm < rightMostViewableInMM; mm += tickEnumerator.Increment)
            {
                guidelineSet.GuidelinesX.Add(mm * MmWidth + 0.5);
            }

            return guidelineSet;
        }

        /// <summary>
        /// Draws the ticks of one inch on the ruler
        /// </summary>
        /// <param name="drawingContext">drawingcontext to draw on</param>
        /// <param name="pen">pen to use. Currently this is a hardcoded pen</param>
        /// <param name="inch">inch to draw</param>
        private void DrawInch(DrawingContext drawingContext, Pen pen, int inch)
        {
            // Cross size of the strip; every tick length below is a fraction of it.
            double height = ActualHeight;

            const double marginZero = 0.0;
            // Ticks hang up from the bottom edge to these y values, so their lengths are height/5,
            // /4, /3 and /2. With height 20 the ends sit at 16, 15, 13.33 and 10, giving ticks 4,
            // 5, 6.67 and 10 px long.
            double marginTo10 = height - (height / 5);
            double marginTo25 = height - (height / 4);
            double marginTo33 = height - (height / 3);
            double marginTo50 = height - (height / 2);
            // One sixteenth of an inch: 16 * 6 = 96 px per inch at 100%, scaled by zoom (9 px per
            // step at 150%).
            var baseMarginTo200 = 6.0 * ScaleFactor;

            const double toStart = 0.0;

            // Screen x of the whole-inch line. Example: inch 3, zoom 150, offset 200 gives 3 * 96
            // * 1.5 - 200 = 232.
            double xCoOrdinate = (inch * 96.0 * ScaleFactor) - HorizontalScrollOffset;

            // instructs this view that guidelines will be used at different locations until the corresponding 'Pop'.
            // these are equal to the x co-ordinates in screen space of every change of state in the ruler tick...
            double to100 = xCoOrdinate + baseMarginTo200;
            // to100 through _1500 are the 1st to 15th sixteenths after the inch line; to800 is the
            // half inch, to400 and _1200 the quarters.
            double to200 = to100 + baseMarginTo200;
            double to300 = to200 + baseMarginTo200;
            double to400 = to300 + baseMarginTo200;
            double to500 = to400 + baseMarginTo200;
            double to600 = to500 + baseMarginTo200;
            double to700 = to600 + baseMarginTo200;
            double to800 = to700 + baseMarginTo200;
            double to900 = to800 + baseMarginTo200;
            double _1000 = to900 + baseMarginTo200;
            double _1100 = _1000 + baseMarginTo200;
            double _1200 = _1100 + baseMarginTo200;
            double _1300 = _1200 + baseMarginTo200;
            double _1400 = _1300 + baseMarginTo200;
            double _1500 = _1400 + baseMarginTo200;
            var guidelineSet = new GuidelineSet();
            // The half-pixel offset centres the 1 px pen on a device pixel, so each line fills one
            // pixel column instead of blurring across two. Every line drawn below sits on one of
            // these guidelines.
            guidelineSet.GuidelinesX.Add(xCoOrdinate + 0.5);
            guidelineSet.GuidelinesX.Add(to100 + 0.5);
            guidelineSet.GuidelinesX.Add(to200 + 0.5);
            guidelineSet.GuidelinesX.Add(to300 + 0.5);
            guidelineSet.GuidelinesX.Add(to400 + 0.5);
            guidelineSet.GuidelinesX.Add(to500 + 0.5);
            guidelineSet.GuidelinesX.Add(to600 + 0.5);
            guidelineSet.GuidelinesX.Add(to700 + 0.5);
            guidelineSet.GuidelinesX.Add(to800 + 0.5);
            guidelineSet.GuidelinesX.Add(to900 + 0.5);
            guidelineSet.GuidelinesX.Add(_1000 + 0.5);
            guidelineSet.GuidelinesX.Add(_1100 + 0.5);
            guidelineSet.GuidelinesX.Add(_1200 + 0.5);
            guidelineSet.GuidelinesX.Add(_1300 + 0.5);
            guidelineSet.GuidelinesX.Add(_1400 + 0.5);
            guidelineSet.GuidelinesX.Add(_1500 + 0.5);
            drawingContext.PushGuidelineSet(guidelineSet);

            // The whole-inch line runs the full height of the strip.
            DrawLineIfVisibleOnScreen(drawingContext, pen,
                                      new Point(xCoOrdinate, toStart), new Point(xCoOrdinate, height));

            // Detail grows with zoom: below 50 only inch lines, from 50 the half inch, from 75
            // quarters and eighths, from 100 the sixteenths.
            if (ZoomFactor >= 50)
            {
                DrawLineIfVisibleOnScreen(drawingContext, pen,
                                          new Point(to800, height), new Point(to800, marginTo50));

                if (ZoomFactor >= 75)
                {
                    // Quarters get the height/3 tick, the remaining eighths height/4.
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(to200, height), new Point(to200, marginTo25));
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(to400, height), new Point(to400, marginTo33));
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(to600, height), new Point(to600, marginTo25));
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(_1000, height), new Point(_1000, marginTo25));
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(_1200, height), new Point(_1200, marginTo33));
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(_1400, height), new Point(_1400, marginTo25));
                    if (ZoomFactor >= 100)
                    {
                        // Odd sixteenths get the shortest tick, height/5.
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(to100, height), new Point(to100, marginTo10));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(to300, height), new Point(to300, marginTo10));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(to500, height), new Point(to500, marginTo10));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(to700, height), new Point(to700, marginTo10));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(to900, height), new Point(to900, marginTo10));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(_1100, height), new Point(_1100, marginTo10));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(_1300, height), new Point(_1300, marginTo10));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(_1500, height), new Point(_1500, marginTo10));
                    }
                }
            }

            // Matching 'Pop' that needs to be called after all the drawing calls are finished
            drawingContext.Pop();

            //draw line text
            if (!(xCoOrdinate < 0))
            {
                // The number is drawn only when the inch line is at or right of the left edge. It
                // is placed to the line's left so it ends on the line, 1 px below the top.
                FormattedText formattedText = GetFormattedText(inch.ToString(CultureInfo.InvariantCulture));
                double xPos = xCoOrdinate - formattedText.Width;
                // offset from the edge so that the text stays readable
                drawingContext.DrawText(formattedText, new Point(xPos, marginZero + 1));
            }
        }

        /// <summary>
        /// Draws a tick on the ruler
        /// </summary>
        /// <param name="drawingContext">drawingcontext to draw on</param>
        /// <param name="pen">pen to use. Currently this is a hardcoded pen</param>
        /// <param name="tick">tick to draw</param>
        private void DrawMM(DrawingContext drawingContext, Pen pen, Tick tick)
        {
            double height = ActualHeight;
            // Ticks are whole millimetres: at 100% tick 30 lands at 30 * 3.7795 = 113.39 px before
            // the scroll offset is subtracted.
            double tickPosition = tick.Position * MmWidth * ScaleFactor;
            // TickSize 1 spans the full height from y 0; 0.5 starts halfway down; 0 gives a
            // zero-length line at the bottom edge.
            double y0 = height * (1 - tick.TickSize);
            double x = tickPosition - HorizontalScrollOffset;
            // A tick left of the strip's edge is skipped together with its label.
            if (x < 0)
                return;

            drawingContext.DrawLine(pen, new Point(x, y0), new Point(x, height));
            // The number starts at the tick's x, so it reads to the right of the line, 1 px below
            // the top edge.
            if (tick.DisplayText)
            {
                FormattedText formattedText = GetFormattedText(
                    tick.Position.ToString(CultureInfo.InvariantCulture));
                const double xCoOrdinate = 1.0;
                double yCoOrdinate = x;
                drawingContext.DrawText(formattedText, new Point(yCoOrdinate, xCoOrdinate));
            }
        }

        /// <summary>
        /// One shared style for every number: Arial, 12, black. Callers format the digits with the
        /// invariant culture.
        /// </summary>
        private FormattedText GetFormattedText(string text)
        {
            const double fontSize = 12.0;
            return new FormattedText(text,
                                     CultureInfo.CurrentCulture,
                                     FlowDirection.LeftToRight,
                                     new Typeface(new FontFamily("Arial"), FontStyles.Normal,
                                                  FontWeights.Normal, FontStretches.Normal),
                                     fontSize,
                                     Brushes.Black);
        }

        /// <summary>
        /// Filters on point0 only, with strict bounds: a line exactly at x 0 or at the visible
        /// width is not drawn.
        /// </summary>
        private void DrawLineIfVisibleOnScreen(DrawingContext dc, Pen pen, Point point0, Point point1)
        {
            if ((point0.X > 0) && (point0.X < _availableSize.Width))
                dc.DrawLine(pen, point0, point1);
        }

		/// <summary>
		/// Sets the field behind Unit but does not invalidate the visual, so the new unit shows
		/// only on the next render pass.
		/// </summary>
		internal void SetRulerUnit(RulerUnit unit)
		{
			_rulerUnit = unit;
		}
    }

    /// <summary>
    /// Vertical ruler that displays in either inch or millimeters depending on set unit
    /// </summary>
    public class VerticalRuler : FrameworkElement
    {
        /// <summary>
        /// 96 device-independent pixels per inch divided by 25.4 mm per inch.
        /// </summary>
        private const double MmHeight = 3.7795275590551185;
        private Size _availableSize;

        private RulerUnit _rulerUnit;

        public static readonly DependencyProperty PartInfoProperty =
            DependencyProperty.Register("PartInfo", typeof(LabelPartInfo), typeof(VerticalRuler)
            , new PropertyMetadata());

        public static readonly DependencyProperty ZoomFactorProperty = DependencyProperty.Register(
            "ZoomFactor",
            typeof(int),
            typeof(VerticalRuler),
            new PropertyMetadata(100));

        /// <summary>
        /// information about the current part/label
        /// </summary>
        public LabelPartInfo PartInfo
        {
            get { return (LabelPartInfo)GetValue(PartInfoProperty); }
            set { SetValue(PartInfoProperty, value); }
        }

        /// <summary>
        /// height of the part in current units
        /// </summary>
        protected double PartHeight
        {
            get
            {
                if (PartInfo != null)
                {
                    // Landscape takes Height and other orientations Width, the reverse of the
                    // horizontal ruler's PartWidth.
                    return (((PartInfo.OutputOrientation == LabelOutputOrientation.Landscape)
                                ? PartInfo.Height
                                : PartInfo.Width)).FromPartUnits(Unit);
                }
                return 1.0;
            }
        }

        /// <summary>
        /// height of the ruler in current units
        /// </summary>
        protected double RulerHeight
        {
            get
            {
                // A double-sided part counts twice its height along this ruler.
                return (PartInfo != null && PartInfo.IsDoubleSided) ? (PartHeight * 2) : PartHeight;
            }
        }

        /// <summary>
        /// controls the zoom factor
        /// </summary>
        public int ZoomFactor
        {
            get { return (int)GetValue(ZoomFactorProperty); }
            set { SetValue(ZoomFactorProperty, value); }
        }

        /// <summary>
        /// Holds the Vertical Scroll position of the viewing area
        /// The View is responsible for updating it
        /// </summary>
        public double VerticalScrollOffset { get; set; }

        /// <summary>
        /// unit in which the ruler displays values
        /// </summary>
        protected RulerUnit Unit
        {
            get { return _rulerUnit; }
            set { _rulerUnit = value; }
        }

        /// <summary>
        /// Scales the coordinates by the zoom factor
        /// </summary>
        private double ScaleFactor => ZoomFactor > 0 ? (double)ZoomFactor / 100 : 1;

        protected override Size MeasureOverride(Size availableSize)
        {
            _availableSize = availableSize;
            return base.MeasureOverride(availableSize);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            const double penThickness = 1.0;
            var pen = new Pen(Brushes.Black, penThickness);

            // The visible span uses ActualHeight, clamped up to the measured height when the
            // offset is negative or the strip is shorter than offered.
            double verticalMaxInPixels = VerticalScrollOffset + ActualHeight;
            if (verticalMaxInPixels < _availableSize.Height)
                verticalMaxInPixels = _availableSize.Height;

            // Same conversion as the horizontal ruler: scrolled pixels back to unzoomed inches.
            double verticalMinInInches = ((VerticalScrollOffset).DotsToInches()) / ScaleFactor;
            double verticalMaxInInches = ((verticalMaxInPixels).DotsToInches()) / ScaleFactor;

            double viewWidth = ActualWidth;
            //draw background as white
            drawingContext.DrawRectangle(
                Brushes.White, null, new Rect(0, 0, viewWidth, ActualHeight));

            switch (Unit)
            {
                case RulerUnit.Inch:
                    {
                        int yMax = (int)Math.Ceiling(verticalMaxInInches);
                        int yMin = (int)Math.Floor(verticalMinInInches);
                        for (int i = yMin; i < yMax; i++)
                            DrawInch(drawingContext, pen, i);
                        break;
                    }
                default:
                    {
                        double visibleMinMM = Math.Floor(verticalMinInInches.InchesToMM());
                        double visibleMaxMM = Math.Ceiling(verticalMaxInInches.InchesToMM());
                        // Length is the visible span in whole millimetres: 12.3 to 47.8 mm widens
                        // to 12 to 48, so 36.
                        var tickEnumerator = new TickEnumerator(ZoomFactor, Convert.ToInt32(visibleMaxMM - visibleMinMM), (int)visibleMinMM);

                        // instructs this view that guidelines will be used at 
                        // different locations until the corresponding 'Pop'.
                        drawingContext.PushGuidelineSet(GetGuidelines(visibleMinMM, visibleMaxMM, tickEnumerator));
                        // foreach takes a fresh copy, leaving tickEnumerator unadvanced. The Pop
                        // after the loop must precede the border.
                        foreach (Tick tick in tickEnumerator)
                        {
                            DrawMM(drawingContext, pen, tick);
                        }
                        // Matching 'Pop' that needs to be called after all the drawing calls are finished
                        drawingContext.Pop();
                        break;
                    }
            }
            //draw border
            var yCoOrdinate = 0.0;
            drawingContext.DrawRectangle(null, pen, new Rect(0, yCoOrdinate, viewWidth, ActualHeight));
        }

        // creates a guideline set that will be pushed to drawingContext 
        // so that the ticks are drawn as sharp lines instead of blurry ones.
        private GuidelineSet GetGuidelines(double topMostViewableinMM, double bottomMostViewableinMM, TickEnumerator tickEnumerator)
        {
            var guidelineSet = new GuidelineSet();
            for (int mm = (int)topMostViewableinMM; mm < bottomMostViewableinMM; mm += tickEnumerator.Increment)
            {
                guidelineSet.GuidelinesY.Add(mm * MmHeight + 0.5);
            }

            return guidelineSet;
        }

        /// <summary>
        /// Draws the ticks of one inch on the ruler
        /// </summary>
        /// <param name="drawingContext">drawingcontext to draw on</param>
        /// <param name="pen">pen to use. Currently this is a hardcoded pen</param>
        /// <param name="inch">inch to draw</param>
        private void DrawInch(DrawingContext drawingContext, Pen pen, int inch)
        {
            // Tick lengths run across this strip, so its width plays the role height has in the
            // horizontal ruler.
            double height = ActualWidth;

            double marginTo10 = height - (height / 5);
            double marginTo25 = height - (height / 4);
            double marginTo33 = height - (height / 3);
            double marginTo50 = height - (height / 2);
            var baseMarginTo200 = 6.0 * ScaleFactor;
            // Screen y of the whole-inch line. Example: inch 2, zoom 100, offset 50 gives 2 * 96 -
            // 50 = 142.
            double yCoOrdinate = (inch * 96.0 * ScaleFactor) - VerticalScrollOffset;

            // instructs this view that guidelines will be used at different locations until the corresponding 'Pop'.
            double _100 = yCoOrdinate + baseMarginTo200;
            double _200 = _100 + baseMarginTo200;
            double _300 = _200 + baseMarginTo200;
            double _400 = _300 + baseMarginTo200;
            double _500 = _400 + baseMarginTo200;
            double _600 = _500 + baseMarginTo200;
            double _700 = _600 + baseMarginTo200;
            double _800 = _700 + baseMarginTo200;
            double _900 = _800 + baseMarginTo200;
            double _1000 = _900 + baseMarginTo200;
            double _1100 = _1000 + baseMarginTo200;
            double _1200 = _1100 + baseMarginTo200;
            double _1300 = _1200 + baseMarginTo200;
            double _1400 = _1300 + baseMarginTo200;
            double _1500 = _1400 + baseMarginTo200;
            var guidelineSet = new GuidelineSet();
            guidelineSet.GuidelinesY.Add(yCoOrdinate + 0.5);
            guidelineSet.GuidelinesY.Add(_100 + 0.5);
            guidelineSet.GuidelinesY.Add(_200 + 0.5);
            guidelineSet.GuidelinesY.Add(_300 + 0.5);
            guidelineSet.GuidelinesY.Add(_400 + 0.5);
            guidelineSet.GuidelinesY.Add(_500 + 0.5);
            guidelineSet.GuidelinesY.Add(_600 + 0.5);
            guidelineSet.GuidelinesY.Add(_700 + 0.5);
            guidelineSet.GuidelinesY.Add(_800 + 0.5);
            guidelineSet.GuidelinesY.Add(_900 + 0.5);
            guidelineSet.GuidelinesY.Add(_1000 + 0.5);
            guidelineSet.GuidelinesY.Add(_1100 + 0.5);
            guidelineSet.GuidelinesY.Add(_1200 + 0.5);
            guidelineSet.GuidelinesY.Add(_1300 + 0.5);
            guidelineSet.GuidelinesY.Add(_1400 + 0.5);
            guidelineSet.GuidelinesY.Add(_1500 + 0.5);
            drawingContext.PushGuidelineSet(guidelineSet);

            // The inch line spans the full width; the shorter ticks run from the right edge
            // leftward to the margins.
            DrawLineIfVisibleOnScreen(drawingContext, pen,
                                      new Point(0, yCoOrdinate), new Point(height, yCoOrdinate));
            if (ZoomFactor >= 50)
            {
                DrawLineIfVisibleOnScreen(drawingContext, pen,
                                          new Point(height, _800), new Point(marginTo50, _800));
                if (ZoomFactor >= 75)
                {
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(height, _200), new Point(marginTo25, _200));
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(height, _400), new Point(marginTo33, _400));
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(height, _600), new Point(marginTo25, _600));
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(height, _1000), new Point(marginTo25, _1000));
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(height, _1200), new Point(marginTo33, _1200));
                    DrawLineIfVisibleOnScreen(drawingContext, pen,
                                              new Point(height, _1400), new Point(marginTo25, _1400));
                    if (ZoomFactor >= 100)
                    {
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(height, _100), new Point(marginTo10, _100));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(height, _300), new Point(marginTo10, _300));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(height, _500), new Point(marginTo10, _500));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(height, _700), new Point(marginTo10, _700));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(height, _900), new Point(marginTo10, _900));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(height, _1100), new Point(marginTo10, _1100));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(height, _1300), new Point(marginTo10, _1300));
                        DrawLineIfVisibleOnScreen(drawingContext, pen,
                                                  new Point(height, _1500), new Point(marginTo10, _1500));
                    }
                }
            }

            // Matching 'Pop' that needs to be called after all the drawing calls are finished
            drawingContext.Pop();

            if (!(yCoOrdinate < 0))
            {
                FormattedText formattedText = GetFormattedText(inch.ToString(CultureInfo.InvariantCulture));

                double xCoOrdinate = 0.0 + 1;
                double yMaxMMDouble = yCoOrdinate;

                // Rotating -90 degrees about the text origin makes the number read bottom to top,
                // running upward from the inch line. The Pop right after keeps later drawing
                // unrotated.
                drawingContext.PushTransform(new RotateTransform(-90, xCoOrdinate, yMaxMMDouble));
                drawingContext.DrawText(formattedText, new Point(xCoOrdinate, yMaxMMDouble));
                drawingContext.Pop();
            }
        }

        /// <summary>
        /// Draws a tick on the ruler
        /// </summary>
        /// <param name="drawingContext">drawingcontext to draw on</param>
        /// <param name="pen">pen to use. Currently this is a hardcoded pen</param>
        /// <param name="tick">tick to draw</param>
        private void DrawMM(DrawingContext drawingContext, Pen pen, Tick tick)
        {
            double width = ActualWidth;
            var y = tick.Position * MmHeight * ScaleFactor;
            double x1 = width * (1 - tick.TickSize);
            double yCoOrdinate = y - VerticalScrollOffset;
            // A tick above the strip's top edge is skipped together with its label.
            if (yCoOrdinate < 0)
                return;

            drawingContext.DrawLine(pen, new Point(x1, yCoOrdinate), new Point(width, yCoOrdinate));
            if (tick.DisplayText)
            {
                FormattedText formattedText = GetFormattedText(
                    tick.Position.ToString(CultureInfo.InvariantCulture));
                const double xCoOrdinate = 1.0;
                double yCoOrdinatePosition = yCoOrdinate;
                // Same rotation as the inch labels: the number reads bottom to top from the tick;
                // Pop must follow DrawText.
                drawingContext.PushTransform(
                    new RotateTransform(
                        -90,
                        xCoOrdinate,
                        yCoOrdinatePosition));
                drawingContext.DrawText(formattedText, new Point(xCoOrdinate, yCoOrdinatePosition));
                drawingContext.Pop();
            }
        }

        private FormattedText GetFormattedText(string text)
        {
            const double fontSize = 12.0;
            return new FormattedText(text,
                                     CultureInfo.CurrentCulture,
                                     FlowDirection.LeftToRight,
                                     new Typeface(new FontFamily("Arial"), FontStyles.Normal,
                                                  FontWeights.Normal, FontStretches.Normal),
                                     fontSize,
                                     Brushes.Black);
        }

        private void DrawLineIfVisibleOnScreen(DrawingContext dc, Pen pen, Point point0, Point point1)
        {
            // Filters on point0 only, with strict bounds: a line exactly at y 0 or at the visible
            // height is not drawn.
            if ((point0.Y > 0) && (point0.Y < _availableSize.Height))
                dc.DrawLine(pen, point0, point1);
        }

		/// <summary>
		/// Sets the field behind Unit but does not invalidate the visual, so the new unit shows
		/// only on the next render pass.
		/// </summary>
		internal void SetRulerUnit(RulerUnit unit)
		{
			_rulerUnit = unit;
		}
    }

    /// <summary>
    /// tick on the ruler. abstracts an actual tick
    /// </summary>
    internal class Tick
    {
        /// <summary>
        /// position of the tick on ruler in units
        /// </summary>
        internal int Position { get; set; }

        /// <summary>
        /// Should the tick display text?
        /// </summary>
        internal bool DisplayText { get; set; }

        /// <summary>
        /// size of the tick as a fraction of total ruler size
        /// 1 means add tick size as the ruler size
        /// 0 means a tick that's of line thickness
        /// </summary>
        internal double TickSize { get; set; }
    }

    /// <summary>
    /// enumerates ticks on a ruler
    /// reusable
    /// </summary>
    internal class TickEnumerator : IEnumerator<Tick>, IEnumerable<Tick>
    {
        private readonly double zoomFactor;
        private readonly int rulerLength; //in current units
        private readonly int increment;
        private readonly int firstMarked;
        private readonly int markedInterval;
        /// <summary>
        /// Distance enumerated so far from the start, in current units; MoveNext stops once it
        /// passes rulerLength.
        /// </summary>
        private int position; //in current units
        /// <summary>
        /// Ruler position of the next tick. MoveNext advances it and GetEnumerator copies its
        /// current value, so a copy taken mid-enumeration starts where this one stands.
        /// </summary>
        private int _startPosition;
        /// <summary>
        /// One Tick is reused and overwritten by every MoveNext; callers must copy any values they
        /// want to keep.
        /// </summary>
        private Tick tickInstance;

        /*
         * Ticks that display text get the full size.
         * All other ticks are sized by their position: multiples of 10 and 5
         * get longer ticks than the rest, depending on the zoom factor.
         */

        private const double FullThicksize = 1d;
        /// <summary>
        /// Lengths for unlabelled ticks. From 150%, multiples of 5 get 0.5 and the rest 0.3; from
        /// 100%, multiples of 10 get 0.5, of 5 get 0.3, the rest 0.2; from 75% the rest get 0;
        /// below 75%, multiples of 10 get 0.3 and the rest 0. Labelled ticks always get 1.
        /// </summary>
        private const double HalfThicksize = 0.5;
        private const double ThirdThicksize = 0.3;
        private const double QuarterThicksize = 0.2;

        /// <summary>
        /// GetGuidelines steps by this, so guidelines follow the tick spacing.
        /// </summary>
        public int Increment => increment;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="zoomFactor">zoom in percentage</param>
        /// <param name="rulerLength">length of the ruler. in current units.</param>
        /// <param name="startPosition">position on the ruler we want to start with</param>
        /// <remarks>
        /// start position of our enumeration. we need this because we don't
        /// have all the ticks on the ruler. we just ticks visible on the current
        /// screen.
        /// we don't want to write code that makes enumerator stateful which then
        /// needs to be reset when the user scrolls
        /// reason for starting position to be a member variable
        /// </remarks>
        public TickEnumerator(double zoomFactor, int rulerLength, int startPosition)
        {
            // Step and labelling are fixed from zoom once here; nothing is enumerated yet.
            tickInstance = new Tick();
            this._startPosition = startPosition;
            this.position = 0;
            this.zoomFactor = zoomFactor;
            this.rulerLength = rulerLength;

            // Zoom 100 and up: 1 mm step, labels at 10 and then every 10 mm (from 150%) or 20 mm.
            // 75 to 99: 5 mm step, labels at 20, 70, 120. Below 75: 10 mm step, labels at 70, 170.
            // Position 0 is always labelled.
            if (zoomFactor >= 75)
            {
                if (zoomFactor >= 100)
                {
                    increment = 1;
                    firstMarked = 10;
                    markedInterval = (zoomFactor >= 150) ? 10 : 20;
                }
                else
                {
                    increment = 5;
                    firstMarked = 20;
                    markedInterval = 50;
                }
            }
            else
            {
                increment = 10;
                firstMarked = 70;
                markedInterval = 100;
            }
        }

        /// <summary>
        /// called by MoveNext
        /// knows how to decide what tick size to use
        /// </summary>
        /// <remarks>
        /// tick size is always bounded by [0,1] in an increasing order
        /// </remarks>
        /// <returns>unit tick size</returns>
        private double GetTickSize(bool displayText)
        {
            // bigger tick size for all values we display
            return displayText ? FullThicksize : zoomFactor >= 75 ? (zoomFactor >= 100 ? (zoomFactor >= 150 ? (_startPosition % 5 == 0 ? HalfThicksize : ThirdThicksize) : (_startPosition % 10 == 0 ? HalfThicksize : _startPosition % 5 == 0 ? ThirdThicksize : QuarterThicksize)) : (_startPosition % 10 == 0 ? HalfThicksize : _startPosition % 5 == 0 ? ThirdThicksize : 0)) : (_startPosition % 10 == 0 ? ThirdThicksize : 0);
        }

        /// <summary>
        /// Below firstMarked only position 0 is labelled; from firstMarked on, every
        /// markedInterval. At zoom 100 that labels 10, 30 and 50 but not 20. A label appears only
        /// where a tick lands exactly.
        /// </summary>
        private bool DisplayText()
        {
            return (_startPosition < firstMarked) ? (_startPosition == 0) : (((_startPosition - (firstMarked)) % markedInterval) == 0);
        }

        #region IEnumerator Members

        public void Reset()
        {
            position = 0;
            tickInstance = new Tick();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Nothing to release; required by IEnumerator&lt;Tick&gt;, and foreach calls it when the
        /// loop ends.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region IEnumerator<Tick> Members

        /// <summary>
        /// The same instance every time, with fields changed by each MoveNext. Before the first
        /// MoveNext it holds default values.
        /// </summary>
        public Tick Current => tickInstance;

        #endregion

        #region IEnumerator Members

        object System.Collections.IEnumerator.Current => Current;

        #endregion

        #region IEnumerable<Tick> Members

        /// <summary>
        /// Each foreach gets a new enumerator built from the current fields, so enumerating never
        /// moves this instance.
        /// </summary>
        public IEnumerator<Tick> GetEnumerator()
        {
            return new TickEnumerator(zoomFactor , rulerLength, _startPosition);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IEnumerator<Tick> Members

        /// <summary>
        /// The tick is filled before the counters advance, so GetTickSize sees this tick's own
        /// ruler position. Returns true while the advanced count stays within
        /// rulerLength, yielding floor(rulerLength / increment) ticks: length 75 with step 5 yields
        /// 15, from the start position to start + 70. A length below the step yields none. On
        /// false, Current already holds a tick that is not yielded.
        /// </summary>
        public bool MoveNext()
        {
            tickInstance.Position = _startPosition;
            tickInstance.DisplayText = DisplayText();
            tickInstance.TickSize = GetTickSize(tickInstance.DisplayText);
            _startPosition = _startPosition + increment;
            position += increment;
            return position <= rulerLength;
        }

        #endregion
    }
}
