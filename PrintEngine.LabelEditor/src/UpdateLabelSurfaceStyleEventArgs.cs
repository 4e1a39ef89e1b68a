/*
 * Carries a label surface, its part info, the design and that surface's index through a routed
 * event.
 */
using PrintEngine.UDF;
using PrintEngine.LabelPartsDB;
using System.Windows;

namespace PrintEngine.LabelEditor
{
    public class UpdateLabelSurfaceStyleEventArgs : RoutedEventArgs
    {
        public LabelSurface LabelSurface { get; private set; }
        public LabelPartInfo PartInfo { get; private set; }
        public Design Design { get; private set; }
        public int LabelSurfaceIndex { get; private set; }


        /// <summary>
        /// Uses the parameterless RoutedEventArgs constructor, so RoutedEvent must be assigned
        /// before these args are raised.
        /// </summary>
        public UpdateLabelSurfaceStyleEventArgs(LabelSurface surface, LabelPartInfo partInfo, Design design, int labelSurfaceIndex)
        {
            LabelSurface = surface;
            PartInfo = partInfo;
            Design = design;
            LabelSurfaceIndex = labelSurfaceIndex;
        }
    }
}
