/*
 * Static helpers that place label entities into other labels and zones and pick the zones
 * involved. GetDefaultHumanReadableEntityProtoTypes builds human-readable text prototypes for a
 * barcode whose readable text is Off. It reuses existing texts or creates one, and hands
 * multi-column data schemes to the private per-column builder. AddEntityToRegion puts an entity
 * into a target label, either on a line of a zone container or directly into the region. It
 * returns the entities it displaced, and AddHumanReadableEntityToRegion repeats it for every
 * human-readable text of an entity. The zone helpers choose printable zones in processing order,
 * resolve the dropped zone, and shift an entity so it keeps its offset from a zone's centre.
 */
namespace TORVOVO.Common.Components
{
    using Link360.Common;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.LabelEditor;
    using PrintEngine.LabelEditor.ExtensionMethods;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.Logging;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Databinding;
    using PrintEngine.UDF.Extensions;
    using PrintEngine.UDF.Logic;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public static class DataLayoutManagerHelper
    {
        /// <summary>
        /// Returns an empty list unless the entity is a BarcodeEntity. With no data scheme or a
        /// single-column scheme, the barcode's existing human-readable entities are returned, or
        /// one newly created free text if it has none.
        /// </summary>
        public static IEnumerable<EntityBase> GetDefaultHumanReadableEntityProtoTypes(EntityBase entityBase)
        {
            IEnumerable<EntityBase> defaultHumanReadablePrototypes = new List<EntityBase>();

            BarcodeEntity barcode = entityBase as BarcodeEntity;
            // Any non-barcode entity, or a barcode whose readable text is already shown, gets an
            // empty list.
            if (barcode is null || barcode.HumanReadableLocation != PositionPoint.Off)
            {
                return defaultHumanReadablePrototypes;
            }

            // With no parent region the design is null, so dataScheme stays null and the
            // single-column path is taken.
            Design design = entityBase.ParentRegion?.OwnerDesign;
            UdfDataScheme dataScheme = null;
            if (design != null)
            {
                dataScheme = design.GetDataScheme(barcode.DataSchemeId);
            }

            // Two or more columns switch to collecting prototypes column by column across the
            // whole design.
            if (dataScheme is null || dataScheme.Columns.Count() == 1)
            {
                defaultHumanReadablePrototypes = barcode.GetAllHumanReadableEntities();

                if (defaultHumanReadablePrototypes.Count() == 0)
                {
                    // The label number is that of the first label content in the parent region
                    // that holds this barcode. It is null when there is no parent region or no
                    // content contains the barcode.
                    var labelNumber = barcode.ParentRegion?.LabelContents.FirstOrDefault(c => c.LabelEntities.Contains(barcode))?.LabelNumber;
                    if (labelNumber != null)
                    {
                        EntityBase createdBarcodeEntity = BarcodeHumanReadableEntitiesHelper.CreateFreeHumanReadableText(barcode, labelNumber.Value, Guid.NewGuid(), false, PositionPoint.RightMiddle);

                        // CreateFreeHumanReadableText can return null, in which case the empty
                        // result from GetAllHumanReadableEntities is returned.
                        if (createdBarcodeEntity != null)
                        {
                            defaultHumanReadablePrototypes = new List<EntityBase>() { createdBarcodeEntity };
                        }
                    }
                    else
                    {
                        var firstContent = barcode.Contents.FirstOrDefault();
                        // Falls back to the first of the barcode's own contents, or 0 when it has
                        // none, so labelNumber.Value below always has a value.
                        labelNumber = firstContent != null ? firstContent.LabelNumber : 0;

                        EntityBase createdBarcodeEntity = BarcodeHumanReadableEntitiesHelper.CreateFreeHumanReadableText(barcode, labelNumber.Value, Guid.NewGuid(), false, barcode.HumanReadableLocation);

                        if (createdBarcodeEntity != null)
                        {
                            defaultHumanReadablePrototypes = new List<EntityBase>() { createdBarcodeEntity };
                        }
                    }
                }
            }
            else
            {
                defaultHumanReadablePrototypes = GetDefaultHumanReadableEntityProtoTypesForMultiColumnScheme(barcode, dataScheme, design);
            }

            return defaultHumanReadablePrototypes;
        }

        /// <summary>
        /// Places an entity into label targetLabelNumber of the region and returns what it removed
        /// as DeletedEntity records. With a zoneId, the entity goes into the matching zone
        /// container, replacing a line or padding lines first. Without one, a matching template
        /// object is removed from the target before the entity is added.
        /// </summary>
        public static IEnumerable<DeletedEntity> AddEntityToRegion(EntityBase entityBase, Region region, int sourceLabelNumber, int targetLabelNumber, Guid templateObjectId, Guid? zoneId, int? lineNumber)
        {
            var result = new List<DeletedEntity>();

            if (zoneId != null)
            {
                var targetLabelContent = region.LabelContents.Find(targetLabelNumber);
                if (targetLabelContent == null)
                {
                    // A missing target label is created by duplicating a sample content built from
                    // the source label, then looked up again. If it is still missing, the else
                    // branch below clones the entity's parent zone container into the target label
                    // instead.
                    var newLabelContent = LabelContentFactory.GetSampleLabelContent(region, targetLabelNumber, LabelContentGenerationMode.DontUse, sourceLabelNumber);
                    region.DuplicateLineModeLabel(new List<LabelContent>() { newLabelContent }, targetLabelNumber, true);
                    targetLabelContent = region.LabelContents.Find(targetLabelNumber);
                }

                if (targetLabelContent != null)
                {
                    // The zone path treats the entity as rich text and reparents it to the target
                    // label's zone container that has the dropped zone's id.
                    RichTextEntity richTextEntity = entityBase as RichTextEntity;
                    var targetLabelContentZoneContainer = targetLabelContent.LabelEntities.FindZoneContainer((Guid)zoneId);
                    if (targetLabelContentZoneContainer != null)
                    {
                        richTextEntity.Parent = targetLabelContentZoneContainer;

                        // Only containers that are not fixed-size resize the text to its rendered
                        // length before placement.
                        if (!richTextEntity.ParentZoneContainer.IsFixedSize)
                        {
                            LineModeHelper.SetRichTextEntityToRenderedLength(richTextEntity);
                        }

                        // When lineNumber is null, no text matches it, so the padding branch below
                        // is used and the entity's own LineNumber decides the slot.
                        RichTextEntity replacedEntity = targetLabelContentZoneContainer.LabelEntities.OfType<RichTextEntity>().FirstOrDefault(r => r.LineNumber == lineNumber);

                        if (targetLabelContentZoneContainer.IsWiremarked && lineNumber.HasValue && lineNumber.Value > targetLabelContentZoneContainer.LineNumberOfLastOriginalText)
                        {
                            targetLabelContentZoneContainer.LineNumberOfLastOriginalText = lineNumber.Value;
                        }

                        if (replacedEntity != null && lineNumber.HasValue)
                        {
                            // The swap happens only when lineNumber indexes an existing entry. The
                            // entity takes that entry's position and slot, but the record below
                            // still names the text found by LineNumber.
                            if (targetLabelContentZoneContainer.LabelEntities != null && lineNumber.Value < targetLabelContentZoneContainer.LabelEntities.Count())
                            {
                                EntityBase replacedEntity2 = targetLabelContentZoneContainer.LabelEntities[lineNumber.Value];

                                richTextEntity.Position = replacedEntity2.Position;

                                targetLabelContentZoneContainer.LabelEntities.RemoveAt(lineNumber.Value);
                                targetLabelContentZoneContainer.LabelEntities.Insert(lineNumber.Value, richTextEntity);
                                richTextEntity.SetRichTextWidthForZoneContainer(null, true);

                                // Clearing the three copy-tracking properties stops the placed
                                // text from still counting as an object copy.
                                if (richTextEntity.IsEntityObjectCopied())
                                {
                                    richTextEntity.RemoveStringProperty("ObjectCopiedSetIdKey");
                                    richTextEntity.RemoveStringProperty("ObjectCopyLayoutType");
                                    richTextEntity.RemoveStringProperty("ObjectCopyStepNumber");
                                }

                                // Texts are rearranged after the swap so the container's lines are
                                // laid out again.
                                targetLabelContentZoneContainer.ArrangeTextItems();
                            }

                            // Recorded with the target label, the zone and, for wiremarked
                            // containers, the last original line, even when the index guard
                            // skipped the swap.
                            result.Add(new DeletedEntity(replacedEntity, replacedEntity.ParentRegion, targetLabelNumber, zoneId, targetLabelContentZoneContainer.IsWiremarked ? targetLabelContentZoneContainer.LineNumberOfLastOriginalText : (int?)null));
                        }
                        else
                        {
                            // Pads the container when the entity's line is past its end. For
                            // example, 3 entries and LineNumber 5 give addedLineCount 3, and
                            // InsertUntilLineNumberCanFit must report 3 insertions for placement
                            // to go ahead.
                            int addedLineCount = 0;
                            int insertedUntilLineNumberCanFit = 0;
                            if (richTextEntity.LineNumber + 1 > targetLabelContentZoneContainer.LabelEntities.Count)
                            {
                                addedLineCount = richTextEntity.LineNumber + 1 - targetLabelContentZoneContainer.LabelEntities.Count;
                                insertedUntilLineNumberCanFit = targetLabelContentZoneContainer.InsertUntilLineNumberCanFit(richTextEntity.LineNumber);
                            }

                            // Both counts are 0 when the line already exists. Otherwise the two
                            // counts must match, meaning every missing line was inserted.
                            if (insertedUntilLineNumberCanFit == addedLineCount)
                            {

                                var replacedEntity2 = targetLabelContentZoneContainer.LabelEntities[richTextEntity.LineNumber];

                                richTextEntity.Position = replacedEntity2.Position;

                                targetLabelContentZoneContainer.LabelEntities.RemoveAt(richTextEntity.LineNumber);
                                targetLabelContentZoneContainer.LabelEntities.Insert(richTextEntity.LineNumber, richTextEntity);
                                richTextEntity.SetRichTextWidthForZoneContainer(null, true);

                                if (richTextEntity.IsEntityObjectCopied())
                                {
                                    richTextEntity.RemoveStringProperty("ObjectCopiedSetIdKey");
                                    richTextEntity.RemoveStringProperty("ObjectCopyLayoutType");
                                    richTextEntity.RemoveStringProperty("ObjectCopyStepNumber");
                                }

                                targetLabelContentZoneContainer.ArrangeTextItems();

                                // Only a line that existed before is recorded as deleted; a
                                // freshly inserted padding line is discarded silently.
                                if (insertedUntilLineNumberCanFit == 0)
                                {
                                    result.Add(new DeletedEntity(replacedEntity2, replacedEntity2.ParentRegion, targetLabelNumber, zoneId, targetLabelContentZoneContainer.IsWiremarked ? targetLabelContentZoneContainer.LineNumberOfLastOriginalText : (int?)null));
                                }
                            }
                            else
                            {
                                // When the zone could not take enough lines, nothing is placed and
                                // the event is only logged.
                                ProxyLogger.Instance.InfoFormat("DateLayoutManagerHelper does not add enough lines. lineNumber={0}, ExistinLines={1}, ZoneBound={2}, fontSize={3}", richTextEntity.LineNumber, targetLabelContentZoneContainer.LabelEntities.Count, targetLabelContentZoneContainer.ZoneBounds, richTextEntity.Value.Font.Size);
                            }
                        }
                    }
                }
                else
                {
                    var targetLabelNumbers = new List<int>();
                    targetLabelNumbers.Add(targetLabelNumber);
                    ZoneContainerEntity zoneContainerEntity = (ZoneContainerEntity)entityBase.Parent.Clone();
                    region.AddLabelEntity(zoneContainerEntity, targetLabelNumbers);
                }
                targetLabelContent = region.LabelContents.Find(targetLabelNumber);
                var zoneContainer = region.LabelContents.Find(targetLabelNumber)?.LabelEntities.FindZoneContainer((Guid)zoneId);
                // Every zone placement on a wiremarked container ends by stopping wire marking and
                // then starting it again, in that order.
                if (zoneContainer != null && zoneContainer.IsWiremarked)
                {
                    zoneContainer.StopWireMark(false);
                    zoneContainer.StartWireMark();
                }
            }
            else
            {
                // The template swap happens only when a template id is passed and the entity
                // itself carries a non-empty TemplateObjectId.
                if (!templateObjectId.Equals(Guid.Empty))
                {
                    if (!entityBase.TemplateObjectId.Equals(Guid.Empty))
                    {
                        // Need to get the template objets from target.
                        EntityBase templateSource = region.LabelContents.CreateLabelContent(targetLabelNumber).LabelEntities.FirstOrDefault(e => e.TemplateObjectId == entityBase.TemplateObjectId && e.Name == entityBase.Name);
                        if (templateSource is null)
                        {
                            // Cannot get the template object in the target.
                            // Need to get the template object from source
                            templateSource = entityBase.GetTemplateEntity<EntityBase>();
                        }

                        // The template object is removed from the target label and recorded, so
                        // the added entity takes its place.
                        if (templateSource != null)
                        {
                            region.RemoveLabelEntity(templateSource, targetLabelNumber, false, false);
                            var deleteEntity = new DeletedEntity(templateSource, region, targetLabelNumber, null, null);
                            result.Add(deleteEntity);
                        }
                    }
                }
                // The non-zone path always adds the entity, whether or not a template object was
                // found.
                region.AddLabelEntity(entityBase, targetLabelNumber);
            }

            return result;
        }

        /// <summary>
        /// Each human-readable text of the entity is placed in the entity's own parent region with
        /// the same labels, zone and line. Everything it displaces is appended to the caller's
        /// list.
        /// </summary>
        public static void AddHumanReadableEntityToRegion(EntityBase entityBase, int sourceLabelNumber, int targetLabelNumber, Guid templateObjectId, Guid? zoneId, int? lineNumber, List<DeletedEntity> deletedEntities)
        {
            foreach (RichTextEntity humanReadableEntity in entityBase.GetAllHumanReadableEntities())
            {
                deletedEntities.AddRange(AddEntityToRegion(humanReadableEntity, entityBase.ParentRegion, sourceLabelNumber, targetLabelNumber, templateObjectId, zoneId, lineNumber));
            }
        }

        /// <summary>
        /// An empty dropped-zone name keeps all zones. Names beginning with the printable-zone
        /// prefix split into zones containing "TOPPER" and those without it. Any other name filters
        /// on a fixed substring of itself, so a name shorter than that range makes Substring throw.
        /// </summary>
        public static List<ZoneItem> GetPrintablesZonesToEvaluate(ZoneItem droppedZone, List<ZoneItem> allZoneItems, LabelProcessingDirection labelProcessingDirection)
        {
            List<ZoneItem> zoneItems = allZoneItems;
            if (!string.IsNullOrEmpty(droppedZone.LabelZoneInfo.Name))
            {
                if (droppedZone.LabelZoneInfo.Name.StartsWith("TB_PRINTABLE_ZONE_"))
                {
                    if (droppedZone.LabelZoneInfo.Name.Contains("TOPPER"))
                    {
                        zoneItems = allZoneItems.Where(x => x.LabelZoneInfo.Name.Contains("TOPPER")).ToList();
                    }
                    else
                    {
                        zoneItems = allZoneItems.Where(x => !x.LabelZoneInfo.Name.Contains("TOPPER")).ToList();
                    }
                }
                else
                {
                    string zoneNamePrefix = droppedZone.LabelZoneInfo.Name.Substring(UdfObjectOperations.START_STRING_SUBINDEX_TO_VALIDATE_ZONE_NAME, UdfObjectOperations.SIZE_STRING_SUBINDEX_TO_VALIDATE_ZONE_NAME);
                    zoneItems = allZoneItems.Where(x => x.LabelZoneInfo.Name.Contains(zoneNamePrefix)).ToList();
                }
            }

            // Only printable zones are kept. Vertical processing sorts by Y then X, and any other
            // direction sorts by X then Y. For example, zones at (1,0) and (0,1) come out as (1,0)
            // first when vertical and (0,1) first when horizontal.
            var ZonesToEvaluate = labelProcessingDirection == LabelProcessingDirection.Vertical
                            ? zoneItems.Where(zone => zone.Type == ZoneType.Printable).OrderBy(y => y.BoundsRectInInches.Y).ThenBy(x => x.BoundsRectInInches.X).ToList()
                            : zoneItems.Where(zone => zone.Type == ZoneType.Printable).OrderBy(x => x.BoundsRectInInches.X).ThenBy(y => y.BoundsRectInInches.Y).ToList();

            return ZonesToEvaluate;
        }

        /// <summary>
        /// Moves the entity so its offset from the dropped zone's centre is kept relative to
        /// currentZone's centre, working in dots. For example, centre (100,100) and entity at
        /// (110,90) give offset (10,-10); a current centre of (300,100) places the entity at
        /// (310,90), then converts back to inches.
        /// </summary>
        public static void SetupNewEntityPositionOverZone(EntityBase newEntity, ZoneItem droppedZone, ZoneItem currentZone)
        {
            var dropPoint = new System.Windows.Point(droppedZone.BoundsRect.MiddleX(), droppedZone.BoundsRect.MiddleY());
            System.Windows.Vector offset = newEntity.Position.InchesToDots() - dropPoint;
            var newPoint = new System.Windows.Point(currentZone.BoundsRect.MiddleX(), currentZone.BoundsRect.MiddleY());
            newEntity.Position = (newPoint + offset).DotsToInches();
        }

        /// <summary>
        /// An explicit zoneId wins; otherwise the zone closest to the entity's bounds is used. The
        /// result is null when no zone has the id.
        /// </summary>
        public static ZoneItem FindDroppedZone(Guid? zoneId, EntityBase entity, List<ZoneItem> zoneItems)
        {
            ZoneItem droppedZoneItem;
            if (zoneId != null)
            {
                droppedZoneItem = zoneItems.FirstOrDefault(zone => zone.Id == zoneId);
            }
            else
            {
                var closestZone = UdfObjectOperations.GetClosestZone(entity.GetBoundsInDots(), zoneItems);
                droppedZoneItem = zoneItems.FirstOrDefault(zone => zone.Id == closestZone);
            }

            return droppedZoneItem;
        }

        public static ZoneItem FindDroppedZone(Guid? zoneId, System.Windows.Point point, List<ZoneItem> zoneItems)
        {
            ZoneItem droppedZoneItem;
            if (zoneId != null)
            {
                droppedZoneItem = zoneItems.FirstOrDefault(zone => zone.Id == zoneId);
            }
            else
            {
                // A point has no size, so it is wrapped in a 1x1 rectangle for the closest-zone
                // search.
                var closestZone = UdfObjectOperations.GetClosestZone(new Rect(point.X, point.Y, 1, 1), zoneItems);
                droppedZoneItem = zoneItems.FirstOrDefault(zone => zone.Id == closestZone);
            }

            return droppedZoneItem;
        }

        private static void GenerateSchemeIdToHumanReadableEntities(IEnumerable<EntityBase> defaultHumanReadablePrototypes)
        {
            if (defaultHumanReadablePrototypes is null)
            {
                return;
            }

            var body = defaultHumanReadablePrototypes.FirstOrDefault();

            if (body is null)
            {
                return;
            }

            var iBarcodeEntity = body as IDataBoundEntity;

            if (iBarcodeEntity is null)
            {
                return;
            }

            Guid humanReadableSchemeId = iBarcodeEntity.DataSchemeId == Guid.Empty ? Guid.NewGuid() : iBarcodeEntity.DataSchemeId;

            defaultHumanReadablePrototypes.ToList().ForEach(dhEntity => (dhEntity as IDataBoundEntity).DataSchemeId = humanReadableSchemeId);
        }

        /// <summary>
        /// Every region with entities bound to the scheme contributes, for each column, the
        /// human-readable texts of the first bound barcode on that column's index. Those texts are
        /// tagged with that column. Several regions can therefore add texts for the same column.
        /// </summary>
        private static IEnumerable<EntityBase> GetDefaultHumanReadableEntityProtoTypesForMultiColumnScheme(BarcodeEntity barcodeEntity, UdfDataScheme dataScheme, Design design)
        {
            var prototypes = new List<RichTextEntity>();
            if (barcodeEntity is null || dataScheme is null)
            {
                return prototypes;
            }

            foreach (Region region in design.Regions)
            {
                // We only care about labels with data bindings
                var boundEntities = region.GetDataAllBoundEntites(dataScheme.SchemeId).Cast<IDataBoundEntity>();

                if (boundEntities.Any())
                {
                    foreach (var column in dataScheme.Columns)
                    {
                        // A column's index is its position in the scheme's column list; the third
                        // column, for example, matches entities with DataColumn 2.
                        var entityForColumn = boundEntities.FirstOrDefault(e => e.DataColumn == dataScheme.Columns.ToList().IndexOf(column));
                        if (entityForColumn != null)
                        {
                            if (entityForColumn is BarcodeEntity barcodeEntityPrototypeForColumn)
                            {
                                var protosotypesForColumn = barcodeEntityPrototypeForColumn.GetAllHumanReadableEntities();
                                protosotypesForColumn.ForEach(e => e.DataColumn = barcodeEntityPrototypeForColumn.DataColumn);

                                prototypes.AddRange(protosotypesForColumn);
                            }
                        }
                    }
                }
            }

            // When no bound barcode supplied texts, one free text is created the same way as in
            // the single-column path. A created entity that is not rich text is ignored when a
            // label number was found.
            if (prototypes.Count() == 0)
            {
                var labelNumber = barcodeEntity.ParentRegion.LabelContents.FirstOrDefault(c => c.LabelEntities.Contains(barcodeEntity))?.LabelNumber;
                if (labelNumber != null)
                {
                    EntityBase createdBarcodeEntity = BarcodeHumanReadableEntitiesHelper.CreateFreeHumanReadableText(barcodeEntity, labelNumber.Value, Guid.NewGuid(), false, PositionPoint.RightMiddle);

                    if (createdBarcodeEntity != null && createdBarcodeEntity is RichTextEntity)
                    {
                        prototypes = new List<RichTextEntity>() { (RichTextEntity)createdBarcodeEntity };
                    }
                }
                else
                {
                    var firstContent = barcodeEntity.Contents.FirstOrDefault();
                    labelNumber = firstContent != null ? firstContent.LabelNumber : 0;

                    EntityBase createdBarcodeEntity = BarcodeHumanReadableEntitiesHelper.CreateFreeHumanReadableText(barcodeEntity, labelNumber.Value, Guid.NewGuid(), false, barcodeEntity.HumanReadableLocation);

                    if (createdBarcodeEntity != null)
                    {
                        prototypes = new List<RichTextEntity>() { (RichTextEntity)createdBarcodeEntity };
                    }
                }
            }

            return prototypes;
        }
    }
}
