/*
 * Captures and later restores the rotation of every stacked text shape on a label surface. The
 * constructor walks the surface's labels in order and records, for each stacked text shape, the
 * label's index, the surface number, the zone ID and the container's rotation. Restore finds each
 * shape again by surface number, label index and zone ID and writes the rotation back.
 */
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// One captured value; LabelIndex is the position in the surface's Labels list, not a label
    /// number.
    /// </summary>
    internal class ZoneRotationState
    {
        #region Properties
        public int LabelIndex { get; private set; }
        public int LabelSurfaceNumber { get; private set; }
        public double Rotation { get; private set; }
        public Guid ZoneId { get; private set; }
        #endregion

        public ZoneRotationState(int labelIndex, int labelSurfaceNumber, double rotation,
          Guid zoneId)
        {
            LabelIndex = labelIndex;
            LabelSurfaceNumber = labelSurfaceNumber;
            Rotation = rotation;
            ZoneId = zoneId;
        }
    }

    public class RotationState
    {
        #region Fields

        private readonly List<ZoneRotationState> zoneRotationStates;

        #endregion Fields

        #region Constructors
        public RotationState(EditorSurface editorSurface, int labelNumber)
        {
            zoneRotationStates = new List<ZoneRotationState>();

            var labelSurface = editorSurface.GetLabelSurfaceFromLabelNumber(labelNumber);
            var labelIndex = 0;
            foreach (var label in labelSurface.Labels)
            {
                foreach (var shape in GetStackedTextShapes(label))
                {
                    var container = shape.LabelEntity as ZoneContainerEntity;
                    // Shapes whose entity is not a zone container are recorded with a rotation of
                    // 0.0.
                    var rotation = container == null ? 0.0 : container.Rotation;
                    zoneRotationStates.Add(new ZoneRotationState(labelIndex, labelSurface.LabelSurfaceNumber, rotation,
                      shape.ZoneId));
                }
                labelIndex++;
            }
        }
        #endregion

        /// <summary>
        /// A null surface makes this do nothing. LabelIndex must still be in range of Labels, and a
        /// shape with the recorded zone ID must exist on that label.
        /// </summary>
        public void Restore(EditorSurface surface)
        {
            if (surface == null)
            {
                return;
            }
            foreach (ZoneRotationState state in zoneRotationStates)
            {
                var labelSurface = surface.GetLabelSurfaceFromLabelNumber(state.LabelSurfaceNumber);
                if (labelSurface != null)
                {
                    // UpdateLabelSurfaceToUdf is called before the labels are read, once for each
                    // recorded state.
                    labelSurface.UpdateLabelSurfaceToUdf();
                    var label = labelSurface.Labels[state.LabelIndex];
                    if (label != null)
                    {
                        GetStackedTextShape(label, state.ZoneId).Rotation = state.Rotation;
                    }
                }
            }
        }

        private StackedTextShape GetStackedTextShape(Label label, Guid zoneId)
        {
            if (label == null)
                return null;

            // Matches on the shape's parent zone ID and returns the first match, or null.
            return GetStackedTextShapes(label).Where(sts => sts.ParentZone.Id == zoneId).FirstOrDefault();
        }

        private IEnumerable<StackedTextShape> GetStackedTextShapes(Label label)
        {
            if (label != null)
                return label.GetShapes().OfType<StackedTextShape>();
            return Enumerable.Empty<StackedTextShape>();
        }
    }
}
