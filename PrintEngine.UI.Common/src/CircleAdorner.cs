using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;

namespace PrintEngine.UI.Common
{
    /// <summary>
    /// Adorner for the Circle of Today
    /// </summary>
    public class
        CircleAdorner : Adorner
    {
        /// <summary>
        /// Pen used by OnRender; rebuilt whenever the brush or width changes, so it always matches
        /// both properties.
        /// </summary>
        private Pen renderPen = null;
        private Brush m_borderBrush;
        private double m_borderWidth;

        /// <summary>
        /// BorderBrush for the 'Today' circle
        /// </summary>
        public Brush BorderBrush
        {
            get { return m_borderBrush; }
            set 
            { 
                m_borderBrush = value;
                // A new Pen is built rather than mutated so the current width is kept alongside
                // the new brush.
                renderPen = new Pen(m_borderBrush, m_borderWidth);
            }
        }
        
        /// <summary>
        /// BorderWidth for the 'Today' circle
        /// </summary>
        public double BorderWidth
        {
            get { return m_borderWidth; }
            set 
            { 
                m_borderWidth = value;
                renderPen = new Pen(m_borderBrush, m_borderWidth);
            }
        }
        
        /// <summary>
        /// Initializes the Adorner
        /// </summary>
        /// <param name="adornedElement">Element to Adorn</param>
        public CircleAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            // Defaults give a one-unit black circle until BorderBrush or BorderWidth is set.
            m_borderWidth = 1;
            m_borderBrush = Brushes.Black;
            renderPen = new Pen(m_borderBrush, m_borderWidth);
        }

        /// <summary>
        /// Renders the Adorner on Today's Date
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect adornedElementRect = new Rect(this.AdornedElement.DesiredSize);
            // Ellipse is centred in the element and touches its edges, using RenderSize; a 40x30
            // cell gives radii 20 and 15 around (20,15).
            drawingContext.DrawEllipse(null, renderPen,
                    new Point(AdornedElement.RenderSize.Width / 2, AdornedElement.RenderSize.Height / 2),
                    AdornedElement.RenderSize.Width / 2, AdornedElement.RenderSize.Height / 2);
        }
    }
}
