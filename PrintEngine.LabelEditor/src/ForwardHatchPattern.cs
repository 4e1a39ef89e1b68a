/*
 * Draws parallel 45-degree hatch lines across a Width by Height box into a DrawingVisual. Setting
 * Pen, Width or Height triggers OnPropertyChanged, which rebuilds the whole drawing through
 * UpdateDrawing. Each line joins a start point on the left or bottom edge to an end point on the
 * top or right edge. Both points advance by the same step, so the lines stay parallel.
 */
namespace PrintEngine.LabelEditor
{
    using System.Windows;
    using System.Windows.Media;

    public class ForwardHatchPattern : DrawingVisual
    {
        public static readonly DependencyProperty PenProperty =
            DependencyProperty.Register("Pen", typeof(Pen), typeof(ForwardHatchPattern), new PropertyMetadata(null));

        public static readonly DependencyProperty WidthProperty =
            DependencyProperty.Register("Width", typeof(double), typeof(ForwardHatchPattern), new PropertyMetadata(0.0));

        public static readonly DependencyProperty HeightProperty =
            DependencyProperty.Register("Height", typeof(double), typeof(ForwardHatchPattern), new PropertyMetadata(0.0));

        public Pen Pen
        {
            get { return (Pen)GetValue(PenProperty); }
            set { SetValue(PenProperty, value); }
        }

        public double Width
        {
            get { return (double)GetValue(WidthProperty); }
            set { SetValue(WidthProperty, value); }
        }

        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }

        private void UpdateDrawing()
        {
            using (DrawingContext context = RenderOpen())
            {
                double sx = 0.0;
                double sy = 0.0;
                double lx = 0.0;
                double ly = 0.0;
                double pattern = 5.65;
                // This decides which edge runs out first after the opening sweep, and so which
                // phase comes next.
                bool isTall = Height > Width;

                // RenderOpen replaces the previous content, so a zero size leaves the visual
                // empty.
                if (Width == 0.0 || Height == 0.0)
                {
                    context.Close();
                    return;
                }

                // The first lines run from the left edge at (0, sy) to the top edge at (lx, 0),
                // where sy always equals lx.
                while (sy < Height && lx < Width)
                {
                    context.DrawLine(Pen, new Point(sx, sy), new Point(lx, ly));
                    sy += pattern;
                    lx += pattern;
                }

                if (isTall)
                {
                    // In a tall box the top edge runs out first. The end point moves onto the
                    // right edge, carrying the overshoot past Width. Lines then run left to right
                    // until the left edge runs out. After that, bottom-to-right lines finish the
                    // box.
                    ly = lx - Width;
                    lx = Width;

                    while (sy < Height && ly < Height)
                    {
                        context.DrawLine(Pen, new Point(sx, sy), new Point(lx, ly));
                        sy += pattern;
                        ly += pattern;
                    }

                    sx = sy - Height;
                    sy = Height;
                    while (sx < Width && ly < Height)
                    {
                        context.DrawLine(Pen, new Point(sx, sy), new Point(lx, ly));
                        sx += pattern;
                        ly += pattern;
                    }
                }
                else
                {
                    // In a wide box the left edge runs out first, so the start point moves onto
                    // the bottom edge. For example, with Width 10 and Height 4, this gives a line
                    // from (1.65, 4) to (5.65, 0). The next line goes from (7.3, 4) to (10, 1.3).
                    sx = sy - Height;
                    sy = Height;

                    while (sx < Width && lx < Width)
                    {
                        context.DrawLine(Pen, new Point(sx, sy), new Point(lx, ly));
                        sx += pattern;
                        lx += pattern;
                    }

                    ly = lx - Width;
                    lx = Width;
                    while (sx < Width && ly < Height)
                    {
                        context.DrawLine(Pen, new Point(sx, sy), new Point(lx, ly));
                        sx += pattern;
                        ly += pattern;
                    }
                }

                context.Close();
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == PenProperty || e.Property == WidthProperty || e.Property == HeightProperty)
            {
                UpdateDrawing();
            }
        }
    }
}
