using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace PrintEngine.LabelEditor
{
    /// <summary>
    /// The layer that draws a shape's resize, move and vertex handles (adorners) above the label:
    /// the adorner layer that the shape's visual tree provides.
    /// </summary>
    public class HandleLayer
    {
        private readonly AdornerLayer m_adornerLayer;

        private HandleLayer(AdornerLayer adornerLayer)
        {
            m_adornerLayer = adornerLayer;
        }

        /// <summary>
        /// Returns the handle layer above <paramref name="visual"/>, or null when the visual has no
        /// adorner layer (it isn't shown yet).
        /// </summary>
        public static HandleLayer GetHandleLayer(Visual visual)
        {
            if (visual == null)
            {
                return null;
            }

            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(visual);
            return adornerLayer == null ? null : new HandleLayer(adornerLayer);
        }

        public void Add(Adorner adorner)
        {
            m_adornerLayer.Add(adorner);
        }

        public void Remove(Adorner adorner)
        {
            m_adornerLayer.Remove(adorner);
        }

        /// <summary>The handles placed on <paramref name="element"/>, or null when it has none.</summary>
        public Adorner[] GetAdorners(UIElement element)
        {
            return m_adornerLayer.GetAdorners(element);
        }
    }
}
