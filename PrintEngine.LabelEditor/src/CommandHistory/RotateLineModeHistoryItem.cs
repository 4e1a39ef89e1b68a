using PrintEngine.UDF;
using System;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// Redo-only record: it reapplies a stored rotation to the zone container found by label number
    /// and zone ID.
    /// </summary>
    public class RotateLineModeHistoryItem : IHistoryItem
    {
        #region Properties
        /// <summary>
        /// Gets or sets the parent Region.
        /// </summary>
        /// <value>
        /// <see cref="Region"/>.
        /// </value>
        private Region Region { get; set; }

        /// <summary>
        /// Gets or sets the LabelNumber.
        /// </summary>
        /// <value>
        /// <see cref="int"/>.
        /// </value>
        private int LabelNumber { get; set; }

        /// <summary>
        /// Gets or sets the Rotation.
        /// </summary>
        /// <value>
        /// <see cref="double"/>.
        /// </value>
        private double Rotation { get; set; }

        private Guid ZoneId { get; set; }
        #endregion

        public RotateLineModeHistoryItem(Region region, int labelNumber, double rotation, Guid zoneId)
        {
            Region = region;
            LabelNumber = labelNumber;
            Rotation = rotation;
            ZoneId = zoneId;
        }

        /// <summary>
        /// Undo does nothing, so undoing this item leaves the rotation as it is.
        /// </summary>
        public void Undo()
        {
            //  intentionally left blank
        }

        public void Redo()
        {
            // A missing label or zone makes Redo a no-op rather than an error.
            var labelContent = Region.LabelContents.Find(LabelNumber);
            if (labelContent != null)
            {
                var zoneContainerEntity = labelContent.LabelEntities.FindZoneContainer(ZoneId);
                if (zoneContainerEntity != null)
                {
                    zoneContainerEntity.Rotation = Rotation;
                }
            }
        }
    }
}
