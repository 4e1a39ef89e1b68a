/*
 * A DrawingVisual that draws with aliased edges from construction and lets outside code set its
 * protected bitmap scaling mode.
 */
using System.Windows;
using System.Windows.Media;

namespace PrintEngine.Common.Framework
{
    public class SyranexDrawingVisual : DrawingVisual
    {
        public SyranexDrawingVisual()
        {
            VisualEdgeMode = EdgeMode.Aliased;
        }
        
        public void SetVisualBitmapScalingMode(BitmapScalingMode bsm)
        {
            VisualBitmapScalingMode = bsm;
        }
    }
}
