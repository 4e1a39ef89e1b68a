/*
 * Turns the rows of a data scheme's result table into data-bound entities placed on labels. Apply
 * walks each scheme column and each of its column formats, or makes one pass with no format, and
 * gets a prototype from SetupPrototype. It links matching combined fields in multi-scheme adapters
 * to this scheme, then clones the prototype per sequence repeat, row and copy and passes each
 * clone to AddEntityToRegion at a label number taken from affectedLabelNumbers. Displaced entities
 * are gathered as DeletedEntity records and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.Common;
using PrintEngine.UDF.Databinding.CombinedFields;
using PrintEngine.UDF.Extensions;

namespace PrintEngine.UDF.Databinding.LayoutManagers
{
    [Serializable]
    public class BasicDataLayoutManager : IUdfDataLayoutManager
    {
        #region Public members

        public const int MaxNumberOfLabels = 10000;
        public const int MinLabelCopies = 1;
        public const int MaxLabelCopies = 999;

        /// <summary>
        /// When set, SetupPrototype uses this instance itself and changes its region and format
        /// properties in place; Apply then works on clones of it.
        /// </summary>
        private EntityBase _defaultEntityProtoType;

        private static readonly Guid _id = Constants.BasicDataLayoutManagerId;
        public Guid Id { get { return _id; } }

        public void SetDefaultEntityProtoType(EntityBase entityBase)
        {
            _defaultEntityProtoType = entityBase;
        }

        public EntityBase GetDefaultEntityProtoType()
        {
            return _defaultEntityProtoType;
        }

        /// <summary>
        /// affectedLabelNumbers lists the label numbers to fill, in order; a placement whose index
        /// runs past its end is dropped. After all columns are placed, empty label contents are
        /// removed from every region.
        /// </summary>
        public IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
            // Prepare
            foreach (DataSourceColumnMetadata udfDataColumnInfo in udfDataScheme.Columns)
            {
                // Single throws unless exactly one result column has this name; the same holds for
                // the label copies column below.
                DataSourceColumnMetadata columnInformation = udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataColumnInfo.Name);
                int columnIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(columnInformation);

                int labelCopiesColumnNumber = -1;
                if (!String.IsNullOrEmpty(udfDataScheme.LabelCopiesColumnName))
                {
                    DataSourceColumnMetadata labelCopiesColumnInformation = udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataScheme.LabelCopiesColumnName);
                    labelCopiesColumnNumber = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(labelCopiesColumnInformation);
                }

                var hasColumnFormats = udfDataColumnInfo.ColumnFormats != null && udfDataColumnInfo.ColumnFormats.Any();
                // With no column formats the loop still runs once with columnFormat null, so
                // entities go to the prototype's own region with no label number offset.
                var formatCount = hasColumnFormats ? udfDataColumnInfo.ColumnFormats.Count() : 1;
                for (var f = 0; f < formatCount; f++)
                {
                    var columnFormat = hasColumnFormats ? udfDataColumnInfo.ColumnFormats.ToList()[f] : null;
                    // The offset restarts for each format, so every format fills labels from the
                    // first affected number.
                    var labelOffset = 0;
                    EntityBase entityPrototype = SetupPrototype(columnFormat, design);
                    foreach (UdfDataScheme scheme in design.GetDataSchemes(x => x.DataAdapter is MultiSchemeAdapter))
                    {
                        MultiSchemeAdapter adapter = scheme.DataAdapter as MultiSchemeAdapter;
                        // Matches a combined field whose LabelEntityId names the prototype's
                        // template object or the prototype itself; an empty LabelEntityId never
                        // matches.
                        SerializedCombinedField combinedField = adapter.CombineFields.FirstOrDefault(
                            c => c.LabelEntityId != Guid.Empty && (c.LabelEntityId == entityPrototype.TemplateObjectId || c.LabelEntityId == entityPrototype.ID));
                        if (combinedField != null)
                        {
                            // A combined field not yet tied to a scheme has its description and
                            // value cleared before it is bound to this scheme.
                            if (combinedField.SchemeId == Guid.Empty)
                            {
                                combinedField.Description = null;
                                combinedField.Value = null;
                            }
                            combinedField.SchemeId = udfDataScheme.SchemeId;
                            // The scheme is added once; SchemeIndex and EditorId are set only when
                            // it is added, making SchemeIndex its position at the end of the list.
                            if (!adapter.Schemes.Contains(udfDataScheme))
                            {
                                adapter.Schemes.Add(udfDataScheme);
                                combinedField.SchemeIndex = adapter.Schemes.Count - 1;
                                combinedField.EditorId = udfDataScheme.EditorId;
                            }
                        }
                    }
                    for (int c = 0; c < udfDataScheme.DataPlacement.SequenceRepeats; c++)
                    {
                        for (int r = 0; r < udfDataScheme.ResultTable.RowCount; r++)
                        {
                            RichTextDocument data = udfDataScheme.ResultTable.GetRecord(columnIndex, r);
                            EntityBase prototype = entityPrototype.Clone();

                            var entity = prototype as IDataBoundEntity;
                            // A prototype that does not implement IDataBoundEntity stops the whole
                            // call with InvalidOperationException.
                            if (entity == null) { throw new InvalidOperationException(); }

                            entity.DataSchemeId = udfDataScheme.SchemeId;
                            entity.DataColumn = columnIndex;
                            entity.DataRow = r;
                            entity.ColumnFormatIndex = udfDataColumnInfo.GetFormatIndex(columnFormat);
                            if (hasColumnFormats)
                                entity.ColumnFormatIndex = udfDataColumnInfo.GetFormatIndex(columnFormat);

                            // When the target region holds any zone container, line breaks in the
                            // cell text become spaces before the value is set; this changes the
                            // text of the record GetRecord returned.
                            var isZoneEntity = hasColumnFormats ? design.Regions[columnFormat.SideIndex].LabelEntities.Any(x => x is ZoneContainerEntity) : entityPrototype.ParentRegion.LabelEntities.Any(x => x is ZoneContainerEntity);
                            if (isZoneEntity)
                            {
                                data.Text = ReplaceEnterOnSpace(data.Text);
                            }

                            SetValueFromData(entity, data);

                            // Runs after SetValueFromData, so the format's saved properties and
                            // bounds override any the value assignment changed.
                            if (hasColumnFormats)
                            {
                                RestoreColumnFormatProperties(prototype, columnFormat);
                            }

                            var copiesCount = 1;
                            if (labelCopiesColumnNumber != -1)
                            {
                                var copiesData = udfDataScheme.ResultTable.GetRecord(labelCopiesColumnNumber, r);
                                // A missing or non-numeric copies cell makes TryParse leave
                                // copiesCount at 0, which the clamp further down raises to
                                // MinLabelCopies.
                                Int32.TryParse(copiesData.Text, out copiesCount);
                            }

                            // Example: NumberOfCopies 2, three rows, affected labels {5,6,7,8,9}:
                            // row 0 fills 5 and 6, row 1 fills 7 and 8, row 2 fills 9 and stops at
                            // index 5. A column format adds its LabelNumberOffset to each number.
                            for (int i = 0; i < udfDataScheme.DataPlacement.NumberOfCopies; i++)
                            {
                                if (i + labelOffset >= affectedLabelNumbers.Length) { break; }

                                int labelNumber = affectedLabelNumbers[i + labelOffset] + (hasColumnFormats ? columnFormat.LabelNumberOffset : 0);
                                Region targetRegion = hasColumnFormats ? design.Regions[columnFormat.SideIndex] : prototype.ParentRegion;
                                EntityBase entityToAdd = prototype.Clone();

                                deletedEntities.AddRange(AddEntityToRegion(entityToAdd, targetRegion, labelNumber, columnFormat));

                                // When the placed entity sits in one of the region's zone
                                // containers and the region has mirror-linked entities, a second
                                // clone goes into another zone of the same label: an existing
                                // container there with a different ID, or else a copy of the
                                // original container given another zone's ZoneId. The two clones
                                // then name each other in MirrorLinksToEntities.
                                if (targetRegion.HasMirrorLinkedEntities && targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Any(zce => zce.LabelEntities.Any(rte => rte.ID == entityToAdd.ID)))
                                {
                                    var originalZoneContainer = targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Where(zce => zce.LabelEntities.Where(rte => rte.ID == entityToAdd.ID).Any()).FirstOrDefault();
                                    var labelContent = targetRegion.LabelContents.Where(lc => lc.LabelNumber == labelNumber).FirstOrDefault();
                                    var zoneContainerEntity = labelContent.LabelEntities.OfType<ZoneContainerEntity>().Where(le => le.ID != originalZoneContainer.ID).FirstOrDefault();

                                    var entityToAddClone = entityToAdd.Clone();
                                    ColumnFormat columnFormatToMirroredZone = columnFormat.Clone();
                                    if (zoneContainerEntity == null)
                                    {
                                        Guid zoneId = targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId != originalZoneContainer.ZoneId).FirstOrDefault().ZoneId;
                                        zoneContainerEntity = (ZoneContainerEntity)originalZoneContainer.Clone(copyEntityIDs: true);
                                        zoneContainerEntity.ZoneId = zoneId;
                                        columnFormatToMirroredZone.ZoneId = zoneId;
                                    }
                                    else
                                    {
                                        columnFormatToMirroredZone.ZoneId = zoneContainerEntity.ZoneId;
                                    }
                                    deletedEntities.AddRange(AddEntityToRegion(entityToAddClone, targetRegion, labelNumber, columnFormatToMirroredZone));
                                    zoneContainerEntity.ArrangeTextItems();
                                    ((EntityWithDynamicProperties)entityToAddClone).SetProperty("MirrorLinksToEntities", entityToAdd.ID.ToString());
                                    ((EntityWithDynamicProperties)entityToAdd).SetProperty("MirrorLinksToEntities", entityToAddClone.ID.ToString());
                                }

                                // The second side is the first region other than the target; data
                                // is copied there only when DuplicateDataOnSecondSide is set, at
                                // the same label number and format.
                                Region secondSide = design.Regions.FirstOrDefault(region => region != targetRegion);
                                if (udfDataScheme.DataPlacement.DuplicateDataOnSecondSide && secondSide != null)
                                {
                                    deletedEntities.AddRange(AddEntityToRegion(prototype.Clone(), secondSide, labelNumber, columnFormat));
                                }

                                if (labelCopiesColumnNumber != -1)
                                {
                                    var labelContent = targetRegion.LabelContents.Find(labelNumber);
                                    if (labelContent != null)
                                    {
                                        // Clamps into MinLabelCopies..MaxLabelCopies, so 0 becomes
                                        // 1 and 1500 becomes 999; set only when the label content
                                        // exists.
                                        labelContent.LabelCopies = copiesCount < MinLabelCopies ? MinLabelCopies : copiesCount > MaxLabelCopies ? MaxLabelCopies : copiesCount;
                                    }
                                }

                                // When the last printable label number equals the content count,
                                // DuplicateLineModeLabel is called with the first affected label
                                // and that number, and again on each other region whose content
                                // count differs from the target's.
                                if (targetRegion.GenerateEmptyLabelContents && targetRegion.LabelContents.LastPrintableLabelNbr == targetRegion.LabelContents.Count())
                                {
                                    targetRegion.DuplicateLineModeLabel(affectedLabelNumbers[0], targetRegion.LabelContents.LastPrintableLabelNbr);

                                    foreach (var region in design.Regions.Where(r => r != targetRegion))
                                    {
                                        if (region.LabelContents.Count() != targetRegion.LabelContents.Count())
                                        {
                                            region.DuplicateLineModeLabel(affectedLabelNumbers[0], targetRegion.LabelContents.LastPrintableLabelNbr);
                                        }
                                    }
                                }
                            }
                            // The offset advances by NumberOfCopies per row even when the copy
                            // loop stopped early, so later rows also land past the array end.
                            labelOffset += udfDataScheme.DataPlacement.NumberOfCopies;
                        }
                    }
                }
            }

            foreach (Region region in design.Regions)
            {
                region.LabelContents.RemoveEmptyContents();
            }
            return deletedEntities;
        }

        #endregion

        /// <summary>
        /// Overridable hook for turning a cell's rich text into the entity's value; the base hands
        /// it to the entity.
        /// </summary>
        protected virtual void SetValueFromData(IDataBoundEntity dbEntity, RichTextDocument data)
        {
            dbEntity.SetValueFromData(data);
        }

        private string ReplaceEnterOnSpace(string str)
        {
            return str.Replace(Environment.NewLine, " ");
        }

        #region Private members

        /// <summary>
        /// Places an entity at a label and returns any entity it displaced. With a format ZoneId,
        /// an entity already on the target zone line is replaced and reported, otherwise the new
        /// one is inserted at its LineNumber; when the label has no content, the region adds it
        /// with the zone id. Without a zone, a template-linked entity first displaces the label's
        /// entity with the same template object id.
        /// </summary>
        private IEnumerable<DeletedEntity> AddEntityToRegion(EntityBase entityBase, Region region, int labelNumber, ColumnFormat columnFormat)
        {
            ExceptionHelper.EnsureArgumentNotNull(entityBase, "entityBase");
            ExceptionHelper.EnsureArgumentNotNull(region, "region");
            var deletedEntities = new List<DeletedEntity>();

            if (columnFormat?.ZoneId != null)
            {
                var labelContent = region.LabelContents.Find(labelNumber);
                if (labelContent != null)
                {
                    ZoneContainerEntity zone = labelContent.LabelEntities.FindZoneContainer(columnFormat.ZoneId.Value);
                    if (zone != null)
                    {
                        int targetLineNumber = columnFormat.LineNumber.Value;
                        var textEntities = zone.LabelEntities.OfType<RichTextEntity>();
                        RichTextEntity oldEntity;

                        // Without a template object the old entity is found by line number; with
                        // one it is found by template object id, and the new entity takes that
                        // entity's line, or the format's line when none matches.
                        if (columnFormat.TemplateObjectId == Guid.Empty)
                        {
                            oldEntity = textEntities.FirstOrDefault(r => r.LineNumber == targetLineNumber);
                        }
                        else
                        {
                            oldEntity = textEntities.FirstOrDefault(r => r.TemplateObjectId == columnFormat.TemplateObjectId);
                            if (oldEntity != null)
                                targetLineNumber = oldEntity.LineNumber;
                            ((RichTextEntity)entityBase).LineNumber = targetLineNumber;
                        }

                        // In a wiremarked zone LineNumberOfLastOriginalText is raised to cover the
                        // target line, and that value is stored on the DeletedEntity below.
                        if (zone.IsWiremarked && (targetLineNumber > zone.LineNumberOfLastOriginalText))
                        {
                            zone.LineNumberOfLastOriginalText = targetLineNumber;
                        }

                        if (oldEntity != null)
                        {
                            // The replaced entity's mirror link is copied to the new one so the
                            // pairing survives the replacement.
                            if (oldEntity.HasMirrorLinkedEntitiesKey())
                            {
                                string mirroredEntities = oldEntity.GetStringProperty("MirrorLinksToEntities");
                                ((EntityWithDynamicProperties)entityBase).SetProperty("MirrorLinksToEntities", mirroredEntities);
                            }
                            // The line number serves directly as the index into the zone's entity
                            // list.
                            zone.LabelEntities[targetLineNumber] = entityBase;
                            deletedEntities.Add(new DeletedEntity(oldEntity, oldEntity.ParentRegion, labelNumber, columnFormat.ZoneId.Value,
                                zone.IsWiremarked ? zone.LineNumberOfLastOriginalText : (int?)(null)));
                        }
                        else
                        {
                            zone.LabelEntities.Insert(((RichTextEntity)entityBase).LineNumber, entityBase);
                        }
                    }
                }
                else
                {
                    region.AddLabelEntity(entityBase, labelNumber, columnFormat.ZoneId.Value);
                }
            }
            else
            {
                // Only placements linked to a template object, through the format or the entity,
                // look for an entity to displace; the match uses the entity's own
                // TemplateObjectId.
                if (!(columnFormat == null || columnFormat.TemplateObjectId.Equals(Guid.Empty)) || !entityBase.TemplateObjectId.Equals(Guid.Empty))
                {
                    LabelContent labelContent = region.LabelContents.CreateLabelContent(labelNumber);
                    EntityBase oldEntity = labelContent.LabelEntities.FirstOrDefault(e => e.TemplateObjectId == entityBase.TemplateObjectId);
                    if (oldEntity != null)
                    {
                        region.RemoveLabelEntity(oldEntity, labelNumber);
                        DeletedEntity deletedEntity = new DeletedEntity(oldEntity, region, labelNumber);
                        deletedEntities.Add(deletedEntity);
                    }
                }
                region.AddLabelEntity(entityBase, labelNumber);
            }

            return deletedEntities;
        }

        /// <summary>
        /// Returns early when there is no format or no default properties, leaving bounds untouched
        /// too.
        /// </summary>
        private void RestoreColumnFormatProperties(EntityBase entityBase, ColumnFormat format)
        {
            if (format == null || format.DefaultProperties == null) return;

            format.DefaultProperties.ApplyTo(entityBase);
            if (format.EntityBounds.HasValue)
            {
                Rect entityBounds = format.EntityBounds.Value;
                entityBase.Position = entityBounds.Location;
                entityBase.Width = entityBounds.Width;
                entityBase.Height = entityBounds.Height;
            }
        }

        /// <summary>
        /// Chooses the prototype in this order: the default prototype if set; else, for a format
        /// with a template object, a clone of the non-container template entity with that ID, or a
        /// new factory entity of the format's type; else a factory entity of the format's type or a
        /// fixed default type. Factory entities are initialized, and template-based ones take the
        /// format's TemplateObjectId.
        /// </summary>
        private EntityBase SetupPrototype(ColumnFormat columnFormat, Design design)
        {
            EntityBase entityBase = GetDefaultEntityProtoType();

            if (entityBase == null)
            {
                if (columnFormat != null && !columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    entityBase = (from region in design.TemplateRegions
                                  from entity in region.LabelEntities.GetNonContainerEntities()
                                  where entity.ID.Equals(columnFormat.TemplateObjectId)
                                  select entity.Clone())
                        .FirstOrDefault();

                    if (entityBase == null)
                    {
                        entityBase = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                        entityBase.Initialize();
                    }

                    entityBase.TemplateObjectId = columnFormat.TemplateObjectId;
                }
                else
                {
                    entityBase = EntityFactory.GetLabelObject(columnFormat?.EntityTypeId ?? new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
                    entityBase.Initialize();
                }
            }

            // A format fixes the parent region by SideIndex; without one an existing parent region
            // is kept and only a missing one falls back to the first region.
            if (columnFormat != null)
                entityBase.ParentRegion = design.Regions[columnFormat.SideIndex];
            else if (entityBase.ParentRegion == null)
                entityBase.ParentRegion = design.Regions.First();

            if (columnFormat != null)
            {
                if (columnFormat.DefaultProperties != null)
                {
                    columnFormat.DefaultProperties.ApplyTo(entityBase);
                }

                if (columnFormat.ZoneId.HasValue)
                {
                    // The zone line number is set only on rich text entities; other types keep
                    // theirs.
                    RichTextEntity rte = entityBase as RichTextEntity;
                    if (rte != null)
                    {
                        rte.LineNumber = columnFormat.LineNumber.Value;
                    }
                }

                if (columnFormat.EntityBounds.HasValue)
                {
                    Rect entityBounds = columnFormat.EntityBounds.Value;
                    entityBase.Position = entityBounds.Location;
                    entityBase.Width = entityBounds.Width;
                    entityBase.Height = entityBounds.Height;
                }

                if (columnFormat.RotationAnchor.HasValue)
                {
                    entityBase.SetRotationAnchorPoint(columnFormat.RotationAnchor);
                }
            }

            return entityBase;
        }

        #endregion
    }
}
