using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using System.Windows;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// The ZoneAlignmentState stores a labelindex, and it's override property
    /// </summary>
    internal class ZoneVerticalAlignmentState
    {
        /// <summary>
        /// Index of the label within its surface; together with the surface number it locates the
        /// label again.
        /// </summary>
        public int LabelIndex { get; private set; }
        public int LabelSurfaceNumber { get; private set; }
        public VerticalAlignment VerticalAlignment { get; private set; }
        public System.Guid ZoneId { get; private set; }

        public ZoneVerticalAlignmentState(int labelIndex, int labelSurfaceNumber, VerticalAlignment verticalAlignment, System.Guid zoneId)
        {
            this.LabelIndex = labelIndex;
            this.LabelSurfaceNumber = labelSurfaceNumber;
            this.VerticalAlignment = verticalAlignment;
            this.ZoneId = zoneId;
        }
    }

    /// <summary>
    /// 
    /// Acts as a snapshot of the labels visible on the screen.
    /// 
    /// Label surface numbers are used as bookmarks for restoring states
    /// Label surface numbers need to be used in addition to the index
    /// because label surface numbers can change between runs
    /// 
    /// </summary>
    public class VerticalAlignmentState
    {
        private readonly List<ZoneVerticalAlignmentState> groupVerticalAlignmentStates;

        /// <summary>
        /// Records the vertical alignment of every stacked text zone on each label of the surface
        /// showing this label number.
        /// </summary>
        public VerticalAlignmentState(EditorSurface editorSurface, int labelNumber)
        {
            this.groupVerticalAlignmentStates = new List<ZoneVerticalAlignmentState>();

            // The surface must exist for this label number; a null surface throws at the loop.
            LabelSurface labelSurface = editorSurface.GetLabelSurfaceFromLabelNumber(labelNumber);
            for (int labelIndex = 0; labelIndex < labelSurface.Labels.Count; ++labelIndex)
            {
                Label label = labelSurface.Labels[labelIndex];

                foreach (StackedTextShape stackedTextShape in this.GetStackedTextShapes(label))
                {
                    ZoneContainerEntity zoneContainerEntity = stackedTextShape.LabelEntity as ZoneContainerEntity;

                    // Shapes not backed by a ZoneContainerEntity are stored as Top so that every
                    // shape keeps an entry.
                    VerticalAlignment verticalAlignmentState = zoneContainerEntity != null ? zoneContainerEntity.VerticalAlignment : VerticalAlignment.Top;

                    this.groupVerticalAlignmentStates.Add(new ZoneVerticalAlignmentState(labelIndex, labelSurface.LabelSurfaceNumber, verticalAlignmentState, stackedTextShape.ZoneId));
                }
            }
        }

        ///<summary>
        ///Updates the label surfaces of the stored states to the UDF.
        ///</summary>
        public void Restore(EditorSurface surface)
        {
            foreach (ZoneVerticalAlignmentState zoneVerticalAlignmentState in groupVerticalAlignmentStates)
            {
                LabelSurface labelSurface = surface.GetLabelSurfaceFromLabelNumber(zoneVerticalAlignmentState.LabelSurfaceNumber);

                if (labelSurface != null)
                {
                    // Make sure that the label surface is updated to the actual UDF
                    labelSurface.UpdateLabelSurfaceToUdf();

                    // The index must still be in range on the current surface; no alignment is
                    // applied here.
                    Label label = labelSurface.Labels[zoneVerticalAlignmentState.LabelIndex];
                }
            }
        }

        private StackedTextShape GetStackedTextShape(Label label, System.Guid zoneId)
        {
            if (label == null)
            {
                return null;
            }

            return this.GetStackedTextShapes(label).Where(sts => sts.ParentZone.Id == zoneId).FirstOrDefault();
        }
        private IEnumerable<StackedTextShape> GetStackedTextShapes(Label label)
        {
            if (label != null)
            {
                return label.GetShapes().OfType<StackedTextShape>();
            }

            return Enumerable.Empty<StackedTextShape>();
        }
    }
}
