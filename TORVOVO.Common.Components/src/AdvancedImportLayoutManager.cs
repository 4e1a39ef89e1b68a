/*
 * Lays out imported table data onto label designs. For every data column and each of its column
 * formats, Apply builds one prototype entity, clones it per row, binds the clone to its row and
 * column, and places copies onto the labels listed in affectedLabelNumbers. AddEntityToRegion does
 * the placing: either into a zone container on the label, replacing the text on the same line, or
 * straight onto the label, replacing an entity from the same template. Barcode human-readable
 * entities, mirror-linked zones, duplication onto a second side and per-row copy counts are
 * handled along the way. If SetDefaultEntityProtoType has been called, its prototype is used;
 * otherwise SetupPrototype builds one per format from the design or the entity factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrintEngine.UDF;
using PrintEngine.Common;
using PrintEngine.LabelEditor;
using System.Windows;
using PrintEngine.Renderers;
using PrintEngine.BarcodeLibrary;
using PrintEngine.UDF.Databinding;

namespace TORVOVO.Common.Components
{
    [Serializable]
    public class AdvancedImportLayoutManager : IUdfDataLayoutManager
    {
        public const int MaxNumberOfLabels = 10000;
        public const int MinLabelCopies = 1;
        /// <summary>
        /// Upper bound for a label's copy count taken from the copies column.
        /// </summary>
        public const int MaxLabelCopies = 999;
        private static readonly Guid _id = PrintEngine.LabelEditor.Constants.AdvancedImportLayoutManagerId;
        /// <summary>
        /// Prototype set through SetDefaultEntityProtoType. When null, SetupPrototype builds a
        /// prototype per column format instead. Whether it is null is also passed to
        /// AddHumanReadableEntitiesPrototypes.
        /// </summary>
        private EntityBase DefaultEntityProtoType;
        /// <summary>
        /// Human-readable prototypes derived from the default prototype and refreshed together with
        /// it. Apply uses them for each bound clone.
        /// </summary>
        private IEnumerable<EntityBase> DefaultHumanReadablePrototypes;
        private int StartingLabelNumber { get; set; }

        /// <summary>
        /// Design rotation in degrees. SetupPrototype turns it into a print rotation of (360 -
        /// Rotation) % 360 for factory-made entities without a template.
        /// </summary>
        public double Rotation { get; set; }

        public Guid Id
        {
            get { return _id; }
        }

        /// <summary>
        /// Replaces the default prototype and recomputes its human-readable prototypes in the same
        /// call, so the two stay in step.
        /// </summary>
        public void SetDefaultEntityProtoType(EntityBase entityBase)
        {
            DefaultEntityProtoType = entityBase;
            DefaultHumanReadablePrototypes = DataLayoutManagerHelper.GetDefaultHumanReadableEntityProtoTypes(entityBase);
        }

        public EntityBase GetDefaultEntityProtoType()
        {
            return DefaultEntityProtoType;
        }

        /// <summary>
        /// Places one entity per column, format, sequence repeat, row and copy, and returns every
        /// entity that placement replaced. Each format restarts reading affectedLabelNumbers at
        /// index 0, so the array needs at least SequenceRepeats × RowCount × NumberOfCopies
        /// entries.
        /// </summary>
        public IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            var deletedEntities = new List<DeletedEntity>();
            // Callers must pass a non-empty list; its first number is kept as the starting label
            // number.
            StartingLabelNumber = affectedLabelNumbers[0];

            foreach (var udfDataColumnInfo in udfDataScheme.Columns)
            {
                // Single throws when the result table has no column with this name, or more than
                // one. The index found here is stored on each bound entity as DataColumn.
                var dataColumnMetadata = udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataColumnInfo.Name);
                int dataColumnIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(dataColumnMetadata);

                // -1 means there is no copies column. Otherwise this holds the index of the column
                // whose text gives each row's copy count.
                int dataColumnIndexForLabelCopies = -1;
                if (!string.IsNullOrEmpty(udfDataScheme.LabelCopiesColumnName))
                {
                    var copiesColumn = udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataScheme.LabelCopiesColumnName);
                    dataColumnIndexForLabelCopies = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(copiesColumn);
                }

                foreach (var format in udfDataColumnInfo.ColumnFormats)
                {
                    // Counts the label slots this format has already used. It advances by
                    // NumberOfCopies per row, across sequence repeats too, so each row lands on
                    // fresh labels.
                    int labelCopiesCounter = 0;

                    // One prototype per format. Each row clones it, so per-row changes never reach
                    // the prototype.
                    var entityPrototype = SetupPrototype(format, design);

                    for (int sequenceNo = 0; sequenceNo < udfDataScheme.DataPlacement.SequenceRepeats; sequenceNo++)
                    {
                        for (int rowNo = 0; rowNo < udfDataScheme.ResultTable.RowCount; rowNo++)
                        {
                            var data = udfDataScheme.ResultTable.GetRecord(dataColumnIndex, rowNo);

                            var labelEntity = entityPrototype.Clone();
                            var dbEntity = labelEntity as IDataBoundEntity;
                            // Every clone must be data-bound, because the scheme, row, column and
                            // format index are stored on it.
                            if (dbEntity == null)
                            {
                                throw new InvalidOperationException();
                            }
                            dbEntity.DataSchemeId = udfDataScheme.SchemeId;
                            dbEntity.DataColumn = dataColumnIndex;
                            dbEntity.DataRow = rowNo;
                            dbEntity.ColumnFormatIndex = udfDataColumnInfo.GetFormatIndex(format);
                            SetValueFromData(dbEntity, data);
                            // Runs after the value is set, so the format's stored properties and
                            // bounds are applied on top of it.
                            RestoreColumnFormatProperties(labelEntity, format);

                            // set Human readable
                            var lentity = dbEntity as EntityBase;
                            // Human-readable prototypes are only looked up when the entity is an
                            // EntityBase; otherwise null is passed on.
                            var hredentities = dbEntity is EntityBase
                                ? BarcodeHumanReadableEntitiesHelper.GetHumanReadablePrototypeList(lentity, DefaultHumanReadablePrototypes)
                                : null;

                            try
                            {
                                // Only barcodes with a non-empty value are adjusted.
                                if (dbEntity is BarcodeEntity && ((BarcodeEntity)dbEntity).Value != string.Empty)
                                {
                                    BarcodeLayoutHelper.AdjustBarcode((BarcodeEntity)dbEntity);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure whose inner exception is an encoding, invalid-length
                                // or argument error is swallowed, so the row is still placed with
                                // the unadjusted barcode. Any other failure is rethrown.
                                if (!(ex.InnerException is EncodingException) && !(ex.InnerException is InvalidLengthException) && !(ex.InnerException is ArgumentException))
                                {
                                    throw;
                                }
                            }

                            // Override the number of copies from data
                            int drLabelCopies = 1;
                            if (dataColumnIndexForLabelCopies != -1)
                            {
                                // A failed parse leaves drLabelCopies at 0, and the clamp further
                                // down turns that into 1.
                                int.TryParse(udfDataScheme.ResultTable.GetRecord(dataColumnIndexForLabelCopies, rowNo).Text, out drLabelCopies);
                            }
                            for (int labelCopyNumber = 0; labelCopyNumber < udfDataScheme.DataPlacement.NumberOfCopies; labelCopyNumber++)
                            {
                                // Example: with NumberOfCopies 2 and three rows, the rows read
                                // indices 0-1, 2-3 and 4-5. With LabelNumberOffset 1 and
                                // affectedLabelNumbers {1,2,3,4,5,6}, the second row goes to
                                // labels 4 and 5.
                                int labelNumber = affectedLabelNumbers[labelCopyNumber + labelCopiesCounter] + format.LabelNumberOffset;

                                // SideIndex picks the design region that the format belongs to.
                                var targetRegion = design.Regions[format.SideIndex];
                                // Each copy gets its own clone, so one instance is never placed on
                                // two labels.
                                var entityToAdd = labelEntity.Clone();
                                deletedEntities.AddRange(AddEntityToRegion(entityToAdd, targetRegion, labelNumber, format));

                                // Add the human prototypes
                                BarcodeHumanReadableEntitiesHelper.AddHumanReadableEntitiesPrototypes(entityToAdd, hredentities, labelNumber,
                                    this.DefaultEntityProtoType != null);
                                // Adds the human-readable entities attached by the previous call
                                // to the same label, in the region of entityToAdd.
                                AddHumanReadableEntityToRegion(entityToAdd, labelNumber, format, deletedEntities);

                                // When the region uses mirror links and the new entity sits inside
                                // a zone container, a twin is placed in another zone of the same
                                // label. The two entities are then linked to each other by ID
                                // through the MirrorLinksToEntities property.
                                if (targetRegion.HasMirrorLinkedEntities && targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Any(zce => zce.LabelEntities.Any(rte => rte.ID == entityToAdd.ID)))
                                {
                                    var originalZoneContainer = targetRegion.LabelEntities.OfType<ZoneContainerEntity>()
                                        .Where(zce => zce.LabelEntities.Any(rte => rte.ID == entityToAdd.ID))
                                        .FirstOrDefault();

                                    var newZoneContainer = targetRegion.LabelContents.Where(lc => lc.LabelNumber == labelNumber)
                                        .FirstOrDefault()
                                        .LabelEntities.OfType<ZoneContainerEntity>()
                                        .Where(le => le.ID != originalZoneContainer.ID).FirstOrDefault();


                                    var targetEntity = entityToAdd.Clone();
                                    var newFormat = format.Clone();

                                    // This label has no other zone container yet. The original
                                    // container is cloned and given the ZoneId of a different zone
                                    // container in the region, and the twin's format is pointed at
                                    // that zone.
                                    if (newZoneContainer == null)
                                    {
                                        Guid zoneId = targetRegion.LabelEntities.OfType<ZoneContainerEntity>()
                                                        .Where(z => z.ZoneId != originalZoneContainer.ZoneId)
                                                        .FirstOrDefault().ZoneId;
                                        newZoneContainer = (ZoneContainerEntity)originalZoneContainer.Clone(false);
                                        newZoneContainer.ZoneId = zoneId;
                                        newFormat.ZoneId = zoneId;
                                    }
                                    else
                                    {
                                        newFormat.ZoneId = newZoneContainer.ZoneId;
                                    }

                                    deletedEntities.AddRange(AddEntityToRegion(targetEntity, targetRegion, labelNumber, newFormat));

                                    ((EntityWithDynamicProperties)targetEntity).SetProperty("MirrorLinksToEntities", entityToAdd.ID.ToString());
                                    ((EntityWithDynamicProperties)entityToAdd).SetProperty("MirrorLinksToEntities", targetEntity.ID.ToString());
                                }

                                // Duplication onto the other side uses a fresh clone of the bound
                                // entity with the same format. It skips human-readable entities
                                // and mirror twins.
                                var otherRegion = design.Regions.FirstOrDefault(region => region != targetRegion);
                                if (udfDataScheme.DataPlacement.DuplicateDataOnSecondSide && otherRegion != null)
                                {
                                    deletedEntities.AddRange(AddEntityToRegion(labelEntity.Clone(), otherRegion, labelNumber, format));
                                }

                                if (dataColumnIndexForLabelCopies != -1)
                                {
                                    // Copy counts are stored on the label content; a label with no
                                    // content is left alone.
                                    var content = targetRegion.LabelContents.Find(labelNumber);
                                    if (content != null)
                                    {
                                        // Clamps the count into 1..MaxLabelCopies: 0 or a failed
                                        // parse gives 1, 1500 gives 999, and 5 stays 5.
                                        content.LabelCopies = drLabelCopies < 1 ? 1 :
                                            drLabelCopies > AdvancedImportLayoutManager.MaxLabelCopies ? AdvancedImportLayoutManager.MaxLabelCopies : drLabelCopies;
                                    }
                                }
                            }

                            // Moves the next row past the label slots this row has just used.
                            labelCopiesCounter += udfDataScheme.DataPlacement.NumberOfCopies;
                        }
                    }
                }
            }

            foreach (var region in design.Regions)
            {
                // After all placements, label contents left without entities are dropped from
                // every region.
                region.LabelContents.RemoveEmptyContents();
            }

            return deletedEntities;
        }

        /// <summary>
        /// Overridable step that turns a row's rich-text record into the entity's value; the base
        /// version hands the record to the entity.
        /// </summary>
        protected virtual void SetValueFromData(IDataBoundEntity dbEntity, RichTextDocument data)
        {
            dbEntity.SetValueFromData(data);
        }

        /// <summary>
        /// Places every human-readable entity of entityBase in entityBase's own ParentRegion, using
        /// the same column format so zone rules apply to them too. Whatever they replace is added
        /// to deletedEntities.
        /// </summary>
        private void AddHumanReadableEntityToRegion(EntityBase entityBase, int labelNumber, ColumnFormat columnFormat,
            List<DeletedEntity> deletedEntities)
        {
            foreach (var hrEntity in entityBase.GetAllHumanReadableEntities())
            {
                deletedEntities.AddRange(
                    AddEntityToRegion(hrEntity, entityBase.ParentRegion, labelNumber, columnFormat));
            }
        }

        private string ReplaceEnterOnSpace(string str)
        {
            return str.Replace(Environment.NewLine, " ");
        }

        /// <summary>
        /// Places entityBase on one label and returns what it replaced. A format with a ZoneId puts
        /// the entity into that zone container, building the label from a cloned container when it
        /// is missing; otherwise the entity goes onto the label directly.
        /// </summary>
        private IEnumerable<DeletedEntity> AddEntityToRegion(EntityBase entityBase, Region region, int labelNumber, ColumnFormat columnFormat)
        {
            ExceptionHelper.EnsureArgumentNotNull(entityBase, "entityBase");
            ExceptionHelper.EnsureArgumentNotNull(region, "region");
            ExceptionHelper.EnsureArgumentNotNull(columnFormat, "columnFormat");

            var deletedEntities = new List<DeletedEntity>();
            // With a ZoneId set, creating a missing label below casts entityBase.Parent to
            // ZoneContainerEntity.
            if (columnFormat.ZoneId != null)
            {
                LabelContent label = region.LabelContents.Find(labelNumber);
                // There is no content for this label yet. It is built from a copy of entityBase's
                // parent zone container, so the zone exists to receive the entity.
                if (label == null)
                {
                    List<int> listWithTarget = new List<int>();
                    listWithTarget.Add(labelNumber);

                    //Creating an empty copy from the original ZoneContainer
                    var clone = (ZoneContainerEntity)entityBase.Parent.Clone();
                    clone.LabelEntities.Clear();

                    // Clones the original ZoneContainer's entities
                    foreach (EntityBase eb in ((ZoneContainerEntity)entityBase.Parent).LabelEntities)
                    {
                        clone.AddLabelEntity(eb.Clone());
                    }

                    if (!clone.IsTemplate)
                    {
                        // EntityBase is a design and all the contents of the clone should be empty 
                        foreach (EntityBase eb in clone.LabelEntities)
                        {
                            if (!eb.IsTemplate)
                            {
                                ((RichTextEntity)eb).Value.Text = "";
                            }
                        }
                    }
                    else
                    {
                        // EntityBase is a duplicator -- the content in the clone should be similar to entityBase
                        // Currently there isn't a way to connect Design's entities with LabelText's entities.
                        // Therefore comparing LineNumbers is the next best thing.
                        var line = clone.LabelEntities.FirstOrDefault(x => x is RichTextEntity && ((RichTextEntity)x).LineNumber == columnFormat.LineNumber) as RichTextEntity;
                        // Blanks the matching line and clears its DataSchemeId, so the new bound
                        // entity takes its place.
                        if (line != null)
                        {
                            line.Value.Text = "";
                            line.DataSchemeId = Guid.Empty;
                        }
                    }

                    // Adds the container to the single label in listWithTarget. The content is
                    // looked up again because this add creates it.
                    region.AddLabelEntity(clone, listWithTarget);

                    label = region.LabelContents.Find(labelNumber);
                }

                if (label != null)
                {
                    // Finds the zone by ZoneId. LineNumber is read with .Value below, so it must
                    // have a value on this path.
                    ZoneContainerEntity zceFirstCurrentList = label.LabelEntities.FindZoneContainer((Guid)columnFormat.ZoneId);
                    if (zceFirstCurrentList != null)
                    {
                        RichTextEntity eSearchEntity = zceFirstCurrentList.LabelEntities.OfType<RichTextEntity>()
                            .Where(r => r.LineNumber == columnFormat.LineNumber.Value).FirstOrDefault();

                        if (zceFirstCurrentList.IsWiremarked)
                        {
                            if (columnFormat.LineNumber.Value > zceFirstCurrentList.LineNumberOfLastOriginalText)
                            {
                                zceFirstCurrentList.LineNumberOfLastOriginalText = columnFormat.LineNumber.Value;
                            }
                        }

                        // An existing text on the same line is replaced. Its mirror link is copied
                        // onto the new entity first, so the link survives the swap.
                        if (eSearchEntity != null)
                        {
                            if (eSearchEntity.HasMirrorLinkedEntitiesKey())
                            {
                                string mirrorLinksToEntities = eSearchEntity.GetStringProperty("MirrorLinksToEntities");
                                ((EntityWithDynamicProperties)entityBase).SetProperty("MirrorLinksToEntities", mirrorLinksToEntities);
                            }

                            region.RemoveLabelEntity(eSearchEntity, labelNumber, (Guid)columnFormat.ZoneId, false);

                            // The record keeps the zone and, for wiremarked zones only, the last
                            // original line number.
                            deletedEntities.Add(new DeletedEntity(eSearchEntity, eSearchEntity.ParentRegion, labelNumber, (Guid)columnFormat.ZoneId,
                                zceFirstCurrentList.IsWiremarked ? (int?)zceFirstCurrentList.LineNumberOfLastOriginalText : null));
                        }
                    }
                }

                // The new entity is added to the zone whether or not an old line was removed.
                region.AddLabelEntity(entityBase, labelNumber, (Guid)columnFormat.ZoneId);

                label = region.LabelContents.Find(labelNumber);
                // Wiremark status is read from the zone of the label just filled; restarting the
                // mode makes it take in the new line.
                var filledZone = label != null ? label.LabelEntities.FindZoneContainer((Guid)columnFormat.ZoneId) : null;
                if (filledZone != null && filledZone.IsWiremarked)
                {
                    PrintEngine.Renderers.StackedTextHelper.StopWiremarkMode(region, (Guid)columnFormat.ZoneId, labelNumber);
                    PrintEngine.Renderers.StackedTextHelper.StartWiremarkMode(region, (Guid)columnFormat.ZoneId, labelNumber);
                }
            }
            else // entityBase is not a ZoneContainer
            {
                // Replacing a template entity happens only when both the format and the entity
                // carry a template ID.
                if (!columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    // When the entity is part of a template, and the labelNumber entity already
                    // has such version for the same template, delete the old entity, to avoid duplicates
                    if (!entityBase.TemplateObjectId.Equals(Guid.Empty))
                    {
                        // Looks first for an entity on this label with the same template ID, then
                        // falls back to the entity's template entity. Whichever is found is
                        // removed and recorded.
                        var templateMatchingEntity = region.LabelContents.CreateLabelContent(labelNumber).LabelEntities
                            .FirstOrDefault(e => e.TemplateObjectId == entityBase.TemplateObjectId);
                        if (templateMatchingEntity == null)
                            templateMatchingEntity = entityBase.GetTemplateEntity<EntityBase>();
                        if (templateMatchingEntity != null)
                        {
                            region.RemoveLabelEntity(templateMatchingEntity, labelNumber);
                            deletedEntities.Add(new DeletedEntity(templateMatchingEntity, region, labelNumber));
                        }
                    }
                }
                // The entity is added in every case of this branch.
                region.AddLabelEntity(entityBase, labelNumber);
            }

            return deletedEntities;
        }

        private int GetEndLabelNumber(DataPlacementInfo placementInfo, int rowCount)
        {
            return Math.Min(rowCount * placementInfo.NumberOfCopies * placementInfo.LabelStep, 9999);
        }

        /// <remarks>
        /// The value of entity's position is considered relative to Region's origin
        /// </remarks>
        private void RestoreColumnFormatProperties(EntityBase entityBase, ColumnFormat format)
        {
            if (format == null || format.DefaultProperties == null)
            {
                return;
            }

            format.DefaultProperties.ApplyTo(entityBase);

            if (format.EntityBounds.HasValue)
            {
                var bounds = format.EntityBounds.Value;
                entityBase.Position = bounds.Location;
                entityBase.Width = bounds.Width;
                entityBase.Height = bounds.Height;
            }
        }

        /// <summary>
        /// Builds the prototype for a column format. A set default prototype is used as is.
        /// Otherwise, a template format clones the entity whose ID matches TemplateObjectId,
        /// searching design regions before template regions, and falls back to a factory object of
        /// EntityTypeId. A non-template format gets a factory object with the print rotation. The
        /// format's side, default properties, line number, bounds and rotation anchor are then
        /// applied.
        /// </summary>
        private EntityBase SetupPrototype(ColumnFormat columnFormat, Design design)
        {
            var entityBase = GetDefaultEntityProtoType();
            // For example, a Rotation of 90 gives 270, and 0 gives 0.
            double printRotation = (360 - Rotation) % 360;
            if (entityBase == null)
            {
                EntityBase templateEntity = null;
                if (!columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    templateEntity = design.Regions.SelectMany(r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e)
                        .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));
                    if (templateEntity == null)
                    {
                        templateEntity = design.TemplateRegions.SelectMany(r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e)
                            .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));
                    }
                    if (templateEntity != null)
                    {
                        entityBase = templateEntity.Clone();
                    }
                    else
                    {
                        entityBase = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                        entityBase.Initialize();
                    }
                    // TemplateObjectId is set even when the factory fallback was used, so
                    // AddEntityToRegion later treats the entity as template-based.
                    entityBase.TemplateObjectId = columnFormat.TemplateObjectId;
                }
                else
                {
                    entityBase = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                    entityBase.Rotation = printRotation;
                    entityBase.Initialize();
                }
            }
            entityBase.ParentRegion = design.Regions[columnFormat.SideIndex];
            if (columnFormat.DefaultProperties != null)
            {
                columnFormat.DefaultProperties.ApplyTo(entityBase);
            }

            if (columnFormat.ZoneId != null)
            {
                // entityBase is de facto a prototype entity
                if (entityBase is RichTextEntity textEntity)
                {
                    // AddEntityToRegion matches zone text entities by LineNumber, so the prototype
                    // carries the format's line. LineNumber must be set whenever ZoneId is.
                    textEntity.LineNumber = (int)columnFormat.LineNumber;
                }
            }

            // Bounds are applied here even when DefaultProperties is null, unlike in
            // RestoreColumnFormatProperties.
            if (columnFormat.EntityBounds != null)
            {
                var bounds = columnFormat.EntityBounds.Value;
                entityBase.Position = bounds.Location;
                entityBase.Width = bounds.Width;
                entityBase.Height = bounds.Height;
            }

            if (columnFormat.RotationAnchor != null)
            {
                entityBase.SetRotationAnchorPoint(columnFormat.RotationAnchor);
            }
            return entityBase;
        }

    }
}
