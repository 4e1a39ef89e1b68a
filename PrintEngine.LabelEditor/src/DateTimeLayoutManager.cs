/*
 * Places the values of a data scheme's result table onto the label contents of a design, as one
 * bound entity per cell, repeated across consecutive affected labels. Apply first prepares label
 * contents for the affected range. It then walks every scheme column and each of its column
 * formats, builds a prototype with SetupPrototype, clones it per row, binds and fills it, and
 * places copies through AddEntityToRegion, which either replaces a zone line or a template entity
 * or simply adds the entity. An optional default prototype, stored beforehand with
 * SetDefaultEntityProtoType, takes precedence in SetupPrototype. Every entity displaced along the
 * way is collected and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PrintEngine.Common;
using PrintEngine.LabelEditor.ExtensionMethods;
using PrintEngine.Logging;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;

namespace PrintEngine.LabelEditor
{
    [Serializable]
    public class DateTimeLayoutManager : IUdfDataLayoutManager
    {
        public const int MaxNumberOfLabels = 10000;
        /// <summary>
        /// Lower and upper bounds used to clamp the per-label copy count read from the scheme's
        /// label-copies column.
        /// </summary>
        public const int MinLabelCopies = 1;
        public const int MaxLabelCopies = 999;

        /// <summary>
        /// Shared identifier returned by Id, taken from Constants.DateTimeLayoutManagerId.
        /// </summary>
        private static readonly Guid _id = Constants.DateTimeLayoutManagerId;
        /// <summary>
        /// Optional prototype; when set, SetupPrototype clones it for every column format instead
        /// of building an entity from templates or the factory.
        /// </summary>
        private EntityBase _defaultEntityProtoType;

        public Guid Id
        {
            get
            {
                return _id;
            }
        }

        public void SetDefaultEntityProtoType(EntityBase entityBase)
        {
            _defaultEntityProtoType = entityBase;
        }

        public EntityBase GetDefaultEntityProtoType()
        {
            return _defaultEntityProtoType;
        }

        /// <summary>
        /// affectedLabelNumbers must hold at least one entry and design.Regions[0] must have a
        /// first label content. Returns every entity removed or overwritten while placing data.
        /// </summary>
        public IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            // The first and last entries bound the range for which label contents are prepared
            // below.
            int firstLabelNumber = affectedLabelNumbers[0];
            // Line mode is decided once, from the first label content of the first region, and
            // governs every row and column.
            bool isLineMode = design.Regions[0].LabelContents[0].IsLineMode();
            int lastLabelNumber = affectedLabelNumbers[affectedLabelNumbers.Count() - 1];
            if (isLineMode)
            {
                // In line mode, sample contents for the range are generated unlinked and handed to
                // the helper; otherwise the helper builds the contents from the label range
                // directly.
                Dictionary<Region, List<LabelContent>> sampleLabelContentCollections = LabelContentFactory.GetSampleLabelContentCollection(firstLabelNumber, lastLabelNumber, LabelContentGenerationMode.NotLinked, firstLabelNumber);
                UdfLabelContentHelper.CreateLabelContentsForData(design, sampleLabelContentCollections, true);
            }
            else
            {
                UdfLabelContentHelper.CreateLabelContentsForData(design, firstLabelNumber, lastLabelNumber, true);
            }
            List<DeletedEntity> entitiesToRemove = new List<DeletedEntity>();
            foreach (DataSourceColumnMetadata udfDataColumnInfo in udfDataScheme.Columns)
            {
                // Single throws unless exactly one result-table column has this name; its index
                // becomes both the bound DataColumn and the GetRecord column.
                DataSourceColumnMetadata columnInfo =
                    udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataColumnInfo.Name);
                var col = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(columnInfo);

                // Find the index of LabelCopies column
                int labelCopiesIdx = -1;
                // An index of -1 means no copies column is configured, and every label then keeps
                // its existing copy count.
                if (!string.IsNullOrEmpty(udfDataScheme.LabelCopiesColumnName))
                {
                    DataSourceColumnMetadata copiesColumnInfo = udfDataScheme.ResultTable.TableInfo.Columns.Single(x =>
                        x.Name == udfDataScheme.LabelCopiesColumnName);
                    labelCopiesIdx = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(copiesColumnInfo);
                }

                // Without column formats the loop below runs once with a null format. With three
                // formats it runs three times, each pass placing the same data on its own side,
                // zone, line and label offset.
                bool usingColumnFormats = udfDataColumnInfo.ColumnFormats != null && udfDataColumnInfo.ColumnFormats.Any();
                int cfCount = usingColumnFormats ? udfDataColumnInfo.ColumnFormats.Count() : 1;
                for (int cfidx = 0; cfidx < cfCount; cfidx++)
                {
                    var columnFormat = usingColumnFormats ? udfDataColumnInfo.ColumnFormats.ToList()[cfidx] : null;
                    // Counts the affected labels already consumed by earlier rows; it restarts at
                    // zero for each format, so every format starts again from the first affected
                    // label.
                    int labelCopiesAdded = 0;

                    // One prototype per format; each row works on its own clone of it.
                    EntityBase entityBase = SetupPrototype(columnFormat, design);
                    for (int currentIteration = 0;
                        currentIteration < udfDataScheme.DataPlacement.SequenceRepeats;
                        currentIteration++)
                    {
                        for (int row = 0; row < udfDataScheme.ResultTable.RowCount; row++)
                        {
                            RichTextDocument data = udfDataScheme.ResultTable.GetRecord(col, row);
                            // The clone must be data bound, otherwise no column or row can be
                            // attached and the method throws.
                            EntityBase otherSideEntity = entityBase.Clone();
                            IDataBoundEntity dbEntity = otherSideEntity as IDataBoundEntity;
                            if (dbEntity == null)
                            {
                                throw new InvalidOperationException();
                            }
                            // Binding to scheme, column and row ties the entity to its source
                            // cell.
                            dbEntity.DataSchemeId = udfDataScheme.SchemeId;
                            dbEntity.DataColumn = col;
                            dbEntity.DataRow = row;
                            if (usingColumnFormats)
                            {
                                // Records which of the column's formats produced this entity.
                                dbEntity.ColumnFormatIndex = udfDataColumnInfo.GetFormatIndex(columnFormat);
                            }

                            // Replace Enter '\n' with space ' '
                            if (isLineMode)
                            {
                                // DO NOT USE data.ReplaceChars, as we do NOT want to change the whole text in the document.
                                data.Text = ReplaceEnterOnSpace(data.Text);
                                // Must set SetValueFromData for Line Mode after adjusting the data text
                                SetValueFromData(dbEntity, data);
                            }
                            else
                            {
                                SetValueFromData(dbEntity, data);
                            }

                            if (usingColumnFormats)
                            {
                                // Runs after the value is set, so the format's properties and
                                // bounds are the last ones written to the entity.
                                RestoreColumnFormatProperties(otherSideEntity, columnFormat);
                            }
                            int labelCopies = 1;
                            if (labelCopiesIdx != -1)
                            {
                                // A failed parse leaves labelCopies at 0, which is clamped to 1
                                // further down; "1500" is clamped to 999.
                                int.TryParse(udfDataScheme.ResultTable.GetRecord(labelCopiesIdx, row).Text, out labelCopies);
                            }


                            // Row r's copies land on consecutive labels. With NumberOfCopies 2 and
                            // labels [5,6,7,8,9,10], row 0 uses 5 and 6, row 1 uses 7 and 8, row 2
                            // uses 9 and 10.
                            for (int copy = 0; copy < udfDataScheme.DataPlacement.NumberOfCopies; copy++)
                            {
                                // Once the affected labels run out, the remaining copies and rows
                                // place nothing, although the counter below still advances.
                                if (copy + labelCopiesAdded >= affectedLabelNumbers.Length)
                                {
                                    break;
                                }
                                // The format's LabelNumberOffset shifts the target; for example,
                                // affected label 5 with offset 1 places the entity on label 6.
                                int labelNumber = affectedLabelNumbers[copy + labelCopiesAdded] + ((usingColumnFormats) ? columnFormat.LabelNumberOffset : 0);

                                // Without formats, the region comes from SetupPrototype: the
                                // prototype's own region or the first region of the design.
                                Region targetRegion = usingColumnFormats ? design.Regions[columnFormat.SideIndex] : otherSideEntity.ParentRegion;

                                // Each copy gets its own clone, so otherSideEntity stays unplaced
                                // and can be cloned again for later copies and for the alternate
                                // side.
                                EntityBase entityToAdd = otherSideEntity.Clone();

                                entitiesToRemove.AddRange(AddEntityToRegion(entityToAdd, targetRegion, labelNumber, columnFormat));


                                var entityRichText = entityToAdd as RichTextEntity;
                                // Rich text in line mode is fitted to its zone; the zone is
                                // formatted from the prototype only when no profile is defined.
                                if (isLineMode && entityRichText != null)
                                {
                                    if (LabelContentFactory.IsProfileDefined() == false)
                                    {
                                        entityRichText.ParentZoneContainer.FormatParentZoneContainer(entityBase);
                                    }
                                    entityRichText.SetRichTextWidthForZoneContainer();
                                }

                                // Handle Mirror Linked Entities
                                if (targetRegion.HasMirrorLinkedEntities && targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Any(zce => zce.LabelEntities.Any(rte => rte.ID == entityToAdd.ID)))
                                {
                                    // Locates the zone container that holds the just-added entity,
                                    // then looks in the same label for a different zone container
                                    // to receive the mirrored copy.
                                    ZoneContainerEntity originalZoneContainer =
                                        targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Where((zce) =>
                                                zce.LabelEntities.Where(rte => rte.ID == entityToAdd.ID).Any()).
                                            FirstOrDefault();
                                    ZoneContainerEntity mZoneContainer = targetRegion.LabelContents
                                        .FirstOrDefault(lc => lc.LabelNumber == labelNumber)
                                        .LabelEntities.OfType<ZoneContainerEntity>().Where(le => le.ID != originalZoneContainer.ID)
                                        .FirstOrDefault();

                                    var cloneEntity = entityToAdd.Clone();
                                    ColumnFormat cloneColumnFormat = columnFormat.Clone();
                                    // When the label has no second container, the original is
                                    // cloned and given the ZoneId of another zone in the region,
                                    // and the cloned format is pointed at that zone.
                                    if (mZoneContainer == null)
                                    {
                                        var newGuid = targetRegion.LabelEntities.OfType<ZoneContainerEntity>().Where(z => z.ZoneId != originalZoneContainer.ZoneId)
                                            .FirstOrDefault().ZoneId;
                                        mZoneContainer = (ZoneContainerEntity)originalZoneContainer.Clone(false);
                                        mZoneContainer.ZoneId = newGuid;
                                        cloneColumnFormat.ZoneId = newGuid;
                                    }
                                    else
                                    {
                                        cloneColumnFormat.ZoneId = mZoneContainer.ZoneId;
                                    }

                                    // The mirrored clone is placed through the same path, then
                                    // both entities store each other's ID under
                                    // MirrorLinksToEntities.
                                    entitiesToRemove.AddRange(AddEntityToRegion(cloneEntity, targetRegion, labelNumber, cloneColumnFormat));

                                    if (!LabelContentFactory.IsProfileDefined())
                                    {
                                        mZoneContainer.FormatParentZoneContainer(entityBase);
                                    }
                                    mZoneContainer.ArrangeTextItems();
                                    ((EntityWithDynamicProperties)cloneEntity).SetProperty("MirrorLinksToEntities", entityToAdd.ID.ToString());
                                    ((EntityWithDynamicProperties)entityToAdd).SetProperty("MirrorLinksToEntities", cloneEntity.ID.ToString());
                                }

                                // The first region other than the target; with a single region
                                // this is null and duplication is skipped.
                                Region alternateSideRegion = design.Regions.FirstOrDefault(region => region != targetRegion);
                                // The duplicate uses the same label number and column format as
                                // the primary copy.
                                if (udfDataScheme.DataPlacement.DuplicateDataOnSecondSide && alternateSideRegion != null)
                                {
                                    entitiesToRemove.AddRange(AddEntityToRegion(otherSideEntity.Clone(), alternateSideRegion, labelNumber, columnFormat));
                                }
                                if (labelCopiesIdx != -1)
                                {
                                    LabelContent labelContent = targetRegion.LabelContents.Find(labelNumber);
                                    if (labelContent != null)
                                    {
                                        // Clamps into [MinLabelCopies, MaxLabelCopies]; for
                                        // example, 0 becomes 1 and 1500 becomes 999.
                                        labelContent.LabelCopies = (labelCopies < MinLabelCopies) ? MinLabelCopies : ((labelCopies > MaxLabelCopies) ? MaxLabelCopies : labelCopies);
                                    }
                                }

                                if (targetRegion.GenerateEmptyLabelContents
                                    && targetRegion.LabelContents.LastPrintableLabelNbr ==
                                        targetRegion.LabelContents.Count() - 1)
                                {
                                    // We do not want blanks label in the middle of contents so
                                    // only create empty label contents when we reach the last existing LabelNumber
                                    int label = targetRegion.LabelContents.LastPrintableLabelNbr + 1;
                                    LabelContent labelContent = targetRegion.LabelContents.Find(label);
                                    // Double check there is a missing LabelContent to ensure no repeat duplicates
                                    if (labelContent == null)
                                    {
                                        // Blank contents are generated from the label after the
                                        // last printable one up to the last needed index, computed
                                        // from lastLabelNumber + 1.
                                        int lastNeededLabelIndex =
                                            UdfLabelContentHelper.CalculateLastNeededLabelIndex(targetRegion,
                                                lastLabelNumber + 1);
                                        // Zero-based first label, never negative; a
                                        // firstLabelNumber of 1 or 0 both give 0.
                                        int firstLabelIndex = Math.Max(0, firstLabelNumber - 1);
                                        // Generated contents are linked unless a profile is
                                        // defined.
                                        LabelContentGenerationMode linked = LabelContentFactory.IsProfileDefined() ? LabelContentGenerationMode.NotLinked : LabelContentGenerationMode.Linked;
                                        // Every region receives the same range, so all sides keep
                                        // matching label contents.
                                        foreach (Region region in design.Regions)
                                        {
                                            List<LabelContent> labelContentCollection = new List<LabelContent>();
                                            for (int idx = label; idx <= lastNeededLabelIndex; idx++)
                                            {
                                                LabelContent ls = LabelContentFactory.GetSampleLabelContent(region, idx, linked, firstLabelIndex);
                                                labelContentCollection.Add(ls);
                                            }
                                            region.DuplicateLineModeLabel(labelContentCollection, lastNeededLabelIndex, true);
                                        }
                                    }
                                }
                            }
                            // Advances by NumberOfCopies per row, even when the copy loop stopped
                            // early.
                            labelCopiesAdded += udfDataScheme.DataPlacement.NumberOfCopies;
                        }
                    }
                }
            }
            // After all placement, empty label contents are pruned from every region.
            foreach (Region region in design.Regions)
            {
                region.LabelContents.RemoveEmptyContents();
            }
            return entitiesToRemove;
        }

        /// <summary>
        /// Overridable hook for applying a cell's rich text to a bound entity.
        /// </summary>
        protected virtual void SetValueFromData(IDataBoundEntity dbEntity, RichTextDocument data)
        {
            dbEntity.SetValueFromData(data);
        }

        /// <summary>
        /// Each Environment.NewLine sequence becomes one space; "A" + NewLine + "B" yields "A B".
        /// </summary>
        private string ReplaceEnterOnSpace(string str)
        {
            return str.Replace(Environment.NewLine, " ");
        }

        /// <summary>
        /// Places an entity on one label. A format with a ZoneId puts it into that zone at its
        /// line. Otherwise it is added directly, after removing any instance of the same template.
        /// Returns what was removed or overwritten.
        /// </summary>
        private IEnumerable<DeletedEntity> AddEntityToRegion(EntityBase entityBase, Region region, int labelNumber, ColumnFormat columnFormat)
        {
            ExceptionHelper.EnsureArgumentNotNull(entityBase, "entityBase");
            ExceptionHelper.EnsureArgumentNotNull(region, "region");
            List<DeletedEntity> entitiesReplaced = new List<DeletedEntity>();
            // A null format or a null ZoneId both take the non-zone path.
            if (columnFormat?.ZoneId != null)
            {
                // A missing label content defers to region.AddLabelEntity with the zone id. A
                // present content whose zone is not found adds nothing and returns an empty list.
                LabelContent lc = region.LabelContents.Find(labelNumber);
                if (lc != null)
                {
                    ZoneContainerEntity zce = lc.LabelEntities.FindZoneContainer((Guid)columnFormat.ZoneId);
                    if (zce != null)
                    {
                        var richText = entityBase as RichTextEntity;
                        // If the entity's current zone has more lines than the target zone, the
                        // difference is added first; for example, 5 against 3 adds 2 lines.
                        if (richText.Parent != null && (richText.Parent as ZoneContainerEntity).LabelEntities.Count > zce.LabelEntities.Count)
                        {
                            int clampLimit = (richText.Parent as ZoneContainerEntity).LabelEntities.Count - zce.LabelEntities.Count;
                            zce.AddLines(clampLimit);
                        }

                        // Reparenting must precede the size check, which reads
                        // ParentZoneContainer.
                        richText.Parent = zce;
                        if (!richText.ParentZoneContainer.IsFixedSize)
                        {
                            //We should resize here, because there should be fixed measurements for formatting
                            LineModeHelper.SetRichTextEntityToRenderedLength(richText);
                        }

                        // A format with a ZoneId is expected to carry a LineNumber; the line
                        // number doubles as the index into the zone's LabelEntities.
                        int targetLineNumber = columnFormat.LineNumber.Value;
                        var targetRichTextEntities = zce.LabelEntities.OfType<RichTextEntity>();
                        RichTextEntity overwrittenEntity;
                        // Without a template id the occupant of the target line is replaced. With
                        // one, the entity that has the same template id is replaced and its line
                        // number is adopted; if none is found, the format's line is kept.
                        if (columnFormat.TemplateObjectId == Guid.Empty)
                        {
                            overwrittenEntity = targetRichTextEntities.FirstOrDefault(r => r.LineNumber == targetLineNumber);
                        }
                        else
                        {
                            overwrittenEntity = targetRichTextEntities.FirstOrDefault(r => r.TemplateObjectId == columnFormat.TemplateObjectId);
                            if (overwrittenEntity != null)
                            {
                                targetLineNumber = overwrittenEntity.LineNumber;
                            }
                            richText.LineNumber = targetLineNumber;
                        }
                        // For wiremarked zones the last original line is raised to cover the
                        // target; for example, 3 with target 5 becomes 5.
                        if (zce.IsWiremarked && targetLineNumber > zce.LineNumberOfLastOriginalText)
                        {
                            zce.LineNumberOfLastOriginalText = targetLineNumber;
                        }

                        // The replacement inherits the overwritten entity's mirror link, so an
                        // existing mirror pairing carries over to the new entity.
                        if (overwrittenEntity != null)
                        {
                            if (overwrittenEntity.HasMirrorLinkedEntitiesKey())
                            {
                                string mirrorLink = overwrittenEntity.GetStringProperty("MirrorLinksToEntities");
                                ((EntityWithDynamicProperties)entityBase).SetProperty("MirrorLinksToEntities", mirrorLink);
                            }
                            //replacing the old entity with the new one
                            zce.LabelEntities[targetLineNumber] = entityBase;
                            if (zce.IsWiremarked)
                            {
                                zce.UpdateWiremarkLinkedEntitiesText(entityBase as RichTextEntity);
                            }
                            // Records the overwritten entity with its zone, plus the last original
                            // line for wiremarked zones only.
                            entitiesReplaced.Add(new DeletedEntity(overwrittenEntity, overwrittenEntity.ParentRegion, labelNumber, columnFormat.ZoneId.Value, zce.IsWiremarked ? (int?)zce.LineNumberOfLastOriginalText : null));
                        }
                        else //lineNumber exceeds existing rows; pad with blank lines
                        {
                            var desiredIndex = richText.LineNumber;
                            int lastLineToAdd = 0;
                            int lastLineAdded = 0;
                            if (desiredIndex > zce.LabelEntities.Count)
                            {
                                lastLineToAdd = desiredIndex - zce.LabelEntities.Count;
                                lastLineAdded = zce.InsertUntilLineNumberCanFit(desiredIndex - 1);
                            }

                            if (lastLineToAdd == lastLineAdded)
                            {
                                zce.LabelEntities.Insert(desiredIndex, richText);
                                zce.ArrangeTextItems();
                            }
                            else
                            {
                                // When padding falls short, the entity is not inserted and only
                                // this info line is logged.
                                ProxyLogger.Instance.InfoFormat("DateTimeManager does not add enough lines. lineNumber={0}, ExistinLines={1}, ZoneBound={2}, fontSize={3}", richText.LineNumber, zce.LabelEntities.Count, zce.ZoneBounds, richText.Value.Font.Size);
                            }
                        }
                    }
                }
                else
                {
                    region.AddLabelEntity(entityBase, labelNumber, (Guid)columnFormat.ZoneId);
                }
            }
            else
            {
                //we must strip out a non-zone container template entity from the appropriate label content prior to adding
                //so as to replace it with the same element cloned from the current source design
                if ((columnFormat?.TemplateObjectId ?? entityBase.TemplateObjectId).Equals(Guid.Empty) == false)
                {
                    // The gate prefers the format's template id, but the search matches on the
                    // entity's own TemplateObjectId.
                    EntityBase extantTemplateElementInstance =
                        region.LabelContents.CreateLabelContent(labelNumber).LabelEntities
                            .FirstOrDefault(e => e.TemplateObjectId == entityBase.TemplateObjectId);
                    if (extantTemplateElementInstance != null)
                    {
                        // The old instance is removed without move or zone autoscaling and is
                        // recorded with no zone or line.
                        region.RemoveLabelEntity(extantTemplateElementInstance, labelNumber, move: false,
                            autoScaleZoneContainer: false);
                        DeletedEntity deletedEntity = new DeletedEntity(extantTemplateElementInstance, region,
                            labelNumber, null, null);
                        entitiesReplaced.Add(deletedEntity);
                    }
                }
                // The entity is added whether or not an old instance was found.
                region.AddLabelEntity(entityBase, labelNumber);
            }
            return entitiesReplaced;
        }

        /// <summary>
        /// Returns without touching bounds when there is no format or no default properties, even
        /// if EntityBounds is set.
        /// </summary>
        private void RestoreColumnFormatProperties(EntityBase entityBase, ColumnFormat format)
        {
            if (format == null || format.DefaultProperties == null)
            {
                return;
            }
            format.DefaultProperties.ApplyTo(entityBase);
            if (format.EntityBounds.HasValue)
            {
                Rect rect = format.EntityBounds.Value;
                entityBase.Position = rect.Location;
                entityBase.Width = rect.Width;
                entityBase.Height = rect.Height;
            }
        }

        /// <summary>
        /// Resolves the prototype in order: a clone of the default prototype; the template entity
        /// whose ID equals the format's TemplateObjectId; a factory object of the format's entity
        /// type; or, with no format or an empty template id, a factory object of the format's type
        /// or a fixed type id. It then applies the format's region, properties, zone line settings,
        /// bounds and rotation anchor.
        /// </summary>
        private EntityBase SetupPrototype(ColumnFormat columnFormat, Design design)
        {
            EntityBase prototypeEntity = GetDefaultEntityProtoType()?.Clone();
            if (prototypeEntity != null)
            {
                // The clone keeps the prototype's zone, which FormatParentZoneContainer reads.
                prototypeEntity.Parent = GetDefaultEntityProtoType().Parent;
            }

            if (prototypeEntity == null)
            {
                // Find extant non-zone container template entities from our source design
                if (columnFormat != null && columnFormat.TemplateObjectId.Equals(Guid.Empty) == false)
                {
                    // Searches the non-container entities of every template region, matching
                    // entity ID against the format's TemplateObjectId, and clones the first match.
                    prototypeEntity = (from r in design.TemplateRegions
                                       from e in r.LabelEntities.GetNonContainerEntities()
                                       select new { r, e })
                        .Where(a => a.e.ID.Equals(columnFormat.TemplateObjectId)).Select(a => a.e.Clone())
                        .FirstOrDefault();

                    if (prototypeEntity == null)
                    {
                        prototypeEntity =
                            EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                        prototypeEntity.Initialize();
                    }

                    // Stamping the template id lets AddEntityToRegion find and replace an earlier
                    // instance of the same template on a label.
                    prototypeEntity.TemplateObjectId = columnFormat.TemplateObjectId;
                }
                else
                {
                    // With no format given, a fixed entity type id is used.
                    prototypeEntity =
                        EntityFactory.GetLabelObject(columnFormat?.EntityTypeId ??
                                                     new Guid("CFBE4EB0-037B-11DE-8C30-0800200C9A66"));
                    prototypeEntity.Initialize();
                }

            }

            // A format forces the region by SideIndex; otherwise an existing region is kept and
            // only a missing one defaults to the first region.
            if (columnFormat != null)
            {
                prototypeEntity.ParentRegion = design.Regions[columnFormat.SideIndex];
            }
            else
            {
                if (prototypeEntity.ParentRegion == null)
                {
                    prototypeEntity.ParentRegion = design.Regions.First();
                }
            }

            if (columnFormat != null)
            {
                if (columnFormat.DefaultProperties != null)
                {
                    columnFormat.DefaultProperties.ApplyTo(prototypeEntity);
                }
                if (columnFormat.ZoneId != null)
                {
                    // Zone-bound rich text wraps, survives empty text and takes the format's line
                    // number, which AddEntityToRegion uses as its list index.
                    RichTextEntity r = prototypeEntity as RichTextEntity;
                    if (r != null)
                    {
                        r.IsWrapText = true;
                        r.PreserveOnEmptyText = true;
                        r.LineNumber = (int)columnFormat.LineNumber;
                    }
                }
                if (columnFormat.EntityBounds != null)
                {
                    Rect rect = columnFormat.EntityBounds.Value;
                    prototypeEntity.Position = rect.Location;
                    prototypeEntity.Width = rect.Width;
                    prototypeEntity.Height = rect.Height;
                }
                // The rotation anchor is applied last, after position and size are set.
                if (columnFormat.RotationAnchor != null)
                {
                    prototypeEntity.SetRotationAnchorPoint(columnFormat.RotationAnchor);
                }
            }
            return prototypeEntity;
        }

        /// <summary>
        /// Fits a rich text entity to its zone's width and rearranges the zone; entities with no
        /// parent zone are left untouched.
        /// </summary>
        private void SetEntityWidthAndAdjustLines(RichTextEntity addedEntity)
        {
            if (addedEntity == null)
            {
                return;
            }

            if (addedEntity.ParentZoneContainer == null)
            {
                return;
            }

            ZoneContainerEntity parentZoneContainer = addedEntity.ParentZoneContainer;
            addedEntity.SetRichTextWidthForZoneContainer();
            parentZoneContainer.ArrangeTextItems();

            // Arranges a second time only when lines were added or removed, since line changes
            // shift item positions.
            var lineNumbersAdded = parentZoneContainer.AddRemoveLinesToStackedText(false);
            if (lineNumbersAdded)
            {
                parentZoneContainer.ArrangeTextItems();
            }
        }
    }
}
