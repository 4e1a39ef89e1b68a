using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using PrintEngine.LabelPartsDB;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// The ruler above the editor surface (placed by EditorControl.xaml). It hosts a
    /// <see cref="HorizontalRulerDrawing"/>, which draws in label-surface units, and scales and
    /// shifts it so that it lines up with the selected label surface; track lines follow the
    /// pointer and the edges of the object being moved.
    /// </summary>
    public class HorizontalRuler : FrameworkElement, IDisposable
    {
        private const double RulerThickness = 22;

        internal readonly HorizontalRulerDrawing rulerDrawing;
        private readonly TrackLine m_mouseTrackLine;
        private readonly TrackLine m_objectStartTrackLine;
        private readonly TrackLine m_objectEndTrackLine;
        private readonly VisualCollection m_children;
        private LabelSurface m_labelSurface;
        private Rect m_objectBounds = Rect.Empty;

        public HorizontalRuler()
        {
            ZoomFactor = 100;
            Unit = RulerUnit.Inch;
            ClipToBounds = true;
            rulerDrawing = new HorizontalRulerDrawing();
            m_mouseTrackLine = new TrackLine { Visibility = Visibility.Collapsed, IsHitTestVisible = false };
            m_objectStartTrackLine = new TrackLine { Visibility = Visibility.Collapsed, IsHitTestVisible = false, Brush = Brushes.Red };
            m_objectEndTrackLine = new TrackLine { Visibility = Visibility.Collapsed, IsHitTestVisible = false, Brush = Brushes.Red };
            m_children = new VisualCollection(this) { rulerDrawing, m_mouseTrackLine, m_objectStartTrackLine, m_objectEndTrackLine };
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
            rulerDrawing.InvalidateVisual();
        }

        public void NotifyScrollChanged(ScrollChangedEventArgs e)
        {
            Refresh();
        }

        public void NotifyShapeManipulated()
        {
            rulerDrawing.InvalidateVisual();
        }

        /// <summary>The pointer's track line follows the mouse along the ruler.</summary>
        public void NotifyPreviewMouseMove(MouseEventArgs e)
        {
            double x = e.GetPosition(this).X;
            m_mouseTrackLine.Visibility = x >= 0 && x <= ActualWidth ? Visibility.Visible : Visibility.Collapsed;
            m_mouseTrackLine.Arrange(new Rect(x, 0, 1, ActualHeight));
        }

        /// <summary>Shows the left and right edges (label coordinates, dots) of the object being moved.</summary>
        public void NotifyObjectMove(UpdateRulerObjectTrackLineEventArgs e)
        {
            m_objectBounds = e.ShowObjectTrackingLines ? e.NewObjectBounds : Rect.Empty;
            InvalidateArrange();
        }

        private void Refresh()
        {
            InvalidateArrange();
            rulerDrawing.InvalidateVisual();
            m_mouseTrackLine.InvalidateVisual();
        }

        /// <summary>Where the label surface's left edge lies on the ruler (screen pixels).</summary>
        private double SurfaceOrigin()
        {
            if (m_labelSurface == null || PresentationSource.FromVisual(m_labelSurface) == null || PresentationSource.FromVisual(this) == null)
            {
                return 0;
            }

            try
            {
                return m_labelSurface.TransformToVisual(this).Transform(new Point(0, 0)).X;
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

            double width = double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width;
            return new Size(width, RulerThickness);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double scale = Scale;
            double origin = SurfaceOrigin();
            var transform = new TransformGroup();
            transform.Children.Add(new ScaleTransform(scale, scale));
            transform.Children.Add(new TranslateTransform(origin, 0));
            rulerDrawing.RenderTransform = transform;
            rulerDrawing.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));

            foreach (var line in new[] { m_mouseTrackLine, m_objectStartTrackLine, m_objectEndTrackLine })
            {
                line.RenderTransform = new ScaleTransform(scale, scale);
            }

            m_mouseTrackLine.Arrange(new Rect(0, 0, 1, finalSize.Height));

            if (m_objectBounds.IsEmpty)
            {
                m_objectStartTrackLine.Visibility = Visibility.Collapsed;
                m_objectEndTrackLine.Visibility = Visibility.Collapsed;
            }
            else
            {
                double start = origin + ((rulerDrawing.LabelSurfaceLeftOffset + m_objectBounds.Left) * scale);
                double end = origin + ((rulerDrawing.LabelSurfaceLeftOffset + m_objectBounds.Right) * scale);
                m_objectStartTrackLine.Visibility = Visibility.Visible;
                m_objectEndTrackLine.Visibility = Visibility.Visible;
                m_objectStartTrackLine.Arrange(new Rect(start, 0, 1, finalSize.Height));
                m_objectEndTrackLine.Arrange(new Rect(end, 0, 1, finalSize.Height));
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
