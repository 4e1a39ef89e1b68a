using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.LabelPartsDB;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// What the two rulers of EditorControl.xaml share. A ruler hosts its drawing, which draws in
    /// label-surface units, and scales and shifts it along its axis so that it lines up with the
    /// selected label surface; track lines follow the pointer and the edges of the object being
    /// moved.
    /// </summary>
    public abstract class RulerBase : FrameworkElement, IDisposable
    {
        private const double RulerThickness = 22;

        private readonly FrameworkElement m_drawing;
        private readonly bool m_vertical;
        private readonly TrackLine m_mouseTrackLine;
        private readonly TrackLine m_objectStartTrackLine;
        private readonly TrackLine m_objectEndTrackLine;
        private readonly VisualCollection m_children;
        private LabelSurface m_labelSurface;
        private Rect m_objectBounds = Rect.Empty;

        /// <summary>The caption for the maximum length of an auto-size label (set by TORVOVO.Common.Components' custom editors).</summary>
        public string MaximumLabelLengthText { get; set; }

        /// <summary>The caption for the calculated length of an auto-size label, in the ruler's unit.</summary>
        public string CalculatedAutoSizeLabelText { get; set; }

        /// <param name="drawing">The ruler drawing this ruler hosts.</param>
        /// <param name="vertical">True for the ruler left of the surface, which measures down.</param>
        protected RulerBase(FrameworkElement drawing, bool vertical)
        {
            ZoomFactor = 100;
            Unit = RulerUnit.Inch;
            ClipToBounds = true;
            m_drawing = drawing;
            m_vertical = vertical;
            m_mouseTrackLine = new TrackLine { Visibility = Visibility.Collapsed, IsHitTestVisible = false, DrawHorizontalLine = vertical };
            m_objectStartTrackLine = new TrackLine { Visibility = Visibility.Collapsed, IsHitTestVisible = false, Brush = Brushes.Red, DrawHorizontalLine = vertical };
            m_objectEndTrackLine = new TrackLine { Visibility = Visibility.Collapsed, IsHitTestVisible = false, Brush = Brushes.Red, DrawHorizontalLine = vertical };
            m_children = new VisualCollection(this) { drawing, m_mouseTrackLine, m_objectStartTrackLine, m_objectEndTrackLine };
        }

        /// <summary>Where the label surface starts in the drawing (label-surface units).</summary>
        protected abstract double DrawingOffset { get; }

        /// <summary>A one-pixel track line across the ruler at the given place along it.</summary>
        private Rect TrackLineAt(double at, Size size)
        {
            return m_vertical ? new Rect(0, at, size.Width, 1) : new Rect(at, 0, 1, size.Height);
        }

        private double AlongAxis(Point point)
        {
            return m_vertical ? point.Y : point.X;
        }

        /// <summary>Zoom in percent (100 = actual size).</summary>
        public int ZoomFactor { get; private set; }

        public RulerUnit Unit { get; private set; }

        /// <summary>The label surface the ruler measures (the first selected one).</summary>
        public LabelSurface LabelSurface
        {
            get { return m_labelSurface; }
            set
            {
                m_labelSurface = value;
                if (value != null && value.EditorSurfaceProperties != null)
                {
                    ZoomFactor = value.EditorSurfaceProperties.ZoomFactor;
                }

                Refresh();
            }
        }

        public LabelPartInfo PartInfo
        {
            get { return m_labelSurface != null ? m_labelSurface.PartInfo : null; }
        }

        /// <summary>True when the editor sizes the label to its content.</summary>
        public bool AutosizeLabel
        {
            get { return m_labelSurface != null && m_labelSurface.EditorSurfaceProperties != null && m_labelSurface.EditorSurfaceProperties.AutoSizeLabel; }
        }

        private double Scale
        {
            get { return ZoomFactor > 0 ? ZoomFactor / 100.0 : 1.0; }
        }

        public void ZoomLevelChanged(int oldZoomFactor, int newZoomFactor)
        {
            ZoomFactor = newZoomFactor;
            Refresh();
        }

        public void NotifyUnitChanged(RulerUnit unit)
        {
            Unit = unit;
            m_drawing.InvalidateVisual();
        }

        public void NotifyScrollChanged(ScrollChangedEventArgs e)
        {
            Refresh();
        }

        public void NotifyShapeManipulated()
        {
            m_drawing.InvalidateVisual();
        }

        /// <summary>The pointer's track line follows the mouse along the ruler.</summary>
        public void NotifyPreviewMouseMove(MouseEventArgs e)
        {
            double at = AlongAxis(e.GetPosition(this));
            double length = m_vertical ? ActualHeight : ActualWidth;
            m_mouseTrackLine.Visibility = at >= 0 && at <= length ? Visibility.Visible : Visibility.Collapsed;
            m_mouseTrackLine.Arrange(TrackLineAt(at, new Size(ActualWidth, ActualHeight)));
        }

        /// <summary>Shows the edges (label coordinates, dots) of the object being moved.</summary>
        public void NotifyObjectMove(UpdateRulerObjectTrackLineEventArgs e)
        {
            m_objectBounds = e.ShowObjectTrackingLines ? e.NewObjectBounds : Rect.Empty;
            InvalidateArrange();
        }

        private void Refresh()
        {
            InvalidateArrange();
            m_drawing.InvalidateVisual();
            m_mouseTrackLine.InvalidateVisual();
        }

        /// <summary>Where the label surface starts on the ruler (screen pixels).</summary>
        private double SurfaceOrigin()
        {
            if (m_labelSurface == null || PresentationSource.FromVisual(m_labelSurface) == null || PresentationSource.FromVisual(this) == null)
            {
                return 0;
            }

            try
            {
                return AlongAxis(m_labelSurface.TransformToVisual(this).Transform(new Point(0, 0)));
            }
            catch (InvalidOperationException)
            {
                // The two are not in one visual tree (the surface was just recycled).
                return 0;
            }
        }

        protected override int VisualChildrenCount
        {
            get { return m_children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return m_children[index];
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in m_children)
            {
                child.Measure(availableSize);
            }

            if (m_vertical)
            {
                return new Size(RulerThickness, double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
            }

            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, RulerThickness);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double scale = Scale;
            double origin = SurfaceOrigin();
            var transform = new TransformGroup();
            transform.Children.Add(new ScaleTransform(scale, scale));
            transform.Children.Add(m_vertical ? new TranslateTransform(0, origin) : new TranslateTransform(origin, 0));
            m_drawing.RenderTransform = transform;
            m_drawing.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));

            foreach (var line in new[] { m_mouseTrackLine, m_objectStartTrackLine, m_objectEndTrackLine })
            {
                line.RenderTransform = new ScaleTransform(scale, scale);
            }

            m_mouseTrackLine.Arrange(TrackLineAt(0, finalSize));

            if (m_objectBounds.IsEmpty)
            {
                m_objectStartTrackLine.Visibility = Visibility.Collapsed;
                m_objectEndTrackLine.Visibility = Visibility.Collapsed;
            }
            else
            {
                double start = origin + ((DrawingOffset + (m_vertical ? m_objectBounds.Top : m_objectBounds.Left)) * scale);
                double end = origin + ((DrawingOffset + (m_vertical ? m_objectBounds.Bottom : m_objectBounds.Right)) * scale);
                m_objectStartTrackLine.Visibility = Visibility.Visible;
                m_objectEndTrackLine.Visibility = Visibility.Visible;
                m_objectStartTrackLine.Arrange(TrackLineAt(start, finalSize));
                m_objectEndTrackLine.Arrange(TrackLineAt(end, finalSize));
            }

            return finalSize;
        }

        public void Dispose()
        {
            m_labelSurface = null;
            m_children.Clear();
        }
    }
}
