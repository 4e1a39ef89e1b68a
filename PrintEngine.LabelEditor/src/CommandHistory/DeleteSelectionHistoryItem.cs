/*
 * Records the deletion of one or more label entities so the editor can undo and redo it as a
 * single step. Redo removes each entity from its region, grouped by region, and drops the data
 * scheme column of each data-bound entity. Undo adds each entity back and restores its column. In
 * line mode, Undo also re-parents rich text to its zone container and removes duplicate lines.
 * GetObjectData does not write the editor surface: the deserialization constructor takes it from
 * the streaming context, and the other constructors leave it to be set before Undo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PrintEngine.UDF;
using System.Collections.ObjectModel;
using PrintEngine.DataProviders;
using PrintEngine.UDF.Databinding;
using PrintEngine.Logging;
using PrintEngine.UDF.Logic;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable()]
    public class DeleteSelectionHistoryItem : IHistoryItemEx, IHistoryItem, IHistoryAffectedLabels, IHistoryItemEntities, ISerializable
    {
        [NonSerialized]
        readonly DeletedEntity[] _deletedEntities;
        [NonSerialized]
        readonly bool _deleteDuplicateLines;

        /// <summary>
        /// Every constructor except the one taking an explicit flag turns on duplicate-line removal
        /// for Undo.
        /// </summary>
        public DeleteSelectionHistoryItem(
            EntityBase labelEntity, Region region, int labelNumber, Guid? zoneId = null,
            int? lineNumberOfLastOriginalText = null, bool replaceWithEmpty = true)
        {
            _deletedEntities = new[] { new DeletedEntity(labelEntity, region, labelNumber, zoneId, lineNumberOfLastOriginalText, replaceWithEmpty) };
            _deleteDuplicateLines = true;
        }

        public DeleteSelectionHistoryItem(IEnumerable<DeletedEntity> entities)
        {
            _deletedEntities = entities.ToArray();
            _deleteDuplicateLines = true;
        }

        public DeleteSelectionHistoryItem(DeletedEntity entity)
        {
            _deletedEntities = new[] { entity };
            _deleteDuplicateLines = true;
        }

        public DeleteSelectionHistoryItem(IEnumerable<DeletedEntity> entities, bool deleteDuplicateLines)
        {
            _deletedEntities = entities.ToArray();
            _deleteDuplicateLines = deleteDuplicateLines;
        }

        public DeleteSelectionHistoryItem(SerializationInfo info, StreamingContext context)
        {
            // context.Context must be an object array with the editor surface at index 0. The
            // entity array itself comes back from the serialized data.
            EditorSurface = (EditorSurface)((object[])(context.Context))[0];
            _deletedEntities = (DeletedEntity[])info.GetValue("deletedEntities", typeof(DeletedEntity[]));
            _deleteDuplicateLines = (bool)info.GetValue("deleteDuplicateLines", typeof(bool));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("deletedEntities", _deletedEntities);
            info.AddValue("deleteDuplicateLines", _deleteDuplicateLines);
        }

        public ReadOnlyCollection<EntityBase> Entities
        {
            get
            {
                return new ReadOnlyCollection<EntityBase>(new List<EntityBase>(_deletedEntities.Select(x => x.LabelEntity)));
            }
        }

        /// <summary>
        /// Undo reads IsLineMode from this property, so it must be set before Undo on items built
        /// with the ordinary constructors.
        /// </summary>
        public IEditorSurface EditorSurface { get; set; }

        public void Undo()
        {
            var isLineEditor = false;
            foreach (var deletedEntity in _deletedEntities)
            {
                deletedEntity.AddEntityToRegion();

                // A data bound entity also needs its data column restored
                if (deletedEntity.LabelEntity is IDataBoundEntity)
                {
                    this.PlaceAllAddPreviouslyDeletedColumn((IDataBoundEntity)deletedEntity.LabelEntity);
                }

                // Once line mode is seen, the flag stays set for the remaining entities and for
                // the duplicate-line step below.
                if (this.EditorSurface.IsLineMode)
                    isLineEditor = true;

                // A restored rich text entity is re-parented to the first zone container on its
                // label that lists it. If that container is wiremarked, wiremarking is started on
                // it again.
                if (isLineEditor && deletedEntity.LabelEntity is RichTextEntity)
                {
                    var rte = (RichTextEntity)deletedEntity.LabelEntity;
                    var label = rte.ParentRegion.LabelContents
                        .Where(l => l.LabelNumber == deletedEntity.LabelNumber).FirstOrDefault();

                    foreach (var phEntity in label.LabelEntities.OfType<ZoneContainerEntity>())
                    {
                        if (phEntity.LabelEntities.Contains(rte))
                        {
                            rte.Parent = phEntity;
                            if (phEntity.IsWiremarked)
                            {
                                phEntity.StartWireMark();
                            }
                            break;
                        }
                    }
                }
            }

            // In line mode delete duplicate line entities on the restored lines
            var region = _deletedEntities.Select(e => e.Region).FirstOrDefault();
            // The region comes from the first deleted entity and is used for all of them. An item
            // with no entities yields null and skips this step.
            if (region != null && isLineEditor && _deleteDuplicateLines)
            {
                LabelContentHelper.DeleteDuplicateLines(region, _deletedEntities.Select(e => e.LabelEntity));
            }
        }

        public void Redo()
        {
            // Entities of the same region are processed together, in the order their regions first
            // appear.
            foreach (var group in _deletedEntities.GroupBy(e => e.Region))
            {
                foreach (var deletedEntity in group)
                {
                    deletedEntity.RemoveEntityFromRegion();
                    PlaceAllRemoveColumn(deletedEntity);
                }
            }
        }

        private static void PlaceAllRemoveColumn(DeletedEntity entity)
        {
            // only do this if we have a table with more than 1 column in it
            var dbEntity = entity.LabelEntity as IDataBoundEntity;
            if (dbEntity == null)
                return;

            UdfDataScheme ds = dbEntity.ParentRegion.OwnerDesign.GetDataScheme(dbEntity.DataSchemeId);
            // Besides needing more than one scheme column, DataColumn must index an existing table
            // column, which ElementAtOrDefault checks without throwing. A scheme with a single
            // column is left as it is.
            if (ds != null && ds.Columns.Count() > 1 && ds.TableToUse.Columns.ElementAtOrDefault(dbEntity.DataColumn) != null)
            {
                DataSourceColumnMetadata colToRemove = ds.TableToUse.Columns[dbEntity.DataColumn];
                ds.RemoveUdfDataColumnInfo(colToRemove);
            }
        }

        /// <summary>
        /// Undo counterpart of PlaceAllRemoveColumn. It adds the table column at DataColumn back
        /// whenever the scheme has at least one column.
        /// </summary>
        private void PlaceAllAddPreviouslyDeletedColumn(IDataBoundEntity dbEntity)
        {
            UdfDataScheme ds = dbEntity.ParentRegion.OwnerDesign.GetDataScheme(dbEntity.DataSchemeId);
            if(ds != null && ds.Columns.Count() >= 1)
            {
                DataSourceColumnMetadata col = ds.TableToUse.Columns[dbEntity.DataColumn];
                ds.AddUdfDataColumnInfo(col);
            }
        }

        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
        {
            // Label numbers of all deleted entities are flattened in order, without removing
            // repeats.
            return _deletedEntities.SelectMany(x => x.GetLabelNumbers()).ToList();
        }
    }
}
