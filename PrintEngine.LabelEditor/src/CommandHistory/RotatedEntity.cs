using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// Holds the entity reference directly with no ID, so this record cannot be rebuilt after
    /// reloading.
    /// </summary>
    public class RotatedEntity
    {
        #region Properties
        /// <summary>
        /// Gets or sets the selected LabelEntity.
        /// </summary>
        /// <value>
        /// <see cref="EntityBase"/>.
        /// </value>
        public EntityBase LabelEntity { get; private set; }
        /// <summary>
        /// Gets or sets the PreviousRotation.
        /// </summary>
        /// <value>
        /// <see cref="double"/>.
        /// </value>
        private double PreviousRotation { get; set; }
        /// <summary>
        /// Gets or sets the NewRotation.
        /// </summary>
        /// <value>
        /// <see cref="double"/>.
        /// </value>
        private double NewRotation { get; set; }
        #endregion

        public RotatedEntity(EntityBase labelEntity, double previousRotation, double newRotation)
        {
            LabelEntity = labelEntity;
            PreviousRotation = previousRotation;
            NewRotation = newRotation;
        }

        public void SetNewRotation()
        {
            LabelEntity.Rotation = NewRotation;
        }

        public void SetPreviousRotation()
        {
            LabelEntity.Rotation = PreviousRotation;
        }
    }
}
