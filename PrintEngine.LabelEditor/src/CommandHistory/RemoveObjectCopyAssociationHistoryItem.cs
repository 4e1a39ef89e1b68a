/*
 * Records the removal of an entity's object-copy association, which is kept as two string
 * properties: the copy set id and the layout type. Redo removes both properties, and Undo writes
 * back the values given at construction. Both do nothing when the entity does not support dynamic
 * properties.
 */
using PrintEngine.UDF;
using System;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class RemoveObjectCopyAssociationHistoryItem : IHistoryItem
    {
        string objectCopyLayoutType;
        Guid objectCopySetId;
        EntityBase sourceEntity;

        public RemoveObjectCopyAssociationHistoryItem(EntityBase eb, string layoutType, Guid setId)
        {
            sourceEntity = eb;
            objectCopyLayoutType = layoutType;
            objectCopySetId = setId;
        }

        #region Implementation of IHistoryItem

        public void Redo()
        {
            if (!(sourceEntity is EntityWithDynamicProperties entity))
                return;

            entity.RemoveStringProperty("ObjectCopiedSetIdKey");
            entity.RemoveStringProperty("ObjectCopyLayoutType");
        }

        public void Undo()
        {
            if (!(sourceEntity is EntityWithDynamicProperties entity))
                return;

            // The Guid is stored in its default string form.
            entity.SetProperty("ObjectCopiedSetIdKey", objectCopySetId.ToString());
            entity.SetProperty("ObjectCopyLayoutType", objectCopyLayoutType.ToString());
        }
        #endregion
    }
}
