/*
 * Shows one label at a time: the extent is a single child size at the current zoom, the offset is
 * the inherited origin, and the visible label is taken from the selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    public class SingleView : BaseView
    {
        public override EditorSurfaceViewType ViewType
        {
            get { return EditorSurfaceViewType.Single; }
        }

        public override Size CalculateExtent()
        {
            var childSize = EditorSurface.GetChildSize();
            var zoomFactor = EditorSurface.ZoomFactor / 100.0;
            double width = childSize.Width * zoomFactor;
            double height = childSize.Height * zoomFactor;
            
            return new Size(width, height);
        }
        
        public override ICollection<int> GetVisibleChildren(Rect logicalViewport)
        {
            var currentLabels = new List<int>();

            // Without part info or a design, nothing is visible.
            if (EditorSurface?.PartInfo == null || EditorSurface.LabelDesign == null)
            {
                return currentLabels;
            }

            if (EditorSurface.SelectedLabelSurfaceNumbers?.Count > 0)
            {
                // Returns the first label number of the first selected surface; a selected surface
                // with no labels yields an empty list.
                var surface = EditorSurface.SelectedLabelSurfaces?.FirstOrDefault();

                if (surface != null)
                {
                    if (surface.Labels != null && surface.Labels.Any())
                    {
                        currentLabels.Add(surface.Labels[0].LabelNumber);
                    }
                    return currentLabels;
                }
            }

            // When no surface is selected, label 0 is shown.
            currentLabels.Add(0);

            return currentLabels;
        }
    }
}
