using System.Collections.ObjectModel;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// Undo and redo for an entity that was given its own value and so stopped following its
    /// template entity: undo links it again with the template's value, redo makes it unique with
    /// the value it was given.
    /// </summary>
    public class UnlinkFromTemplateEntityHistoryItem : IHistoryItemEx, IHistoryItemEntities
    {
        private readonly EntityBase _entity;
        private readonly EntityBase _templateEntity;
        private readonly EntityBase _newState;

        public UnlinkFromTemplateEntityHistoryItem(EntityBase entity, EntityBase templateEntity, IEditorSurface editorSurface)
        {
            _entity = entity;
            _templateEntity = templateEntity;
            _newState = entity.Clone();
            EditorSurface = editorSurface;
        }

        public IEditorSurface EditorSurface { get; set; }

        public ReadOnlyCollection<EntityBase> Entities
        {
            get { return new ReadOnlyCollection<EntityBase>(new[] { _entity }); }
        }

        public void Undo()
        {
            SetUnique(false);
            ManuallyEnteredDuplicatedTextHistoryItem.CopyValue(_templateEntity, _entity);
            EditorSurface.NotifyShapesOfPropertyChange(new[] { _entity });
        }

        public void Redo()
        {
            SetUnique(true);
            ManuallyEnteredDuplicatedTextHistoryItem.CopyValue(_newState, _entity);
            EditorSurface.NotifyShapesOfPropertyChange(new[] { _entity });
        }

        private void SetUnique(bool isUnique)
        {
            var boundEntity = _entity as IDataBoundEntity;
            if (boundEntity != null)
            {
                boundEntity.IsUnique = isUnique;
            }
        }
    }
}
