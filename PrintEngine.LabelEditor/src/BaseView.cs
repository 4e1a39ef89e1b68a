/*
 * Shared base for the editor's label layout views. Each view is bound to an EditorSurface, which
 * must be set before any member that reads it is called. A view answers three layout questions:
 * how large the scrollable extent is, where the label at an index sits, and which label indexes
 * fall inside a viewport. Subclasses override those answers, while CreateLabelSurface and
 * UpdateLabelSurfaceViewType stay common to every view.
 */
using System.Collections.Generic;
using System.Windows;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor
{
    public abstract class BaseView : DependencyObject, IView
    {
        static BaseView()
        {
        }

        protected BaseView()
        {
        }

        public Point ScrollOffset { get; set; }

        public bool RestoreScrollPosition { get; set; }

        public abstract EditorSurfaceViewType ViewType { get; }

        public EditorSurface EditorSurface { get; set; }

        /// <summary>
        /// The default extent is the plain child size, with no zoom applied.
        /// </summary>
        public virtual Size CalculateExtent()
        {
            return EditorSurface.GetChildSize();
        }

        /// <summary>
        /// The default places every label at the origin and never calls maxChildSize.
        /// </summary>
        public virtual Point CalcLabelOffset(int index, System.Func<Size> maxChildSize)
        {
            return new Point(0, 0);
        }

        public virtual ICollection<int> GetVisibleChildren(Rect logicalViewport)
        {
            return new List<int>();
        }

        /// <summary>
        /// Builds a LabelSurface for one design and surface number. Master styles from the editor
        /// surface are applied only where they are set, and each label is prepared for display
        /// before the style command runs.
        /// </summary>
        public LabelSurface CreateLabelSurface(LabelPartInfo partInfo, Design design, int labelSurfaceNumber)
        {
            LabelSurface labelSurface = new LabelSurface(design, labelSurfaceNumber, EditorSurface);

            if (EditorSurface.MasterLabelSurfaceStyle != null)
            {
                labelSurface.Style = EditorSurface.MasterLabelSurfaceStyle;
            }

            // Liner spacing is computed only for continuous parts while the liner is shown;
            // otherwise the surface keeps its default spacing.
            if (EditorSurface.ShowLiner && partInfo.IsContinuous)
            {
                labelSurface.EditorSurfaceLinerSpacing = EditorSurface.CalculateLinerSpacing();
            }

            for (int i = 0; i < labelSurface.Labels.Count; i++)
            {
                if (EditorSurface.MasterLabelStyle != null)
                {
                    labelSurface.Labels[i].Style = EditorSurface.MasterLabelStyle;
                }

                // Each label gets a layout transform for the surface's current label rotation. Its
                // drawing parts are then built and its shapes refreshed, in that order.
                labelSurface.Labels[i].LayoutTransform = EditorSurface.GetLabelLayoutTransform(EditorSurface, EditorSurface.LabelViewRotation);
                labelSurface.Labels[i].CreateLabelDrawingParts();
                labelSurface.Labels[i].RefreshLabelShapes();
                // Cleared after setup so that a freshly built label starts unmarked.
                labelSurface.Labels[i].DirtyBit = false;
            }

            labelSurface.UpdateLabelSurfaceViewType(EditorSurface.LabelSurfaceViewType);
            labelSurface.UseRowCopies = EditorSurface.UseRowCopies;
            // Runs only after the view type and row copies are set, so the command sees the
            // finished surface; the editor surface is passed as the command target.
            EditorCommands.UpdateLabelSurfaceStyleCommand.Execute(
                                                                  new UpdateLabelSurfaceStyleEventArgs(
                                                                                                       labelSurface, 
                                                                                                       partInfo, 
                                                                                                       design, 
                                                                                                       labelSurfaceNumber), 
                                                                                                       EditorSurface);
            return labelSurface;
        }

        public void UpdateLabelSurfaceViewType(LabelSurfaceViewType newViewType)
        {
            // Only children that are LabelSurface instances are updated; other children are
            // skipped.
            foreach (var child in EditorSurface.Children)
            {
                var labelSurface = child as LabelSurface;
                if (labelSurface != null)
                {
                    labelSurface.UpdateLabelSurfaceViewType(newViewType);
                }
            }
        }
    }
}
