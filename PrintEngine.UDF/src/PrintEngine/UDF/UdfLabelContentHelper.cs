/*
 * Extension helpers that make sure each region of a design holds label contents for a span of
 * label numbers, then fill every newly created label with the region's object copies, cross-zone
 * copies, incremented date-time data and template items. Most label-creating helpers create the
 * missing labels and collect their numbers. They pass those numbers to
 * AddObjectCopiesAndIncrementedDateTimeToNewlyCreatedLabels before calling
 * UdfObjectHelper.AddTemplateItemsToNewLabels, so copies land before template items. That private
 * method relies on GetObjectCopyAndIncrementedDateTimeToAllAndXAndForRegion, which groups entities
 * into sets by copy-set id and fills in each every-X set's step through
 * GetObjectCopyStepInformationForRegion. In line mode, zones with a varying line count in new
 * labels are then passed through EnforceFixedLineCount.
 */
using PrintEngine.Common;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrintEngine.UDF
{
    public static class UdfLabelContentHelper
    {
        /// <summary>
        /// Used as the ObjectCopyType of sets built from cross-zone copies, so they are kept apart
        /// from the AllLabels and AllLabelsEveryX sets that use the enum names.
        /// </summary>
        private const string CHICLET_COPY_TO_ALL = "ChicletCopyToAll";

        /// <summary>
        /// Widens the affected range backwards by the copy step and delegates to the range
        /// overload. When the step is null or 0, nothing is created at all.
        /// </summary>
        public static void CreateLabelContentsForData(this Design design, IList<int> affectedLabelNumbers, int? objectCopyStepNumber)
        {
            // Min and Max throw on an empty list, so the caller must pass at least one label
            // number.
            int startingLabelNumber = affectedLabelNumbers.Min();
            int endingLabelNumber = affectedLabelNumbers.Max();

            if (objectCopyStepNumber != null && objectCopyStepNumber != 0)
            {
                // For a step above 1 the start moves back one step unconditionally. Example:
                // affected {10, 11, 12}, step 3: start goes from 10 to 7.
                if (objectCopyStepNumber > 1)
                {
                    startingLabelNumber = startingLabelNumber - ((int)objectCopyStepNumber);
                }

                // A second step back is taken only if it keeps the start at 0 or above. Continuing
                // the example, 7 - 3 = 4 is not negative, so the start becomes 4 and labels 4..12
                // are ensured. With step 1 and start 10, only this second step applies, giving 9.
                var difference = startingLabelNumber - ((int)objectCopyStepNumber);

                if (difference >= 0)
                {
                    startingLabelNumber -= (int)objectCopyStepNumber;
                }
                // The end stays at the largest affected number, and removeBottomEmptyLines takes
                // its default of true.
                design.CreateLabelContentsForData(startingLabelNumber, endingLabelNumber);
            }
        }

        /// <summary>
        /// Ensures labels startingLabelNumber..endingLabelNumber exist in every region. The numbers
        /// it creates drive the copy, template and line-count passes that follow.
        /// </summary>
        public static void CreateLabelContentsForData(this Design design, int startingLabelNumber, int endingLabelNumber, bool removeBottomEmptyLines = true)
        {
            bool isLineMode = design.IsLineMode();
            // Each region appends its own new numbers, so the same number can appear once per
            // region. The later passes use Distinct, or Min and Max, for that reason.
            IList<int> allNewCreatedLabelNumberList = new List<int>();
            foreach (Region region in design.Regions)
            {
                for (int i = startingLabelNumber; i <= endingLabelNumber; i++)
                {
                    LabelContent lc = region.LabelContents.Find(i);
                    if (lc == null)
                    {
                        allNewCreatedLabelNumberList.Add(i);
                        if (isLineMode)
                        {
                            // In line mode a missing label takes its layout from the starting
                            // label rather than starting blank, so its zones match the first label
                            // of the span.
                            region.LabelContents.InsertLabelFromLabel(region, startingLabelNumber, i);
                        }
                        else
                        {
                            // Outside line mode a missing label is created empty; copies and
                            // template items are added to it later in this method.
                            region.LabelContents.CreateLabelContent(i);
                        }
                    }
                    else if (i > startingLabelNumber && isLineMode)
                    {
                        // By the time i is past the start, the starting label was either already
                        // present or was inserted in the i == start iteration, and it is the
                        // reference for line counts.
                        List<ZoneContainerEntity> previousZoneList = region.LabelContents.Find(startingLabelNumber).LabelEntities.OfType<ZoneContainerEntity>().ToList();
                        List<ZoneContainerEntity> newZoneList = lc.LabelEntities.OfType<ZoneContainerEntity>().ToList();

                        int index = 0;
                        // Zones are paired by their order in each label, so the existing label
                        // must hold at least as many zone containers as the starting label, or
                        // ElementAt throws.
                        foreach (ZoneContainerEntity previousZone in previousZoneList)
                        {
                            ZoneContainerEntity newZone = newZoneList.ElementAt(index);
                            // Only missing lines are added, never removed. Example: the start zone
                            // has 5 entities and this zone has 3, so 2 lines are added; if this
                            // zone has 6, it is left alone.
                            int lineCountToAdd = previousZone.LabelEntities.Count - newZone.LabelEntities.Count;
                            if (lineCountToAdd > 0)
                            {
                                newZone.AddLines(lineCountToAdd);
                            }
                            index++;
                        }
                    }
                }
                // Only create one extra label..
                if (isLineMode && region.GenerateEmptyLabelContents)
                {
                    // One trailing label, endingLabelNumber + 1, is added per region when the
                    // region asks for empty label contents.
                    // AddObjectCopiesAndIncrementedDateTimeToNewlyCreatedLabels sets this flag to
                    // false while it applies a date-time scheme and back to true afterwards.
                    LabelContent lc = region.LabelContents.Find(endingLabelNumber + 1);
                    if (lc == null)
                    {
                        region.LabelContents.InsertLabelFromLabel(region, startingLabelNumber, endingLabelNumber + 1);
                        // The trailing label counts as new, so it also receives copies, template
                        // items and line-count enforcement.
                        allNewCreatedLabelNumberList.Add(endingLabelNumber + 1);
                    }
                }
            }

            if (allNewCreatedLabelNumberList.Any())
            {
                // Every region gets the combined list of new numbers, including numbers that were
                // created only in other regions.
                foreach (Region region in design.Regions)
                {
                    AddObjectCopiesAndIncrementedDateTimeToNewlyCreatedLabels(region, allNewCreatedLabelNumberList);
                }
                // Template items are requested for the whole span from the smallest to the largest
                // new number. Numbers inside that span that already existed are included.
                UdfObjectHelper.AddTemplateItemsToNewLabels(design, allNewCreatedLabelNumberList.Min(), allNewCreatedLabelNumberList.Max(), isLineMode);
            }

            if (isLineMode)
            {
                // Update fixed line zones after new labels were added and before putting together the label.
                foreach (Region region in design.Regions)
                {
                    // Distinct removes the duplicates left by several regions adding the same
                    // number. Only zones whose FixedLineCount equals LINECOUNT_VARIES are passed
                    // to EnforceFixedLineCount.
                    foreach (int i in allNewCreatedLabelNumberList.Distinct().ToList())
                    {
                        var labelContent = region.LabelContents.Find(i);
                        if (labelContent != null)
                        {
                            foreach (ZoneContainerEntity zce in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
                            {
                                if (zce.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES)
                                {
                                    zce.EnforceFixedLineCount(zce.FixedLineCount, false, removeBottomEmptyLines);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like the range overload, but each region's span comes from its own source labels
        /// in the dictionary. In line mode a missing label is copied from the source label with the
        /// same number when there is one. This overload neither pads existing labels nor adds a
        /// trailing empty label.
        /// </summary>
        public static void CreateLabelContentsForData(this Design design, Dictionary<Region, List<LabelContent>> sourceLabelContents, bool removeBottomEmptyLines = true)
        {
            bool isLineMode = design.IsLineMode();
            IList<int> allNewCreatedLabelNumberList = new List<int>();

            foreach (Region region in design.Regions)
            {
                List<LabelContent> sourceLabels = new List<LabelContent>();

                // The list created above is replaced by TryGetValue. Regions absent from the
                // dictionary, or mapped to an empty list, are skipped without creating anything.
                if (!sourceLabelContents.TryGetValue(region, out sourceLabels) || !sourceLabels.Any())
                {
                    continue;
                }
                else
                {
                    int startingLabelNumber = sourceLabels.MinLabelNumber();
                    int endingLabelNumber = sourceLabels.MaxLabelNumber();

                    // A -1 from MinLabelNumber or MaxLabelNumber is treated as "no usable number",
                    // and that region is skipped.
                    if (startingLabelNumber == -1 || endingLabelNumber == -1)
                    {
                        continue;
                    }

                    for (int i = startingLabelNumber; i <= endingLabelNumber; i++)
                    {
                        LabelContent lc = region.LabelContents.Find(i);
                        if (lc == null)
                        {
                            allNewCreatedLabelNumberList.Add(i);
                            if (isLineMode)
                            {
                                var sourceLabel = sourceLabels.FirstOrDefault(l => l.LabelNumber == i);
                                if (sourceLabel != null)
                                {
                                    region.LabelContents.InsertLabelFromLabel(region, sourceLabel, i);
                                }
                                else
                                {
                                    // When no source label carries this number, the new label
                                    // falls back to the region's starting label as its template,
                                    // as in the range overload.
                                    region.LabelContents.InsertLabelFromLabel(region, startingLabelNumber, i);
                                }
                            }
                            else
                            {
                                region.LabelContents.CreateLabelContent(i);
                            }
                        }
                    }
                }
            }

            if (allNewCreatedLabelNumberList.Any())
            {
                foreach (Region region in design.Regions)
                {
                    AddObjectCopiesAndIncrementedDateTimeToNewlyCreatedLabels(region, allNewCreatedLabelNumberList);
                }
                // As in the range overload, copies go in per region before template items are
                // added once for the span of all new numbers.
                UdfObjectHelper.AddTemplateItemsToNewLabels(design, allNewCreatedLabelNumberList.Min(), allNewCreatedLabelNumberList.Max(), isLineMode);
            }

            if (isLineMode)
            {
                // Update fixed line zones after new labels were added and before putting together the label.
                foreach (Region region in design.Regions)
                {
                    foreach (int i in allNewCreatedLabelNumberList.Distinct().ToList())
                    {
                        var labelContent = region.LabelContents.Find(i);
                        if (labelContent != null)
                        {
                            foreach (ZoneContainerEntity zce in labelContent.LabelEntities.OfType<ZoneContainerEntity>())
                            {
                                if (zce.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES)
                                {
                                    zce.EnforceFixedLineCount(zce.FixedLineCount, false, removeBottomEmptyLines);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a full sheet row of empty labels beginning at labelNumber to every region that
        /// lacks labelNumber itself. Example: labelNumber 8 with 4 columns creates 8, 9, 10 and 11.
        /// The do-while creates at least one label even if ColumnsPerSheet is 0 or less. The column
        /// count always comes from the design's first side.
        /// </summary>
        public static void CreateEmptyLabelContents(this Design design, int labelNumber)
        {
            IList<int> allNewCreatedLabelNumberList = new List<int>();
            foreach (Region region in design.Regions)
            {
                if (region.LabelContents.Find(labelNumber) == null)
                {
                    int i = 0;
                    do
                    {
                        // Only labelNumber is checked beforehand; the following numbers in the row
                        // are created without a lookup.
                        region.LabelContents.CreateLabelContent(labelNumber + i);
                        allNewCreatedLabelNumberList.Add(labelNumber + i);
                        i++;
                    } while (i <= design.FirstSide.PageProperties.ColumnsPerSheet - 1);
                }
            }
            if (allNewCreatedLabelNumberList.Any())
            {
                foreach (Region region in design.Regions)
                {
                    AddObjectCopiesAndIncrementedDateTimeToNewlyCreatedLabels(region, allNewCreatedLabelNumberList);
                    // Unlike the other helpers, template items are requested once per region here.
                    // The span runs from labelNumber to one below the region's label count.
                    UdfObjectHelper.AddTemplateItemsToNewLabels(region.OwnerDesign, labelNumber, region.LabelContents.Count() - 1, region.OwnerDesign.IsLineMode());
                }
            }
        }

        /// <summary>
        /// Returns the copy step of the set with the given id from the first region that holds any
        /// member, or -1 if no region does. Collection stops at two members. With two, the step
        /// comes from GetStepNumber on the pair; with one, from the step stored on that entity.
        /// </summary>
        public static int? GetStepInformation(this Design design, Guid objectCopiedId)
        {
            List<EntityBase> entityList = new List<EntityBase>();
            Guid objectCopiedSetId = Guid.Empty;
            int? objectCopiedStepNumber;

            foreach (Region region in design.Regions)
            {
                foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities())
                {
                    if (entity.GetObjectCopiedId(out objectCopiedSetId))
                    {
                        if (objectCopiedSetId == objectCopiedId)
                        {
                            entityList.Add(entity);
                            if (entityList.Count >= 2)
                            {
                                // This break leaves only the entity loop. The checks below then
                                // return as soon as a region has produced at least one member, so
                                // later regions are never examined.
                                break;
                            }
                        }
                    }
                }
                if (entityList.Count >= 2)
                {
                    return entityList.GetStepNumber();
                }
                else if (entityList.Count == 1)
                {
                    entityList.FirstOrDefault().GetObjectCopiedStepNumber(out objectCopiedStepNumber);
                    return objectCopiedStepNumber;
                }
            }
            return (-1);
        }

        /// <summary>
        /// Region-level version of GetStepInformation that returns -1 when the region has no
        /// member. It looks at up to three members so that an uneven spacing still yields the
        /// smaller step.
        /// </summary>
        public static int? GetObjectCopyStepInformationForRegion(this Region region, Guid objectCopiedId)
        {
            List<EntityBase> entityList = new List<EntityBase>();
            Guid objectCopiedSetId = Guid.Empty;
            int? objectCopiedStepNumber;

            foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities())
            {
                if (entity.GetObjectCopiedId(out objectCopiedSetId))
                {
                    if (objectCopiedSetId == objectCopiedId)
                    {
                        entityList.Add(entity);
                        if (entityList.Count >= 3)
                        {
                            // The three members kept are the first three met in enumeration order,
                            // not necessarily those on the lowest label numbers. The ordering
                            // below applies only among them.
                            break;
                        }
                    }
                }
            }
            if (entityList.Count >= 3)
            {
                // Members are ordered by the label number of their first content, and each
                // adjacent pair gives a step. Example: if the pairs give 4 and 2, the result is 2.
                var orderedEntityList = entityList.OrderBy(e => e.Contents.FirstOrDefault().LabelNumber).ToList();
                var firstStepNum = new List<EntityBase>() { orderedEntityList[0], orderedEntityList[1] }.GetStepNumber();
                var secondStepNum = new List<EntityBase>() { orderedEntityList[1], orderedEntityList[2] }.GetStepNumber();
                objectCopiedStepNumber = Math.Min(firstStepNum, secondStepNum);
            }
            else if (entityList.Count == 2)
            {
                objectCopiedStepNumber = entityList.GetStepNumber();
            }
            else if (entityList.Count == 1)
            {
                // A single member cannot yield a spacing, so its stored step is used as is, which
                // may be null.
                entityList.FirstOrDefault().GetObjectCopiedStepNumber(out objectCopiedStepNumber);
            }
            else
                objectCopiedStepNumber = (-1);

            return objectCopiedStepNumber;
        }

        /// <summary>
        /// For each deleted rich-text line in this region, finds the other text lines with the same
        /// line number under the same parent zone on the same label, removes them from the region,
        /// and returns them as DeletedEntity records.
        /// </summary>
        public static IList<DeletedEntity> DeleteDuplicateLines(Region region, IEnumerable<DeletedEntity> newObjects)
        {
            List<DeletedEntity> deletedObjects = new List<DeletedEntity>();

            // Both queries are deferred and read region.LabelEntities. This is why removal waits
            // until every match has been collected: removing inside the loop would change the
            // collection being enumerated.
            var allZoneContainerInRegion = region.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ParentRegion == region);
            var deletedInCurrentRegion = newObjects.Where(o => o.Region == region);

            foreach (DeletedEntity newObj in deletedInCurrentRegion.Where(x => x.LabelEntity is RichTextEntity))
            {
                // Each zone's label is taken from its first content, so a zone without contents
                // makes First throw.
                var allTextAreas = allZoneContainerInRegion.Where(i => i.Contents.First().LabelNumber == newObj.LabelNumber)
                                                     .SelectMany(a => a.LabelEntities)
                                                     .OfType<RichTextEntity>();

                // The deleted line itself is excluded by ID, so only its duplicates in the same
                // zone are collected.
                var allMatchedLines = allTextAreas.Where(e =>
                    e.ID != newObj.LabelEntity.ID &&
                    e.Parent.ID == (newObj.LabelEntity?.Parent?.ID) &&
                    e.LineNumber == (newObj.LabelEntity as RichTextEntity).LineNumber);

                foreach (RichTextEntity e in allMatchedLines)
                {
                    // Each record keeps the zone id and label number of the zone it came from, so
                    // the returned list describes where every removed line lived.
                    DeletedEntity tmpObj = new DeletedEntity(e, region, newObj.LabelNumber, (e.Parent as ZoneContainerEntity).ZoneId);
                    deletedObjects.Add(tmpObj);
                }
            }

            foreach (var obj in deletedObjects)
            {
                obj.RemoveEntityFromRegion();
            }

            return deletedObjects;
        }

        /// <summary>
        /// Creates a label for each number in affectedNumbers and gives each a blank clone of every
        /// zone in the source label. It then adds copies and template items, and can optionally
        /// enforce varying line counts. Nothing happens if the source label is missing.
        /// </summary>
        public static void CreateDuplicateLineModeLabelContentsForData(Region region, int fromLabelIndex, int toLabelIndex, List<int> affectedNumbers, bool removeEmptyBottomLines = false)
        {
            LabelContent sourceLabelContent = region.LabelContents.Find(fromLabelIndex);
            List<LabelContent> newCreatedLabelContents = new List<LabelContent>();
            if (sourceLabelContent == null)
                return;
            foreach (int i in affectedNumbers)
            {
                // Labels are created without checking whether a number already exists. The
                // source's length override is carried over only when it is set.
                LabelContent lc = region.LabelContents.CreateLabelContent(i);
                if (sourceLabelContent.OverrideLabelLength.HasValue)
                    lc.OverrideLabelLength = sourceLabelContent.OverrideLabelLength;

                newCreatedLabelContents.Add(lc);
            }

            foreach (ZoneContainerEntity zce in sourceLabelContent.LabelEntities.OfType<ZoneContainerEntity>())
            {
                ZoneContainerEntity newZce;
                foreach (LabelContent lc in newCreatedLabelContents)
                {
                    // A separate clone is made for each new label, so no zone instance is shared
                    // between labels.
                    newZce = zce.Clone() as ZoneContainerEntity;
                    foreach (RichTextEntity re in newZce.LabelEntities.OfType<RichTextEntity>())
                    {
                        // Each cloned line is given the source zone's width in its rotated
                        // orientation. It also loses its text, data binding and object-copy
                        // markers, so the new labels start blank and carry no object-copy
                        // membership from the source.
                        re.Width = zce.RotatedBoundsInInches().Width;
                        re.Value.Text = String.Empty;
                        re.DataSchemeId = Guid.Empty;
                        re.RemoveStringProperty("ObjectCopiedSetIdKey");
                        re.RemoveStringProperty("ObjectCopyLayoutType");
                    }
                    // The clone is registered both in the region's flat entity list, which the
                    // copy scan reads, and in the label's own list.
                    region.LabelEntities.Add(newZce);
                    lc.LabelEntities.Add(newZce);
                }
            }

            if (affectedNumbers.Any())
            {
                AddObjectCopiesAndIncrementedDateTimeToNewlyCreatedLabels(region, affectedNumbers);
                // Template items are requested for the span fromLabelIndex..toLabelIndex, which
                // can differ from the numbers actually created.
                UdfObjectHelper.AddTemplateItemsToNewLabels(region.OwnerDesign, fromLabelIndex, toLabelIndex, region.OwnerDesign.IsLineMode());

                if (removeEmptyBottomLines)
                {
                    var affectedLabelContentsInSource = region.LabelContents.Where(l => affectedNumbers.Contains(l.LabelNumber));
                    foreach (LabelContent originalLabelContent in affectedLabelContentsInSource)
                    {
                        foreach (ZoneContainerEntity zce in originalLabelContent.LabelEntities.OfType<ZoneContainerEntity>())
                        {
                            if (zce.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES)
                            {
                                zce.EnforceFixedLineCount(zce.FixedLineCount, false, removeEmptyBottomLines);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Line-mode duplication from whole source labels. Each source label is inserted under its
        /// own label number, then copies and template items are added, and varying line counts are
        /// optionally enforced.
        /// </summary>
        public static void CreateDuplicateLineModeLabelContentsForData(Region region, IEnumerable<LabelContent> sourceLabelContents, int toLabelIndex, bool removeEmptyBottomLines = false)
        {
            List<int> affectedNumbers = new List<int>();

            foreach (LabelContent sourceLabel in sourceLabelContents)
            {
                region.LabelContents.InsertLabelFromLabel(region, sourceLabel, sourceLabel.LabelNumber);

                // The inserted label is looked up again to carry over a set length override, which
                // InsertLabelFromLabel is not relied on to copy.
                LabelContent nl = region.LabelContents.Find(sourceLabel.LabelNumber);
                if (sourceLabel.OverrideLabelLength.HasValue)
                    nl.OverrideLabelLength = sourceLabel.OverrideLabelLength;

                affectedNumbers.Add(sourceLabel.LabelNumber);
            }

            if (sourceLabelContents.Any())
            {
                AddObjectCopiesAndIncrementedDateTimeToNewlyCreatedLabels(region, affectedNumbers);
                // The template span starts at the first source label's number, so
                // sourceLabelContents is expected in ascending label order for the span to cover
                // all inserted labels.
                UdfObjectHelper.AddTemplateItemsToNewLabels(region.OwnerDesign, sourceLabelContents.First().LabelNumber, toLabelIndex, region.OwnerDesign.IsLineMode());

                if (removeEmptyBottomLines)
                {
                    var affectedLabelContentsInSource = region.LabelContents.Where(l => affectedNumbers.Contains(l.LabelNumber));
                    foreach (LabelContent originalLabelContent in affectedLabelContentsInSource)
                    {
                        foreach (ZoneContainerEntity zce in originalLabelContent.LabelEntities.OfType<ZoneContainerEntity>())
                        {
                            ZoneContainerEntity zm = zce as ZoneContainerEntity;
                            if (zm.FixedLineCount == ZoneContainerEntity.LINECOUNT_VARIES)
                            {
                                zm.EnforceFixedLineCount(zm.FixedLineCount, false, removeEmptyBottomLines);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a label built from sample at copyToLabelNumber. It then adds a clone of the
        /// first member of each AllLabels set, and of each AllLabelsEveryX set whose step is
        /// exactly 1, since that step means every label.
        /// </summary>
        public static void AddCopiedEntitiesToInsertedLabel(Region region, int copyToLabelNumber, LabelContent sample)
        {
            List<RichTextEntity> incrementedDateTimeEntities = new List<RichTextEntity>();
            // The copy sets are gathered before InsertLabel runs, so the scan reflects the region
            // as it was before the new label arrived.
            var objectCopiedEntities = region.GetObjectCopyAndIncrementedDateTimeToAllAndXAndForRegion(out incrementedDateTimeEntities);

            region.InsertLabel(copyToLabelNumber, sample);

            if (objectCopiedEntities.Count > 0)
            {
                // GetValueOrDefault turns a null step into 0, so every-X sets without a step are
                // excluded here.
                var allLabelsEveryXEntities = objectCopiedEntities.Where(x => x.ObjectCopyType == ObjectCopyLayoutType.AllLabels.ToString() ||
                                                                              (x.ObjectCopyType == ObjectCopyLayoutType.AllLabelsEveryX.ToString() &&
                                                                              x.StepNumber.GetValueOrDefault() == 1));
                foreach (var item in allLabelsEveryXEntities)
                {
                    var originalEntity = item.EntitiesInSet.FirstOrDefault();
                    var copy = originalEntity.Clone();
                    ZoneContainerEntity parentZone = copy.Parent as ZoneContainerEntity;

                    if (originalEntity is RichTextEntity)
                    {
                        // When the copied line is the human-readable text of a barcode in one of
                        // these sets, the barcode copy in the new label is pointed at the new
                        // line's ID. Only a barcode already present in the new label can be found,
                        // matched by its copy-set id.
                        var allBarcode = allLabelsEveryXEntities.Where(x => x.EntitiesInSet.OfType<BarcodeEntity>().Any(y => y.HumanReadableEntities.Any()));
                        foreach (ObjectCopiedEntities oi in allBarcode)
                        {
                            BarcodeEntity barcode = oi.EntitiesInSet.OfType<BarcodeEntity>().FirstOrDefault(x => x.HumanReadableEntities.Contains(originalEntity.ID));

                            if (barcode != null)
                            {
                                var tempGuid = Guid.Empty;

                                Guid objectCopyAllBarcodeSetId = Guid.Empty;
                                barcode.GetObjectCopiedId(out objectCopyAllBarcodeSetId);

                                LabelContent lbl = region.LabelContents.FirstOrDefault(x => x.LabelNumber == copyToLabelNumber);
                                if (lbl != null)
                                {
                                    BarcodeEntity matchedBarcode = lbl.LabelEntities.OfType<BarcodeEntity>().FirstOrDefault(x => x.GetObjectCopiedId(out tempGuid) && tempGuid == objectCopyAllBarcodeSetId);

                                    if (matchedBarcode != null)
                                    {
                                        // The list is cleared first, so the barcode in the new
                                        // label refers only to this label's text copy and not to
                                        // the original line.
                                        matchedBarcode.HumanReadableEntities.Clear();
                                        matchedBarcode.HumanReadableEntities.Add(copy.ID);
                                    }
                                }
                            }
                        }
                    }

                    if (parentZone != null && copy.ParentRegion == region)
                    {
                        // The clone still points at the source zone, so it is moved to the zone
                        // with the same ZoneId in the new label before being added. Wiremarking is
                        // restarted when that zone uses it.
                        copy.Parent = copy.ParentRegion.GetZoneContainer(parentZone.ZoneId, copyToLabelNumber); // get correct cloned ZCE
                        region.AddLabelEntity(copy, copyToLabelNumber, parentZone.ZoneId);
                        if (copy.Parent != null && (copy.Parent as ZoneContainerEntity).IsWiremarked)
                        {
                            (copy.Parent as ZoneContainerEntity).StartWireMark();
                        }
                    }
                    else if (copy.ParentRegion == region)
                    {
                        // Copies outside any zone are added to the label directly; copies whose
                        // parent region is another region are skipped.
                        region.AddLabelEntity(copy, copyToLabelNumber);
                    }
                }
            }
        }

        /// <summary>
        /// Rounds a zero-based last label index up to the end of its sheet row. Example: 4 columns
        /// and index 5 give remainder 6 % 4 = 2, so the result is 5 + 4 - 2 = 7, filling labels
        /// 0..7. An index of 7 or a single column leaves the value unchanged. ColumnsPerSheet must
        /// not be 0, or the modulo throws.
        /// </summary>
        public static int CalculateLastNeededLabelIndex(Region region, int currentLastLabelIndex)
        {
            int cardWidth = region.PageProperties.ColumnsPerSheet;
            int remainder = (currentLastLabelIndex + 1) % cardWidth;
            int lastNeededLabelIndex = (cardWidth > 1 && remainder != 0) ? (currentLastLabelIndex + cardWidth - remainder) : (currentLastLabelIndex);
            return lastNeededLabelIndex;
        }

        #region Copy To an entity If Needed

        /// <summary>
        /// Adds, for each distinct new label number, the copies that label should receive: every-X
        /// copies whose position matches, all-labels copies, and cross-zone copies. It then extends
        /// incremented date-time schemes that the new labels reach beyond.
        /// </summary>
        private static void AddObjectCopiesAndIncrementedDateTimeToNewlyCreatedLabels(Region region, IList<int> newlyCreatedLabelsList)
        {
            if (newlyCreatedLabelsList.Count == 0)
                return;

            List<RichTextEntity> incrementedDateTimeEntities = new List<RichTextEntity>();
            // Copy sets are gathered once per call and reused for every new label, so copies added
            // in this loop do not join the sets.
            var objectCopiedEntities = region.GetObjectCopyAndIncrementedDateTimeToAllAndXAndForRegion(out incrementedDateTimeEntities);

            if (objectCopiedEntities.Count > 0)
            {
                foreach (int i in newlyCreatedLabelsList.ToList().Distinct())
                {
                    var allLabelsEveryXEntities = objectCopiedEntities.Where(x => x.ObjectCopyType == ObjectCopyLayoutType.AllLabelsEveryX.ToString());
                    foreach (var item in allLabelsEveryXEntities)
                    {
                        var originalEntity = item.EntitiesInSet.FirstOrDefault();
                        var copy = originalEntity.Clone();
                        ZoneContainerEntity parentZone = copy.Parent as ZoneContainerEntity;

                        int firstLabelNumber = originalEntity.Contents.First().LabelNumber;
                        // A label receives the copy when it shares the original's remainder modulo
                        // the step. Example: step 3 with the original on label 1 matches labels 4
                        // and 7. A step of -1 makes both remainders 0, so every label matches,
                        // while a null step makes Value throw.
                        if (firstLabelNumber % item.StepNumber.Value == i % item.StepNumber)
                        {
                            if (parentZone != null && copy.ParentRegion == region)
                            {
                                // Zoned copies that are not rich text are skipped. The continue
                                // also skips the step-property removal below for that set.
                                if (!(copy is RichTextEntity))
                                    continue;

                                ZoneContainerEntity newParent = copy.ParentRegion.GetZoneContainer(parentZone.ZoneId, i);
                                RichTextEntity copyOfRichTextEntity = copy as RichTextEntity;
                                copyOfRichTextEntity.Parent = newParent;
                                copyOfRichTextEntity.VerticalTextAlignment = newParent.VerticalAlignment;
                                newParent.ArrangeTextItems();

                                // Pads the target zone so the copy's line exists. Example:
                                // LineNumber 4 with 3 entities in the zone gives 4 - (3 - 1) = 2
                                // lines to add.
                                int numOfLinesToAdd = copyOfRichTextEntity.LineNumber - (newParent.LabelEntities.Count - 1);

                                if (numOfLinesToAdd > 0)
                                {
                                    newParent.AddLines(numOfLinesToAdd);
                                }
                                // The copy is added only if the zone now reaches its line number,
                                // so a zone that could not be padded is left without it.
                                if (!(newParent.LabelEntities.Count - 1 < copyOfRichTextEntity.LineNumber))
                                {
                                    region.AddLabelEntity(copyOfRichTextEntity, i, parentZone.ZoneId);
                                }

                                // Rotation is realigned only when the target zone's rotation
                                // differs from the source zone's.
                                if (newParent.Rotation != parentZone.Rotation)
                                {
                                    newParent.AdjustEntitiesBasedOnRotation();
                                }
                                if (newParent.IsWiremarked)
                                {
                                    newParent.StartWireMark();
                                }
                            }
                            else if (copy.ParentRegion == region)
                            {
                                region.AddLabelEntity(copy, i);
                            }

                            // The stored step is read by GetObjectCopyStepInformationForRegion
                            // only when a set has a single member. With two or more members the
                            // step is derived from their positions instead.
                            if (item.EntitiesInSet.Count >= 2) // don't remove if only one entity.
                            {
                                EntityWithDynamicProperties enityWithProperties = originalEntity as EntityWithDynamicProperties;
                                enityWithProperties.RemoveStringProperty("ObjectCopyStepNumber");
                            }
                        }
                    }
                    var allLabelsEntities = objectCopiedEntities.Where(x => x.ObjectCopyType == ObjectCopyLayoutType.AllLabels.ToString());
                    foreach (var item in allLabelsEntities)
                    {
                        var originalEntity = item.EntitiesInSet.FirstOrDefault();
                        var copy = originalEntity.Clone();
                        ZoneContainerEntity parentZone = copy.Parent as ZoneContainerEntity;

                        // All-labels copies are added to every new label without a position test
                        // and without line padding. Unlike the every-X pass, arrangement happens
                        // after the entity is added.
                        if (parentZone != null && copy.ParentRegion == region)
                        {
                            if (!(copy is RichTextEntity))
                                continue;

                            ZoneContainerEntity newParent = copy.ParentRegion.GetZoneContainer(parentZone.ZoneId, i);
                            RichTextEntity copyOfRichTextEntity = copy as RichTextEntity;
                            copyOfRichTextEntity.Parent = newParent;
                            copyOfRichTextEntity.VerticalTextAlignment = newParent.VerticalAlignment;
                            region.AddLabelEntity(copyOfRichTextEntity, i, parentZone.ZoneId);

                            if (newParent.Rotation != parentZone.Rotation)
                            {
                                newParent.AdjustEntitiesBasedOnRotation();
                            }
                            // need to do this on newly added label.
                            newParent.ArrangeTextItems();

                            if (newParent.IsWiremarked)
                            {
                                newParent.StartWireMark();
                            }
                        }
                        else if (copy.ParentRegion == region)
                        {
                            region.AddLabelEntity(copy, i);
                        }
                    }
                    // Cross-zone sets copy every member, not just the first, and attach each clone
                    // to the label without any zone handling.
                    var copiedToAllEntities = objectCopiedEntities.Where(x => x.ObjectCopyType == CHICLET_COPY_TO_ALL);
                    foreach (var item in copiedToAllEntities)
                    {
                        foreach (EntityBase copyEntity in item.EntitiesInSet)
                        {
                            var copy = copyEntity.Clone();

                            if (copy.ParentRegion == region)
                            {
                                region.AddLabelEntity(copy, i);
                            }
                        }
                    }
                }
            }
            // Incremented date-time schemes are handled once per distinct scheme id, using the
            // first entity bound to that scheme as the layout prototype.
            if (incrementedDateTimeEntities.Count > 0)
            {
                var allDataSchemeIds = incrementedDateTimeEntities.Select(e => e.DataSchemeId).Distinct();
                foreach (Guid schemeID in allDataSchemeIds)
                {
                    UdfDataScheme scheme = region.OwnerDesign.GetDataScheme(schemeID);
                    var schemeReference = incrementedDateTimeEntities.Where(e => e.DataSchemeId == schemeID).FirstOrDefault();
                    if (scheme == null || schemeReference == null)
                        continue;

                    PrintEngine.UDF.Databinding.DateTimeData.DateTimeDataAdapter dateTimeAdapter = scheme.DataAdapter as PrintEngine.UDF.Databinding.DateTimeData.DateTimeDataAdapter;
                    if (dateTimeAdapter == null || dateTimeAdapter.DateTimeIncrements.Count < 1)
                        continue;
                    var newLBNumber = newlyCreatedLabelsList.Max();
                    // Skips schemes whose labels already cover the new labels. Example:
                    // StartLabelNumber 0 and NumberOfLabels 10 give a limit of 9; a largest new
                    // label of 8 is skipped, while 9 or more refreshes the scheme.
                    if (newLBNumber < dateTimeAdapter.NumberOfLabels + scheme.DataPlacement.StartLabelNumber - 1)
                        continue;

                    scheme.LayoutManager.SetDefaultEntityProtoType(schemeReference);
                    // The label count never shrinks: it grows to the region's label count only
                    // when that is larger.
                    dateTimeAdapter.NumberOfLabels = region.LabelContents.Count > dateTimeAdapter.NumberOfLabels
                        ? region.LabelContents.Count
                        : dateTimeAdapter.NumberOfLabels;
                    scheme.RefreshData();
                    int[] allAffectedLabelNumbers = scheme.BuildListOfAffectedLabelNumbers(region.OwnerDesign.FirstSide.PageProperties.ColumnsPerSheet);

                    // Empty-label generation is off while the scheme is applied and is then set to
                    // true, whatever its earlier value was.
                    region.GenerateEmptyLabelContents = false;
                    var deletedEntities = scheme.ApplyDataSchemeToDesign(region.OwnerDesign, allAffectedLabelNumbers );

                    var dateTimeIncrementEntities = region.LabelEntities.GetNonContainerEntities<RichTextEntity>().Where(x => x.DataSchemeId == scheme.SchemeId);

                    foreach (RichTextEntity re in dateTimeIncrementEntities)
                    {
                        // Entities bound to the refreshed scheme are marked to copy to all labels.
                        // Reverse-colour entities take the first side's back colour.
                        re.SetProperty("CopyToAllLabels", true);
                        if (re.IsReverseColor)
                        {
                            re.BackColor = region.OwnerDesign.FirstSide.BackColor;
                        }
                    }
                    region.GenerateEmptyLabelContents = true;
                }
            }
        }

        /// <summary>
        /// Builds the region's copy sets, each keyed by copy-set id with its members and layout
        /// type, and returns the incremented date-time text entities separately through the out
        /// list.
        /// </summary>
        private static List<ObjectCopiedEntities> GetObjectCopyAndIncrementedDateTimeToAllAndXAndForRegion(this Region region, out List<RichTextEntity> incrementedDateTimeEntities)
        {
            List<ObjectCopiedEntities> objectCopiedEntities = new List<ObjectCopiedEntities>();
            incrementedDateTimeEntities = new List<RichTextEntity>();
            Guid tempGuid = Guid.Empty;
            string tempObjectCopyType = String.Empty;
            LabelContent anyLabel = region.LabelContents.FirstOrDefault();
            // Cross-zone sets are read only from the region's first label and only outside line
            // mode; they are tagged with CHICLET_COPY_TO_ALL and a step of -1.
            if (anyLabel != null && !region.OwnerDesign.IsLineMode())
            {
                foreach (EntityWithDynamicProperties entity in anyLabel.LabelEntities.OfType<EntityWithDynamicProperties>())
                {
                    if (entity.IsEntityObjectCopyAcrossZones() && entity.IsCopiedToAllLabels())
                    {
                        tempGuid = entity.GetAcrossZonesObjectCopyId();
                        ObjectCopiedEntities current = objectCopiedEntities.Where(x => x.ID == tempGuid).FirstOrDefault();

                        if (current != null)
                        {
                            current.EntitiesInSet.Add(entity);
                        }
                        else
                        {
                            ObjectCopiedEntities oe = new ObjectCopiedEntities(tempGuid);
                            oe.EntitiesInSet.Add(entity);
                            oe.ObjectCopyType = CHICLET_COPY_TO_ALL;
                            oe.StepNumber = -1;
                            objectCopiedEntities.Add(oe);
                        }
                    }
                }
            }

            foreach (EntityBase entity in region.LabelEntities.GetNonContainerEntities())
            {
                RichTextEntity re = entity as RichTextEntity;
                // The && short-circuit means the layout type is read only for entities that carry
                // a copy-set id. Layout types other than AllLabels and AllLabelsEveryX are
                // ignored.
                if (entity.GetObjectCopiedId(out tempGuid) && entity.GetObjectCopiedLayoutType(out tempObjectCopyType))
                {
                    if (tempObjectCopyType == ObjectCopyLayoutType.AllLabels.ToString())
                    {
                        // Lookup by id covers every set collected so far, including the cross-zone
                        // sets from the first label.
                        ObjectCopiedEntities current = objectCopiedEntities.Where(x => x.ID == tempGuid).FirstOrDefault();

                        if (current != null)
                        {
                            current.EntitiesInSet.Add(entity);
                        }
                        else
                        {
                            ObjectCopiedEntities oe = new ObjectCopiedEntities(tempGuid);
                            oe.EntitiesInSet.Add(entity);
                            oe.ObjectCopyType = tempObjectCopyType;
                            oe.StepNumber = -1;
                            objectCopiedEntities.Add(oe);
                        }
                    }
                    else if (tempObjectCopyType == ObjectCopyLayoutType.AllLabelsEveryX.ToString())
                    {
                        ObjectCopiedEntities current = objectCopiedEntities.Where(x => x.ID == tempGuid).FirstOrDefault();

                        if (current != null)
                        {
                            current.EntitiesInSet.Add(entity);
                        }
                        else
                        {
                            ObjectCopiedEntities oe = new ObjectCopiedEntities(tempGuid);
                            oe.EntitiesInSet.Add(entity);
                            oe.ObjectCopyType = tempObjectCopyType;
                            oe.StepNumber = -1;
                            objectCopiedEntities.Add(oe);
                        }
                    }
                }
                else if (re != null && re.IsDataBound && re.IsCopiedToAllLabels())
                {
                    if (re.IsIncrementedDateTimeEntity(region.OwnerDesign))
                    {
                        incrementedDateTimeEntities.Add(re);
                    }
                }
            }

            var entitiesAsStep = objectCopiedEntities.Where(x => x.ObjectCopyType == ObjectCopyLayoutType.AllLabelsEveryX.ToString());
            foreach (ObjectCopiedEntities objCopyEntity in entitiesAsStep)
            {
                // Every-X steps start at -1 and are filled in here from the positions of the set's
                // members across the whole region.
                objCopyEntity.StepNumber = GetObjectCopyStepInformationForRegion(region, objCopyEntity.ID);
            }

            return objectCopiedEntities;
        }

        #endregion Copy To an entity If Needed
    }
}
