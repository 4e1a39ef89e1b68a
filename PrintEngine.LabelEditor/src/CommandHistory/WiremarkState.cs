/*
 * Takes a snapshot of the wiremark mode of every stacked text shape on the label surface that
 * holds a given label number, so those zones can later be put back into that mode. Each entry
 * keeps the label's position on its surface, the surface number and the zone ID, so shapes are
 * found again by position and zone rather than by reference. Restore and StopWiremarkForAll both
 * update each surface to the UDF before looking up labels. They then start or stop wiremarking on
 * the zone container of the matching shape.
 */
using PrintEngine.LabelEditor;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// The ZoneWiremarkState stores a labelindex, and it's override property
    /// </summary>
    internal class LabelWiremarkState
    {
        /// <summary>
        /// Position of the label in its surface's Labels list. Restore uses it directly as an
        /// index, so that list must still be at least this long.
        /// </summary>
        public int LabelIndex { get; private set; }
        public int LabelSurfaceNumber { get; private set; }
        /// <summary>
        /// The shape's wiremark mode at the moment the snapshot was taken.
        /// </summary>
        public bool IsWiremarkMode { get; private set; }
        public System.Guid ZoneId { get; private set; }

        public LabelWiremarkState(int labelIndex, int labelSurfaceNumber, bool isWiremarkMode, System.Guid zoneId)
        {
            this.LabelIndex = labelIndex;
            this.LabelSurfaceNumber = labelSurfaceNumber;
            this.IsWiremarkMode = isWiremarkMode;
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
    public class WiremarkState
    {
        private readonly List<LabelWiremarkState> labelWiremarkStates;

        public WiremarkState(EditorSurface editorSurface, int labelNumber)
        {
            this.labelWiremarkStates = new List<LabelWiremarkState>();

            // The label number must resolve to a surface, because its Labels are read directly.
            LabelSurface labelSurface = editorSurface.GetLabelSurfaceFromLabelNumber(labelNumber);
            for (int labelIndex = 0; labelIndex < labelSurface.Labels.Count; ++labelIndex)
            {
                Label label = labelSurface.Labels[labelIndex];
                foreach (StackedTextShape stackedTextShape in this.GetStackedTextShapes(label))
                {
                    // One entry per stacked text shape. A label with three stacked text shapes
                    // yields three entries that share a LabelIndex but differ in ZoneId.
                    this.labelWiremarkStates.Add(new LabelWiremarkState(labelIndex, labelSurface.LabelSurfaceNumber, stackedTextShape.IsWiremarkMode, stackedTextShape.ParentZone.Id));
                }
            }
        }

        ///<summary>
        ///Restores the state of a single label.
        ///Does not destroy other changes to other labels
        ///</summary>
        public void Restore(EditorSurface surface)
        {
            // A missing surface makes Restore return without touching any label.
            if (this.labelWiremarkStates == null || surface == null)
            {
                return;
            }
            
            foreach (LabelWiremarkState lws in labelWiremarkStates)
            {
                // Entries whose surface number no longer resolves to a surface are skipped.
                LabelSurface labelSurface = surface.GetLabelSurfaceFromLabelNumber(lws.LabelSurfaceNumber);

                if (labelSurface != null)
                {
                    // Make sure that the label surface is updated to the actual UDF
                    labelSurface.UpdateLabelSurfaceToUdf();

                    // LabelIndex is used as recorded, so the surface must have at least as many
                    // labels as when the snapshot was taken.
                    Label label = labelSurface.Labels[lws.LabelIndex];
                    if (label != null)
                    {
                        StackedTextShape stackedTextShape = this.GetStackedTextShape(label, lws.ZoneId);
                        // Zones recorded as wiremarked are started again, even if they are already
                        // on. Zones recorded as off are stopped only when they are wiremarked now,
                        // and zones that are already off are left alone.
                        if (stackedTextShape != null && lws.IsWiremarkMode)
                        {
                            ZoneContainerEntity zoneContainer = stackedTextShape.GetZoneContainer();
                            if (zoneContainer == null)
                            {
                                // A shape with no zone container is skipped and the loop moves to
                                // the next entry.
                                continue;
                            }
                            zoneContainer.StartWireMark();
                        }
                        else if (stackedTextShape != null && stackedTextShape.IsWiremarkMode)
                        {
                            ZoneContainerEntity zoneContainer = stackedTextShape.GetZoneContainer();
                            if (zoneContainer == null)
                            {
                                continue;
                            }
                            zoneContainer.StopWireMark(false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stops wiremarking on every recorded zone that is wiremarked now, whatever mode the
        /// snapshot holds for it. Surfaces are looked up by the recorded numbers in the same way as
        /// in Restore.
        /// </summary>
        public void StopWiremarkForAll(EditorSurface surface)
        {
            foreach (LabelWiremarkState lws in labelWiremarkStates)
            {
                LabelSurface labelSurface = surface.GetLabelSurfaceFromLabelNumber(lws.LabelSurfaceNumber);

                if (labelSurface != null)
                {
                    // Make sure that the label surface is updated to the actual UDF
                    labelSurface.UpdateLabelSurfaceToUdf();

                    Label label = labelSurface.Labels[lws.LabelIndex];
                    if (label != null)
                    {
                        StackedTextShape stackedTextShape = this.GetStackedTextShape(label, lws.ZoneId);
                        if (stackedTextShape != null && stackedTextShape.IsWiremarkMode)
                        {
                            // Reached only when a shape with the recorded zone ID exists on the
                            // label and is in wiremark mode.
                            stackedTextShape.GetZoneContainer().StopWireMark(false);
                        }
                    }
                }
            }
        }

        private StackedTextShape GetStackedTextShape(Label label, System.Guid zoneId)
        {
            if (label == null)
            {
                return null;
            }

            // Returns the first stacked text shape on the label whose parent zone has the given
            // ID, or null when there is none.
            return this.GetStackedTextShapes(label).Where(sts => sts.ParentZone.Id == zoneId).FirstOrDefault();
        }
        private IEnumerable<StackedTextShape> GetStackedTextShapes(Label label)
        {
            if (label != null)
            {
                // Only StackedTextShape instances are kept from the label's shapes, and a null
                // label yields an empty sequence.
                return label.GetShapes().OfType<StackedTextShape>();
            }

            return Enumerable.Empty<StackedTextShape>();
        }

    }
}
