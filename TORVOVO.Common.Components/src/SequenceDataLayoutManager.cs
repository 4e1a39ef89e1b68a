/*
 * Lays out data-bound label entities in plain sequence: for each column format of the data scheme,
 * every row of the result table is placed on successive label numbers, once for each copy. Apply
 * drives the work. SetupPrototype builds one prototype per column format, each row gets a clone
 * bound to its cell, and AddEntityToRegion places every copy into the region's label contents.
 * Placement either replaces a line inside a zone container or replaces an entity cloned from a
 * template object. Every replaced entity is collected and returned as a DeletedEntity. A default
 * prototype, together with the human-readable prototypes derived from it, can be stored beforehand
 * through SetDefaultEntityProtoType, and SetupPrototype and Apply read it on each call.
 */
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// This is the IUdfDataLayoutManager implementation for naive label sequencing.
    /// </summary>
    [Serializable]
    public class SequenceDataLayoutManager : IUdfDataLayoutManager
    {
        /// <summary>
        /// Upper limit on labels. GetEndLabelNumber clamps its result to one less than this value.
        /// </summary>
        public const int MaxNumberOfLabels = 10000;
        private static readonly Guid _id = PrintEngine.LabelEditor.Constants.SequenceLayoutManagerId;

        public Guid Id => _id;

        /// <summary>
        /// When set, this replaces the per-column-format entity lookup in SetupPrototype. Its
        /// non-null state is also passed on when human-readable prototypes are attached.
        /// </summary>
        private EntityBase DefaultEntityProtoType;
        private IEnumerable<EntityBase> DefaultHumanReadablePrototypes;
        private int StartingLabelNumber { get; set; }
        public void SetDefaultEntityProtoType(EntityBase entityBase)
        {
            DefaultEntityProtoType = entityBase;
            // The human-readable prototypes are derived once here and reused for every row that
            // Apply places.
            DefaultHumanReadablePrototypes = DataLayoutManagerHelper.GetDefaultHumanReadableEntityProtoTypes(entityBase);
        }

        public EntityBase GetDefaultEntityProtoType()
        {
            return DefaultEntityProtoType;
        }

        /// <summary>
        /// The array must hold at least rows × copies entries, because every column format reads
        /// its label numbers from index 0 upward.
        /// </summary>
        public IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            // The first affected label is kept for the whole call. An empty array throws here.
            StartingLabelNumber = affectedLabelNumbers[0];
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
            // Barcode size results are shared across every row and column placed during one call.
            var barcodeWidthHeightDict = new Dictionary<Tuple<int, BarcodeType>, double[]>();
            foreach (DataSourceColumnMetadata column in udfDataScheme.Columns)
            {
                // This index is used both to read cells from ResultTable and as the DataColumn
                // stored on each bound entity.
                int tableColumnIndex = udfDataScheme.TableToUse.Columns.IndexOf(column);
                foreach (ColumnFormat cFormat in column.ColumnFormats)
                {
                    // This index into affectedLabelNumbers restarts for each column format, so all
                    // formats fill the same label slots row by row.
                    int startingLabelNumber = 0;
                    EntityBase proto = SetupPrototype(cFormat, design);
                    for (int dataCounter = 0; dataCounter < udfDataScheme.ResultTable.RowCount; dataCounter++)
                    {
                        RichTextDocument readValue = udfDataScheme.ResultTable.GetRecord(tableColumnIndex, dataCounter);
                        EntityBase entityTobeAdded = proto.Clone();
                        var iADBEntity = entityTobeAdded as IDataBoundEntity;
                        if (iADBEntity == null)
                        {
                            // Every prototype must support data binding; otherwise the whole call
                            // stops here.
                            throw new InvalidOperationException();
                        }

                        iADBEntity.DataSchemeId = udfDataScheme.SchemeId;
                        iADBEntity.DataColumn = tableColumnIndex;
                        iADBEntity.DataRow = dataCounter;
                        iADBEntity.ColumnFormatIndex = column.GetFormatIndex(cFormat);

                        SetValueFromData(iADBEntity, readValue);

                        // The list is computed once per row and shared by all copies of that row.
                        var humanReadableList = iADBEntity is EntityBase entityBase ? BarcodeHumanReadableEntitiesHelper.GetHumanReadablePrototypeList(entityBase, DefaultHumanReadablePrototypes) : null;

                        try
                        {
                            // Barcodes with an empty value skip the size adjustment.
                            if (iADBEntity is BarcodeEntity barcodeEntity && barcodeEntity.Value != string.Empty)
                            {
                                BarcodeLayoutHelper.AdjustBarcodeAndEnforceMinMaxBounds(barcodeEntity, 0, barcodeWidthHeightDict);
                            }
                        }
                        catch (Exception barcodeEncodingException)
                        {
                            // Encoding, length and argument failures are swallowed and the barcode
                            // is still placed, with its label left invalid. Any other exception is
                            // rethrown with `throw;`, which keeps its stack trace.
                            if (barcodeEncodingException.InnerException is PrintEngine.BarcodeLibrary.EncodingException ||
                              barcodeEncodingException.InnerException is PrintEngine.BarcodeLibrary.InvalidLengthException ||
                              barcodeEncodingException.InnerException is ArgumentException)
                            {
                                // Barcode was not created correctly => Label cannot be valid.
                            }
                            else
                            {
                                throw;
                            }
                        }

                        if (iADBEntity is RichTextEntity rte && rte.AutoFit)
                        {
                            if (RendererFactory.GetRenderer(rte.TypeId) is ITextRenderer renderer)
                            {
                                var textBoxSize = new Size(rte.Width, rte.Height);
                                // The box is converted from inches to dots before it is handed to
                                // the renderer for autofit.
                                textBoxSize = textBoxSize.InchesToDots();
                                renderer.AutoFitTextToBounds(rte, textBoxSize);
                            }
                        }

                        for (int copyCounter = 0; copyCounter < udfDataScheme.DataPlacement.NumberOfCopies; copyCounter++)
                        {
                            // Example: with 2 copies and a LabelNumberOffset of 1, row 0 uses
                            // affectedLabelNumbers[0] and [1], row 1 uses [2] and [3], and each of
                            // these is increased by 1.
                            int labelNumber = affectedLabelNumbers[copyCounter + startingLabelNumber] + cFormat.LabelNumberOffset;
                            Region targetRegion = design.Regions[cFormat.SideIndex];
                            // Each copy gets its own clone, so entityTobeAdded stays unchanged as
                            // the source for later copies and the second-side duplicate.
                            EntityBase entityToAdd = entityTobeAdded.Clone();

                            var deletedEntitiesFromLastRead = AddEntityToRegion(entityToAdd, targetRegion, labelNumber, cFormat);
                            deletedEntities.AddRange(deletedEntitiesFromLastRead);

                            // Human-readable entities are attached to this copy first, and the
                            // next call then places them on the same label.
                            BarcodeHumanReadableEntitiesHelper.AddHumanReadableEntitiesPrototypes(entityToAdd, humanReadableList, labelNumber, DefaultEntityProtoType != null);
                            AddHumanReadableEntityToRegion(entityToAdd, labelNumber, cFormat, deletedEntities);
                            if (targetRegion.HasMirrorLinkedEntities && targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Any())
                            {
                                // Finds the zone container in the region whose children include an
                                // entity with this entity's ID.
                                ZoneContainerEntity originalZoneContainer = targetRegion.LabelEntities.OfType<ZoneContainerEntity>()
                                       .Where(zce => zce.LabelEntities.Any(entity => entity.ID == entityToAdd.ID))
                                   .FirstOrDefault();

                                // On the label just filled, picks a zone container other than that
                                // original one to receive the mirror copy.
                                ZoneContainerEntity containerEntity = originalZoneContainer == null ? null : targetRegion.LabelContents.Where(lc => lc.LabelNumber == labelNumber)
                                        .FirstOrDefault()
                                        .LabelEntities.OfType<ZoneContainerEntity>()
                                    .Where(le => le.ID != originalZoneContainer.ID).FirstOrDefault();

                                if (containerEntity != null)
                                {
                                    EntityBase entityToMirror = entityToAdd.Clone();
                                    // The cloned format keeps the line and label offset but points
                                    // at the other zone, so the shared cFormat stays unchanged.
                                    ColumnFormat cFormatClone = cFormat.Clone();
                                    cFormatClone.ZoneId = containerEntity.ZoneId;
                                    deletedEntitiesFromLastRead = AddEntityToRegion(entityToMirror, targetRegion, labelNumber, cFormatClone);
                                    deletedEntities.AddRange(deletedEntitiesFromLastRead);
                                    ((EntityWithDynamicProperties)entityToMirror).SetProperty("MirrorLinksToEntities", entityToAdd.ID.ToString());
                                    ((EntityWithDynamicProperties)entityToAdd).SetProperty("MirrorLinksToEntities", entityToMirror.ID.ToString());
                                }
                            }

                            // DUPLICATES
                            if (udfDataScheme.DataPlacement.DuplicateDataOnSecondSide)
                            {
                                // The first region other than the target is used. The same column
                                // format is applied, so the zone, line and offset are the same on
                                // that side.
                                Region otherRegion = design.Regions.FirstOrDefault(region => region != targetRegion);
                                deletedEntitiesFromLastRead = AddEntityToRegion(entityTobeAdded.Clone(), otherRegion, labelNumber, cFormat);
                                deletedEntities.AddRange(deletedEntitiesFromLastRead);
                            }
                        }

                        // Moves past the slots used by this row's copies.
                        startingLabelNumber += udfDataScheme.DataPlacement.NumberOfCopies;
                    }
                }
            }
            foreach (Region region in design.Regions)
            {
                // Label contents left with no entities after the replacements are removed from
                // every region.
                region.LabelContents.RemoveEmptyContents();
            }
            return deletedEntities;
        }

        /// <summary>
        /// Subclasses can override this to change how a cell's rich text is written into the bound
        /// entity.
        /// </summary>
        protected virtual void SetValueFromData(IDataBoundEntity dbEntity, RichTextDocument data)
        {
            dbEntity.SetValueFromData(data);
        }

        /// <summary>
        /// Each human-readable entity goes into its owner's ParentRegion on the same label with the
        /// same column format, and its deletions are appended to the caller's list.
        /// </summary>
        private void AddHumanReadableEntityToRegion(EntityBase entityBase, int labelNumber, ColumnFormat columnFormat, List<DeletedEntity> deletedEntities)
        {
            foreach (RichTextEntity humanReadableEntity in entityBase.GetAllHumanReadableEntities())
            {
                deletedEntities.AddRange(AddEntityToRegion(humanReadableEntity, entityBase.ParentRegion, labelNumber, columnFormat));
            }
        }

        /// <summary>
        /// Places one entity on one label and returns what it replaced. A zone ID routes the entity
        /// into a line of a zone container. Without one, the entity is added directly after
        /// removing any entity cloned from the same template object.
        /// </summary>
        private IEnumerable<DeletedEntity> AddEntityToRegion(EntityBase entityBase, Region region, int labelNumber, ColumnFormat columnFormat)
        {
            List<DeletedEntity> deletedEntities = new List<DeletedEntity>();
            if (columnFormat.ZoneId != null)
            {
                // Looks up the label content for this label number, which may not exist yet.
                LabelContent targetLabelContent = region.LabelContents.Find(labelNumber);
                //check for zone container entity to add
                if (targetLabelContent == null)
                {
                    //No label content for that label number so we'll need to add a new one.
                    List<int> affectedLabelNumbers = new List<int>();
                    affectedLabelNumbers.Add(labelNumber);

                    //create new zone container to use from existing
                    ZoneContainerEntity newZoneContainer = (ZoneContainerEntity)entityBase.Parent.Clone();
                    // The clone's children are replaced with fresh clones of the original
                    // container's children, so the new label does not share entities with the
                    // source label.
                    newZoneContainer.LabelEntities.Clear();

                    foreach (var originalEntity in ((ZoneContainerEntity)entityBase.Parent).LabelEntities)
                    {
                        newZoneContainer.AddLabelEntity(originalEntity.Clone());
                    }
                    // In a non-template container, the text of every non-template line is blanked
                    // while its formatting is kept. In a template container, only the line this
                    // format targets is blanked and unbound, by setting its DataSchemeId to
                    // Guid.Empty.
                    if (!newZoneContainer.IsTemplate)
                    {
                        // #general - Clear content but not formatting.
                        foreach (var entity in newZoneContainer.LabelEntities)
                        {
                            if (!entity.IsTemplate)
                            {
                                ((RichTextEntity)entity).Value.Text = "";
                            }
                        }
                    }
                    else
                    {
                        var rte = newZoneContainer.LabelEntities.FirstOrDefault(x => x is RichTextEntity richText && richText.LineNumber == columnFormat.LineNumber) as RichTextEntity;
                        if (rte != null)
                        {
                            rte.Value.Text = "";
                            rte.DataSchemeId = Guid.Empty;
                        }
                    }

                    // Creates the label content for this label number, which is then looked up
                    // again.
                    region.AddLabelEntity(newZoneContainer, affectedLabelNumbers);
                    targetLabelContent = region.LabelContents.Find(labelNumber);
                }

                // #general - This block must be outside of the if block above to take into account of the new label content object created.
                if (targetLabelContent != null)
                {
                    // The zone is matched by the format's ZoneId; if the label has no such zone,
                    // nothing is replaced.
                    ZoneContainerEntity zoneContainerEntity = targetLabelContent.LabelEntities.FindZoneContainer(columnFormat.ZoneId.Value);
                    //ensure the zone exists
                    if (zoneContainerEntity != null)
                    {
                        // Only a rich text line with the same line number as the format is
                        // replaced.
                        RichTextEntity lineToReplace = zoneContainerEntity.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(r => r.LineNumber == columnFormat.LineNumber.Value);

                        if (zoneContainerEntity.IsWiremarked)
                        {
                            // Raises the wiremark's last-original-line marker so that it covers
                            // this line; it is never lowered here.
                            if (columnFormat.LineNumber > zoneContainerEntity.LineNumberOfLastOriginalText)
                            {
                                zoneContainerEntity.LineNumberOfLastOriginalText = columnFormat.LineNumber.Value;
                            }
                        }

                        if (lineToReplace != null)
                        {

                            // The new entity inherits the old line's mirror links, so the linked
                            // entities still point at this line.
                            if (lineToReplace.HasMirrorLinkedEntitiesKey())
                            {
                                string mirrorLinkedEntityIds = lineToReplace.GetStringProperty("MirrorLinksToEntities");
                                ((EntityWithDynamicProperties)entityBase).SetProperty("MirrorLinksToEntities", mirrorLinkedEntityIds);
                            }

                            region.RemoveLabelEntity(lineToReplace, labelNumber, columnFormat.ZoneId.Value);

                            // The wiremark line marker is recorded with the deletion only for
                            // wiremarked zones; otherwise it is null.
                            deletedEntities.Add(new DeletedEntity(lineToReplace, lineToReplace.ParentRegion, labelNumber, columnFormat.ZoneId.Value, zoneContainerEntity.IsWiremarked ? zoneContainerEntity.LineNumberOfLastOriginalText : (int?)null));
                        }
                    }
                }
                else
                {
                    //label content doesn't exist, so we need to create a zone container to be added.
                    List<int> affectedLabelNumbers = new List<int>();
                    affectedLabelNumbers.Add(labelNumber);

                    //create new zone container to use from existing
                    ZoneContainerEntity newZoneContainer = (ZoneContainerEntity)entityBase.Parent.Clone();

                    // This fallback adds the parent container clone with its children unchanged.
                    region.AddLabelEntity(newZoneContainer, affectedLabelNumbers);
                }
                // The cast requires a ZoneId; the entity is added inside that zone on this label.
                region.AddLabelEntity(entityBase, labelNumber, (Guid)columnFormat.ZoneId);

                LabelContent newLabelContent = region.LabelContents.Find(labelNumber);
                // Wiremark state is read from the zone on the label just filled. Mode is stopped
                // and started again so it covers the newly added line.
                var zce = newLabelContent?.LabelEntities.FindZoneContainer(columnFormat.ZoneId.Value);
                // Looks up the zone again on the label content just filled.
                if (zce?.IsWiremarked == true)
                {
                    StackedTextHelper.StopWiremarkMode(region, columnFormat.ZoneId.Value, labelNumber);
                    StackedTextHelper.StartWiremarkMode(region, columnFormat.ZoneId.Value, labelNumber);
                }
            }
            else
            {
                // The template replacement runs only when both the format and the entity carry a
                // template object ID.
                if (!columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    if (!entityBase.TemplateObjectId.Equals(Guid.Empty))
                    {
                        // This is a template object entity that needs to be cloned from PageLayout
                        var labelContent = region.LabelContents.CreateLabelContent(labelNumber);

                        // An entity on this label with the same template object ID is removed
                        // first; if there is none, the template entity itself is removed.
                        EntityBase entityNeedsToBeRemoved = labelContent.LabelEntities.FirstOrDefault(e => e.TemplateObjectId == entityBase.TemplateObjectId);
                        if (entityNeedsToBeRemoved == null && !entityBase.TemplateObjectId.Equals(Guid.Empty))
                        {
                            entityNeedsToBeRemoved = entityBase.GetTemplateEntity<EntityBase>();
                        }

                        if (entityNeedsToBeRemoved != null)
                        {
                            region.RemoveLabelEntity(entityNeedsToBeRemoved, labelNumber);
                            var deletedEntity = new DeletedEntity(entityNeedsToBeRemoved, region, labelNumber);
                            deletedEntities.Add(deletedEntity);
                        }
                    }
                }
                // The add happens whether or not anything was removed.
                region.AddLabelEntity(entityBase, labelNumber);
            }
            return deletedEntities;
        }

        /// <summary>
        /// Example: 3 rows × 2 copies × step 5 gives 30, and large products are clamped to 9999.
        /// </summary>
        private int GetEndLabelNumber(DataPlacementInfo placementInfo, int rowCount)
        {
            return System.Math.Min(rowCount * placementInfo.NumberOfCopies * placementInfo.LabelStep, MaxNumberOfLabels - 1);
        }

        /// <summary>
        /// Apply appearance-related settings that are stored in the column format.
        /// </summary>
        /// <param name="columnFormat"></param>
        /// <param name="design"></param>
        /// <returns></returns>
        private EntityBase SetupPrototype(ColumnFormat columnFormat, Design design)
        {
            // A copy of the default prototype, when set, is used, and the column format only supplies
            // the steps below.
            EntityBase entity = GetDefaultEntityProtoType()?.Clone();
            // Without a default prototype, the entity comes from the template object when the
            // format names one, and otherwise from the factory by type.
            if (entity == null)
            {
            EntityBase originalEntity = null;
            if (!columnFormat.TemplateObjectId.Equals(Guid.Empty))
            {
                // The template object is searched among the non-container entities of the regions,
                // and then among the entities of the template regions.
                originalEntity = design.Regions
                                .SelectMany(r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e)
                                .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));

                if (originalEntity == null)
                {
                    // if not exists in PaperProperties, then get the TemplateObjectId of TemplateRegion
                    originalEntity = design.TemplateRegions
                           .SelectMany(r => r.LabelEntities, (r, e) => e)
                           .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));
                }

                if (originalEntity != null)
                {
                    entity = originalEntity.Clone();
                }
                else
                {
                    // If the template object is not found, a fresh entity of the format's type is
                    // created, but it still carries the template ID.
                    entity = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                    entity.Initialize();
                }

                entity.TemplateObjectId = columnFormat.TemplateObjectId;
            }
            else
            {
                entity = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                entity.Initialize();
            }
            }

            // SideIndex selects the region; Apply uses the same index to pick the target region.
            entity.ParentRegion = design.Regions[columnFormat.SideIndex];

            // Get individual label part properties from database and apply them
            if (columnFormat.DefaultProperties != null)
            {
                // Stored part properties are applied before the line number, bounds and rotation
                // anchor, so those values override them.
                columnFormat.DefaultProperties.ApplyTo(entity);
            }

            // Zone formats must carry a LineNumber, because it is read with .Value here and again
            // during placement.
            if (columnFormat.ZoneId != null && entity is RichTextEntity rte)
            {
                rte.LineNumber = columnFormat.LineNumber.Value;
            }

            // Explicit bounds replace both the position and the size of the entity.
            if (columnFormat.EntityBounds != null)
            {
                var entityBounds = columnFormat.EntityBounds.Value;
                entity.Position = entityBounds.Location;
                entity.Width = entityBounds.Width;
                entity.Height = entityBounds.Height;
            }

            // Adjust RotationAnchor if provided.
            if (columnFormat.RotationAnchor != null)
            {
                entity.SetRotationAnchorPoint(columnFormat.RotationAnchor);
            }

            return entity;
        }
    }
}
