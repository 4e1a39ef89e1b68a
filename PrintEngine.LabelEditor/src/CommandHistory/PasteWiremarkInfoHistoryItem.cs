/*
 * Records that wiremark information was pasted into a zone of one label, so the zone's wiremarked
 * state can be undone and redone. The item keeps only identifiers: region, label number, zone id
 * and the line number of the last original text line. Undo stops wiremark mode on the matching
 * zone through a StackedTextHelper, and Redo marks the zone container as wiremarked again.
 */
using PrintEngine.UDF;
using System;
using System.Linq;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class PasteWiremarkInfoHistoryItem : IHistoryItem
    {
        private Region Region { get; set; }

        private int LabelNumber { get; set; }

        private Guid ZoneId { get; set; }

        private int LineNumberOfLastOriginalText { get; set; }

        public PasteWiremarkInfoHistoryItem(Region region, int labelNumber, Guid zoneId, int lineNumberOfLastOriginalText)
        {
            this.Region = region;
            this.LabelNumber = labelNumber;
            this.ZoneId = zoneId;
            this.LineNumberOfLastOriginalText = lineNumberOfLastOriginalText;
        }

        public void Undo()
        {
            var allWiremarkZones = PrintEngine.Renderers.StackedTextHelper.GetWiremarkedZoneContainersFromLabelContent(this.Region, this.LabelNumber);
            // Both the zone id and the stored last-original-line number must match; if the zone's
            // number has changed since, Undo does nothing.
            var zoneToChange = allWiremarkZones.Where(x => x.LineNumberOfLastOriginalText == this.LineNumberOfLastOriginalText
                && x.ZoneId == this.ZoneId).FirstOrDefault();

            if (zoneToChange != null && allWiremarkZones.Contains(zoneToChange))
            {
                PrintEngine.Renderers.StackedTextHelper helper = new PrintEngine.Renderers.StackedTextHelper();
                helper.Region = this.Region;
                helper.LabelNumber = this.LabelNumber;
                helper.ZoneId = zoneToChange.ZoneId;
                // Stopping is skipped when the zone is not in wiremark mode, so a second Undo does
                // nothing.
                if (helper.IsWiremarkMode)
                {
                    helper.StopWiremarkMode();
                }
            }
        }

        public void Redo()
        {
            var wiremarkZone = PrintEngine.Renderers.StackedTextHelper.GetWiremarkedZoneContainersFromLabelContent(this.Region, this.LabelNumber)
                .Where(z => z.ZoneId == this.ZoneId).FirstOrDefault();

            // Redo only acts when no wiremarked zone with this id exists, so an already wiremarked
            // zone keeps its current line number.
            if (wiremarkZone == null)
            {
                // Restores on the zone container entity the flag and line number that the wiremark
                // lookup in Undo relies on.
                ZoneContainerEntity zoneContainerEntity = Region.GetZoneContainer(this.ZoneId, this.LabelNumber, true);

                zoneContainerEntity.IsWiremarked = true;
                zoneContainerEntity.LineNumberOfLastOriginalText = LineNumberOfLastOriginalText;
            }
        }
    }
}
