namespace PrintEngine.LabelEditor.CommandHistory
{
    using System;
    using PrintEngine.UDF;

    /// <summary>
    /// Performs the action of changing the DataColumnIndex of an entity
    /// </summary>
    public partial class ChangeDataboundColumnIdHistoryItem : IHistoryItem
    {
        private EntityBase _entity;
        private Guid _oldId;
        private Guid _newId;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeDataboundColumnIdHistoryItem" /> class.
        /// </summary>
        /// <param name="entity">The entity.</param> 
        /// <param name="oldId">The previous ID.</param>
        /// <param name="newId">The new ID.</param>
        public ChangeDataboundColumnIdHistoryItem(EntityBase entity, Guid oldId, Guid newId)
        {
            _entity = entity;
            _oldId = oldId;
            _newId = newId;
        }
    }
}
