/*
 * Records the replacement of a design's data scheme by a new one, together with the entities bound
 * to the new scheme. At construction it collects the bound non-container entities, plus the
 * human-readable text entities tied to them, as CreatedEntity records holding region, entity,
 * label number and zone ID. It also captures their label numbers. Undo undoes those entities and
 * then swaps the old scheme back, while Redo does the reverse. The item is serializable, and the
 * design is supplied through the streaming context.
 */
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace PrintEngine.LabelEditor.CommandHistory
{
    [Serializable]
    public class AddDbDataSourceHistoryItem : IHistoryItem, ISerializable, IHistoryAffectedLabels, IHistoryItemEntities
    {
        private readonly Design _design;
        private readonly UdfDataScheme _newUdfDataScheme;
        private readonly UdfDataScheme _oldUdfDataScheme;
        /// <summary>
        /// Entities bound to the new scheme; Undo and Redo replay them, and Entities exposes them.
        /// </summary>
        private IEnumerable<CreatedEntity> _affectedEntities;
        /// <summary>
        /// Label numbers of the affected entities, reported through IHistoryAffectedLabels.
        /// </summary>
        private int[] affectedLabels;

        /// <summary>
        /// Builds a new read-only list on each access.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<EntityBase> Entities => new System.Collections.ObjectModel.ReadOnlyCollection<EntityBase>(
            new List<EntityBase>(_affectedEntities.Select(x => x.LabelEntity)));

        public AddDbDataSourceHistoryItem(Design design, UdfDataScheme newUdfDataScheme, UdfDataScheme oldUdfDataScheme)
        {
            this._design = design;
            this._newUdfDataScheme = newUdfDataScheme;
            this._oldUdfDataScheme = oldUdfDataScheme;

            // Captured once into a list here, so later changes to the design do not alter the set.
            _affectedEntities = GetBoundedEntities();
            affectedLabels = _affectedEntities.Select(x=>x.LabelEntity).GetLabelNumbers().ToArray();
        }

        public AddDbDataSourceHistoryItem(SerializationInfo info, StreamingContext context)
        {
            // The streaming context must carry an object array whose second element is the design;
            // any other shape throws on the casts.
            this._design = (Design)((object[])context.Context)[1];
            this._newUdfDataScheme = (UdfDataScheme)info.GetValue("NewUdfDataScheme", typeof(UdfDataScheme));
            this._oldUdfDataScheme = (UdfDataScheme)info.GetValue("OldUdfDataScheme", typeof(UdfDataScheme));
            this._affectedEntities = (System.Collections.Generic.IEnumerable<CreatedEntity>)info.GetValue("AddedEntities", typeof(System.Collections.Generic.IEnumerable<CreatedEntity>));
            this.affectedLabels = (int[])info.GetValue("AffectedLabels", typeof(int[]));
        }

        /// <summary>
        /// Entities are undone before the schemes are swapped back.
        /// </summary>
        public void Undo()
        {
            foreach (CreatedEntity createdEntity in _affectedEntities)
            {
                createdEntity.Undo();
            }

            _design.RemoveDataScheme(this._newUdfDataScheme.SchemeId);

            // With no old scheme, Undo only removes the new one.
            if (this._oldUdfDataScheme != null)
            {
                _design.AddDataScheme(this._oldUdfDataScheme);
            }
        }

        public void Redo()
        {
            foreach (CreatedEntity createdEntity in _affectedEntities)
            {
                createdEntity.Redo();
            }

            // The old scheme is taken out before the new one goes in, the reverse of Undo's order.
            if (this._oldUdfDataScheme != null)
            {
                _design.RemoveDataScheme(this._oldUdfDataScheme.SchemeId);
            }

            _design.AddDataScheme(this._newUdfDataScheme);
        }

        /// <summary>
        /// Stores everything except the design, which the deserializing constructor takes from the
        /// context.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("NewUdfDataScheme", this._newUdfDataScheme);
            info.AddValue("OldUdfDataScheme", this._oldUdfDataScheme);
            info.AddValue("AddedEntities", this._affectedEntities);
            info.AddValue("AffectedLabels", this.affectedLabels);
        }

        private List<CreatedEntity> GetBoundedEntities()
        {
            // Flattens regions into label contents and their non-container entities, and keeps
            // those whose data scheme ID matches the new scheme. It records the zone container
            // holding each one; an entity in no zone gets a null zone ID.
            List<CreatedEntity> affectedEntities = this._design
                                                       .Regions.SelectMany(region => region.LabelContents, (region, labelContent) => new { region, labelContent })
                                                       .SelectMany(a => a.labelContent.LabelEntities.GetNonContainerEntities(), (a, labelEntity) => new { a.region, a.labelContent, labelEntity })
                                                       .Where(a => a.labelEntity is IDataBoundEntity && ((IDataBoundEntity)a.labelEntity).DataSchemeId.Equals(this._newUdfDataScheme.SchemeId))
                                                       .Select(a => new { a.region, a.labelContent, a.labelEntity, zoneContainerEntity = a.labelContent.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.LabelEntities.Contains(a.labelEntity)) })
                                                       .Select(a => new CreatedEntity(a.region, a.labelEntity, a.labelContent.LabelNumber, a.zoneContainerEntity?.ZoneId))
                                                       .ToList();

            List<EntityBase> barcodeHumanReadableTextEntities = affectedEntities.Select(ec => ec.LabelEntity).ToList();
            // Human-readable text entities associated with the bound entities are gathered so they
            // are undone and redone along with them.
            List<EntityBase> humanReadableEntities = BarcodeHumanReadableEntitiesHelper.GetHumanReadableTextAssociatedToEntityList(barcodeHumanReadableTextEntities);
            if (humanReadableEntities.Count > 0)
            {
                // Same flattening as above, used to locate each human-readable entity's region,
                // label and zone.
                List<CreatedEntity> barcodeHumanReadables = this._design.Regions.SelectMany(region => region.LabelContents, (region, labelContent) => new { region, labelContent })
                                                                  .SelectMany(a => a.labelContent.LabelEntities.GetNonContainerEntities(), (a, labelEntity) => new { a.region, a.labelContent, labelEntity })
                                                                  .Where(a => humanReadableEntities.Contains(a.labelEntity))
                                                                  .Select(a => new { a.region, a.labelContent, a.labelEntity, zoneContainerEntity = a.labelContent.LabelEntities.OfType<ZoneContainerEntity>().FirstOrDefault(z => z.LabelEntities.Contains(a.labelEntity)) })
                                                                  .Select(a => new CreatedEntity(a.region, a.labelEntity, a.labelContent.LabelNumber, a.zoneContainerEntity?.ZoneId)).ToList();

                // Merges both lists without duplicates.
                return affectedEntities.Union(barcodeHumanReadables).Distinct().ToList();
            }

            return affectedEntities;


        }
#pragma warning disable S1144 //unused method warning suppression - required to implement interface IHistoryAffectedLabels
        IEnumerable<int> IHistoryAffectedLabels.GetAffectedLabels()
#pragma warning restore S1144
        {
            // Returns the numbers captured at construction or deserialization.
            return affectedLabels;
        }
    }
}
