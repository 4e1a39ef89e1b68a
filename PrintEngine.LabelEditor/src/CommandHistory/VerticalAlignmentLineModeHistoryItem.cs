/*
 * Records a vertical alignment to apply to one zone container on one label of a region, found by
 * label number and zone ID. Redo looks up the label's content in the stored region and sets the
 * alignment on the matching zone container.
 */
using System;
using System.Windows;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class VerticalAlignmentLineModeHistoryItem : IHistoryItem
    {
        private Region Region { get; set; }
        private int LabelNumber { get; set; }
        private VerticalAlignment VerticalAlignment { get; set; }
        private Guid ZoneId { get; set; }

        public VerticalAlignmentLineModeHistoryItem(Region region, int labelNumber, VerticalAlignment verticalAlignment, Guid zoneId)
        {
            this.Region = region;
            this.LabelNumber = labelNumber;
            this.VerticalAlignment = verticalAlignment;
            this.ZoneId = zoneId;
        }

        public void Undo()
        {
            return;
        }

        public void Redo()
        {
            // When either the label content or the zone container cannot be found, Redo leaves
            // everything unchanged.
            LabelContent labelContent = this.Region.LabelContents.Find(this.LabelNumber);
            if (labelContent != null)
            {
                ZoneContainerEntity entityToUpdate = labelContent.LabelEntities.FindZoneContainer(ZoneId);
                if (entityToUpdate != null)
                {
                    // The alignment is applied to the container found at redo time, so a container
                    // recreated with the same zone ID still receives it.
                    entityToUpdate.VerticalAlignment = this.VerticalAlignment;
                }
            }
        }
    }
}
