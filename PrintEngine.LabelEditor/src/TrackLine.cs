/*
 * Draws one straight line inside a ruler, along the top edge when DrawHorizontalLine is set and
 * down the left edge otherwise. The zoom is read from the parent, trying VerticalRuler before
 * HorizontalRuler, and falls back to 100 when the parent is neither. Line thickness and length are
 * both multiplied by the same 100 / zoom factor that the ruler drawing uses.
 */
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    public class TrackLine : FrameworkElement
    {
        public VerticalRuler VerticalRuler
        {
            get { return this.VisualParent as VerticalRuler; }
        }

        public HorizontalRuler HorizontalRuler
        {
            get { return this.VisualParent as HorizontalRuler; }
        }

        public bool DrawHorizontalLine { get; set; }

        protected int ZoomFactor
        {
            get
            {
                if (this.VerticalRuler != null)
                {
                    return this.VerticalRuler.ZoomFactor;
                }
                if (this.HorizontalRuler != null)
                {
                    return this.HorizontalRuler.ZoomFactor;
                }
                return 100;
            }
        }

        /// <summary>
        /// Example: zoom 200 gives 0.5, so a LineThickness of 1 draws a line half a unit thick.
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

        public Brush Brush { get; set; }
        public double LineThickness { get; set; }

        /// <summary>
        /// Defaults to a blue brush and a thickness of 1; both can be set afterwards.
        /// </summary>
        public TrackLine()
        {
            this.Brush = new SolidColorBrush(Color.FromRgb(33, 120, 224));
            LineThickness = 1.0;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            double strokeThickness = LineThickness * ScaleFactor;

            Pen pen = new Pen(Brush, strokeThickness);

            if (DrawHorizontalLine)
            {
                double end = ActualWidth * ScaleFactor;

                var guideline = new GuidelineSet();
                guideline.GuidelinesY.Add(0.5);
                drawingContext.PushGuidelineSet(guideline);

                drawingContext.DrawLine(pen, new Point(0, 0), new Point(end, 0));
                
                drawingContext.Pop();
            }
            else
            {
                double end = ActualHeight * ScaleFactor;

                var guideline = new GuidelineSet();
                guideline.GuidelinesY.Add(0.5);
                drawingContext.PushGuidelineSet(guideline);

                drawingContext.DrawLine(pen, new Point(0, 0), new Point(0, end));

                drawingContext.Pop();
            }            
        }
    }
}
