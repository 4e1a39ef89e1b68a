/*
 * Records switching wiremarking on or off for one zone on one side of the label design. The zone
 * is identified by zone ID and side index rather than by object references. Undo applies the
 * opposite of the recorded toggle and Redo repeats it. Both look up the zone containers again,
 * start or stop wiremarking on each, and set the default stacked-text wiremark setting to match.
 * EditorSurface must be an EditorSurface instance, because both methods cast it to reach
 * LabelDesign.
 */
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using System.Collections.Generic;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class ToggleWiremarkForZoneHistoryItem : IHistoryItemEx
    {
        public IEditorSurface EditorSurface { get; set;  }

        private readonly bool _wireMarkWasTurnedOn;
        private readonly int _sideIndex;
        private readonly System.Guid _zoneID;

        public ToggleWiremarkForZoneHistoryItem(System.Guid zoneId, int sideIndex, bool toggledOn)
        {
            _zoneID = zoneId;
            _sideIndex = sideIndex;
            _wireMarkWasTurnedOn = toggledOn;
        }


        public void Undo()
        {
            Design design = ((EditorSurface)this.EditorSurface).LabelDesign;

            if (design == null)
            {
                // With no design loaded there is nothing to look up, so the toggle is skipped and
                // the default properties stay unchanged.
                return;
            }

            if (_wireMarkWasTurnedOn)
            {
                // A toggle that turned wiremarking on is undone by turning it off, and the
                // reverse.
                TurnOffWiremarking(GetAllZoneContainersForZoneIdAndSideIndex(design));
            }
            else
            {
                TurnOnWiremarking(GetAllZoneContainersForZoneIdAndSideIndex(design));
            }
        }

        public void Redo()
        {
            Design design = ((EditorSurface)this.EditorSurface).LabelDesign;

            if (design == null)
            {
                return;
            }


            if (_wireMarkWasTurnedOn)
            {
                TurnOnWiremarking(GetAllZoneContainersForZoneIdAndSideIndex(design));
            }
            else
            {
                TurnOffWiremarking(GetAllZoneContainersForZoneIdAndSideIndex(design));
            }
        }

        private IEnumerable<ZoneContainerEntity> GetAllZoneContainersForZoneIdAndSideIndex(Design design)
        {
            // Bad or old label (zone is on a nonexistent side)
            if (design.Regions.Count <= this._sideIndex)
            {
                // Returning an empty list still lets the callers set the default wiremark property
                // even though no container is changed.
                return new List<ZoneContainerEntity>();
            }

            // Side index 1 with two regions reads Regions[1]. With only one region, the check
            // above returns the empty list instead.
            return design.Regions[this._sideIndex].GetZoneContainers(this._zoneID);
        }

        private void TurnOnWiremarking(IEnumerable<ZoneContainerEntity> zoneContainers)
        {
            foreach (ZoneContainerEntity zoneContainer in zoneContainers)
            {
                zoneContainer.StartWireMark();
            }

            this.EditorSurface.DefaultProperties.StackedTextProperties.WireMark = true;
        }

        private void TurnOffWiremarking(IEnumerable<ZoneContainerEntity> zoneContainers)
        {
            foreach (ZoneContainerEntity zoneContainer in zoneContainers)
            {
                zoneContainer.StopWireMark(false);
            }

            this.EditorSurface.DefaultProperties.StackedTextProperties.WireMark = false;
        }
    }
}
