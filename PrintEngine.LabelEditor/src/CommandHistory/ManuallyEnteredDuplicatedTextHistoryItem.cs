using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PrintEngine.UDF;

namespace PrintEngine.LabelEditor.CommandHistory
{
    /// <summary>
    /// Undo and redo for a value typed into a template text or barcode entity that its duplicates
    /// share: the template and every linked entity that is neither unique nor data bound get the
    /// template's earlier or later value back.
    /// </summary>
    public class ManuallyEnteredDuplicatedTextHistoryItem : IHistoryItemEx, IHistoryItemEntities
    {
        private readonly EntityBase _templateEntity;
        private readonly EntityBase _previousState;
        private readonly EntityBase _newState;

        public ManuallyEnteredDuplicatedTextHistoryItem(IEditorSurface editorSurface, EntityBase templateEntity, EntityBase previousTemplateEntityState)
        {
            EditorSurface = editorSurface;
            _templateEntity = templateEntity;
            _previousState = previousTemplateEntityState;
            _newState = templateEntity.Clone();
        }

        public IEditorSurface EditorSurface { get; set; }

        public ReadOnlyCollection<EntityBase> Entities
        {
            get { return new ReadOnlyCollection<EntityBase>(new[] { _templateEntity }); }
        }

        public void Undo()
        {
            Apply(_previousState);
        }

        public void Redo()
        {
            Apply(_newState);
        }

        private void Apply(EntityBase state)
        {
            CopyValue(state, _templateEntity);
            var changedEntities = new List<EntityBase> { _templateEntity };

            foreach (var region in EditorSurface.Regions)
            {
                var entities = region.LabelEntities
                    .SelectMany(x => x is ZoneContainerEntity ? ((ZoneContainerEntity)x).LabelEntities.Cast<EntityBase>() : new[] { x });
                foreach (var entity in entities)
                {
                    var boundEntity = entity as IDataBoundEntity;
                    if (entity != _templateEntity && entity.TemplateObjectId == _templateEntity.ID && boundEntity != null && !boundEntity.IsUnique && !boundEntity.IsDataBound)
                    {
                        CopyValue(_templateEntity, entity);
                        changedEntities.Add(entity);
                    }
                }
            }

            EditorSurface.NotifyShapesOfPropertyChange(changedEntities);
        }

        /// <summary>
        /// Copies the text of a rich text entity or the data of a barcode entity.
        /// </summary>
        internal static void CopyValue(EntityBase source, EntityBase target)
        {
            if (source is RichTextEntity && target is RichTextEntity)
            {
                ((RichTextEntity)target).Value = ((RichTextEntity)source).Value.Clone();
            }
            else if (source is BarcodeEntity && target is BarcodeEntity)
            {
                ((BarcodeEntity)target).Value = ((BarcodeEntity)source).Value;
            }
        }
    }
}
