/*
 * Records the tagging of an entity as a member of an object-copy set: Redo writes the set ID and
 * layout type as string properties, and Undo removes both.
 */
using System;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    public class AddObjectCopyAssociationHistoryItem : IHistoryItem
    {
        private string objectCopyLayoutType;
        private Guid objectCopySetId;
        private EntityBase sourceEntity;

        public AddObjectCopyAssociationHistoryItem(EntityBase eb, string layoutType, Guid setId)
        {
            this.sourceEntity = eb;
            this.objectCopyLayoutType = layoutType;
            this.objectCopySetId = setId;
        }

        /// <summary>
        /// Entities without dynamic properties are left untouched by both Undo and Redo.
        /// </summary>
        public void Undo()
        {
            var entityWithDynamicProperties = sourceEntity as EntityWithDynamicProperties;
            if (entityWithDynamicProperties == null)
                return;

            // Both keys are removed outright rather than set back to any earlier values.
            entityWithDynamicProperties.RemoveStringProperty("ObjectCopiedSetIdKey");
            entityWithDynamicProperties.RemoveStringProperty("ObjectCopyLayoutType");
        }

        public void Redo()
        {
            var entityWithDynamicProperties = this.sourceEntity as EntityWithDynamicProperties;
            if (entityWithDynamicProperties == null)
                return;

            // The set ID is stored in its string form.
            entityWithDynamicProperties.SetProperty("ObjectCopiedSetIdKey", objectCopySetId.ToString());
            entityWithDynamicProperties.SetProperty("ObjectCopyLayoutType", objectCopyLayoutType.ToString());
        }
    }
}
