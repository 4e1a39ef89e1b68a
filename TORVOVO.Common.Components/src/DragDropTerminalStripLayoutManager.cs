/*
 * Fills the text entities of a terminal-strip label with data-scheme values, one value per block,
 * and checks beforehand whether that would replace existing content. The blocks are an
 * ObservableCollection of TerminalBlockPiece kept in PartInfo.Tag, and every method here reads
 * that same list. SetupInitialZoneForScheme marks the start block and its line (1 or 2) and stores
 * the list back in PartInfo.Tag. Apply and the overwrite check then begin at that block and skip
 * spacer blocks through GetStartIndex. SetupPrototype builds the entity that Apply clones for
 * every data row. The label-length and zone-count helpers pass the same list to
 * TerminalBlockUtilities.
 */
using TORVOVO.Common.Components.ErrorProcessing;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Core;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.UDF.Databinding;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace TORVOVO.Common.Components
{
    [Serializable]
    public class DragDropTerminalStripLayoutManager : DragDropLayoutManager, IUdfDataLayoutManager
    {
        /// <summary>
        /// Returns one static identifier that is shared by every instance of this manager.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
        }
        /// <summary>
        /// When false, WillOverWriteData returns true at once and no content is inspected.
        /// </summary>
        private bool _shouldValidateOverwritingData;
        private static readonly Guid _id = PrintEngine.LabelEditor.Constants.DragDropTerminalStripLayoutManagerId;

        #region Publics        

        /// <summary>
        /// The setter returns early when the value is unchanged, so setting the same value again
        /// does nothing.
        /// </summary>
        public bool ShouldValidateOverWriteData
        {
            set { if (_shouldValidateOverwritingData == value) return; _shouldValidateOverwritingData = value; }
            get { return _shouldValidateOverwritingData; }
        }

        /// <summary>
        /// Question shown before existing content is replaced; when it is null or empty,
        /// WillOverWriteData uses Resources.ReplaceContentQuestion instead.
        /// </summary>
        public string OverWriteDataQuestion { set; get; }

        #region Overridables
        
        /// <summary>
        /// affectedLabelNumbers must have at least one element, because its first entry is read
        /// straight away. Values are written per column format, per sequence repeat, per data row
        /// and per copy into consecutive non-spacer blocks. They go into TextEntityOne or
        /// TextEntityTwo, depending on the start line.
        /// </summary>
        public override IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            //First we apply any order to the udf data but producing a new datatable with format applied
            udfDataScheme.RefreshDesignData(design, true);

            //We can safely store here the starting label number to avoid calculate it inside the iterations
            StartingLabelNumber = affectedLabelNumbers[0];
            // Set at most once per call: the first time a copy is placed, it takes the index of
            // the sorted view zone that contains the prototype's position, or -1 when no zone
            // contains it.
            int? zoneIndex = null;

            var deletedEntities = new List<DeletedEntity>();

            foreach (var udfDataColumnInfo in udfDataScheme.Columns)
            {
                // Maps the scheme column to its index in the result table by name; that index is
                // the DataColumn stored on each placed entity.
                var udfDataColumn = udfDataScheme.ResultTable.TableInfo.Columns
                    .FirstOrDefault(c => c.Name == udfDataColumnInfo.Name);
                var colIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(udfDataColumn);
                int labelCopiesColumnIndex = -1;

                // Single throws when the named copies column is missing or appears more than once,
                // so a bad column name stops Apply here.
                if (!string.IsNullOrEmpty(udfDataScheme.LabelCopiesColumnName))
                {
                    var labelCopiesColumn = udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataScheme.LabelCopiesColumnName);
                    labelCopiesColumnIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(labelCopiesColumn);
                }

                foreach (var columnFormat in udfDataColumnInfo.ColumnFormats)
                {
                    // These are reset for each column format, so every column format starts again
                    // at the start block. zoneCount is the block index, currentZonePosition is the
                    // line (1 or 2), and zoneShift offsets the label index.
                    int zoneCount = 0;
                    int currentZonePosition = -1;
                    int zoneShift = 0;

                    var entityPrototype = SetupPrototype(columnFormat, design);

                    var sequenceRepeats = 1;

                    // Only the "AdvancedImport" editor repeats the sequence. zoneCount is not
                    // reset between repeats, so each repeat continues on the blocks after the
                    // previous one instead of writing over them.
                    if (udfDataScheme.EditorId == "AdvancedImport")
                    {
                        sequenceRepeats = udfDataScheme.DataPlacement.SequenceRepeats;
                    }

                    for (int sequenceRepeatIndex = 0; sequenceRepeatIndex < sequenceRepeats; sequenceRepeatIndex++)
                    {
                        int zonesToProcess = GetRowCount(udfDataScheme, affectedLabelNumbers);
                        for (int dataRowIndex = 0; dataRowIndex < zonesToProcess; dataRowIndex++)
                        {                                                      
                            var dataSource = udfDataScheme.ResultTable.GetRecord(colIndex, dataRowIndex);

                            // Each row gets a fresh clone, so the binding and value set below
                            // never touch the shared prototype.
                            var udfEntityClone = entityPrototype.Clone();
                            var udfDataEntity = udfEntityClone as IDataBoundEntity;

                            // A prototype type that does not bind data aborts the whole Apply, and
                            // entities already written in earlier iterations keep their new
                            // values.
                            if (udfDataEntity == null)
                            {
                                throw new InvalidOperationException();
                            }

                            //Assign binding info
                            udfDataEntity.DataSchemeId = udfDataScheme.SchemeId;
                            udfDataEntity.DataColumn = colIndex;
                            udfDataEntity.DataRow = dataRowIndex;
                            udfDataEntity.ColumnFormatIndex = udfDataColumnInfo.GetFormatIndex(columnFormat);

                            //Copy in the data contents
                            SetValueFromData(udfDataEntity, dataSource);
                            // Formatting runs after the raw value is set; rich text then needs its
                            // metrics recomputed so its measured size matches the formatted text.
                            FormatDataboundEntity(udfDataEntity, null);
                            if (udfDataEntity is RichTextEntity)
                            {
                                CommonTextHelper.UpdateTextEntityMetrics(udfDataEntity as RichTextEntity);
                            }

                            // Without part info, rows are still bound and formatted on the clone,
                            // but nothing is written to any block entity.
                            if (PartInfo != null)
                            {
                                ObservableCollection<TerminalBlockPiece> blockItems = PartInfo.Tag as ObservableCollection<TerminalBlockPiece>;

                                //We need to conside posibles spacer zones      
                                zoneCount = zoneCount == 0 ? blockItems.IndexOf(blockItems.FirstOrDefault(b => b.IsStartBlock)) : zoneCount;
                                // When no block is marked as the start, IndexOf(null) yields -1
                                // and the row is skipped. This is why SetupInitialZoneForScheme
                                // must run first.
                                if (zoneCount < blockItems.Count && zoneCount > -1)
                                {
                                    // Moves past spacer blocks to the next real block. The line
                                    // number is taken only on the first call, while
                                    // currentZonePosition is still -1, so every later row stays on
                                    // the same line.
                                    var data = GetStartIndex(blockItems, zoneCount, currentZonePosition);
                                    zoneCount = data.Key;
                                    currentZonePosition = data.Value;

                                    int copies;

                                    // Copies come per row from the copies column, where
                                    // non-numeric text counts as 1, or otherwise from
                                    // DataPlacement.NumberOfCopies. For example, "3" writes the
                                    // same value and DataRow into three consecutive blocks,
                                    // because zoneCount grows by one for each copy.
                                    if (labelCopiesColumnIndex != -1)
                                    {
                                        if (!int.TryParse(udfDataScheme.ResultTable.GetRecord(labelCopiesColumnIndex, dataRowIndex).Text,
                                            out copies))
                                        {
                                            copies = 1;
                                        }
                                    }
                                    else
                                    {
                                        copies = udfDataScheme.DataPlacement.NumberOfCopies;
                                    }

                                    for (int i = 0; i < copies; i++)
                                    {
                                        // ElementAt throws when zoneCount has passed the end of
                                        // the block list.
                                        TerminalBlockPiece block = blockItems.ElementAt(zoneCount);
                                        List<LabelZoneInfo> zones;
                                        //As part info doesnt retain zone elements on order, we need to
                                        //Process the order based on the zone orientation>
                                        if (udfDataScheme.DataPlacement.ProcessingDirection == LabelProcessingDirection.Horizontal)
                                        {
                                            //We sort the zones by x axis, then by y axis in a descending order
                                            zones = PartInfo.Zones.Where(zone => zone.ZoneType == ZoneType.View).OrderBy(x => x.OffsetX)
                                                .ThenByDescending(y => y.OffsetY).ToList();
                                        }
                                        else
                                        {
                                            //We sort the zones by y axis, then by x axis in a descending order
                                            zones = PartInfo.Zones.Where(zone => zone.ZoneType == ZoneType.View).OrderBy(x => x.OffsetY)
                                                .ThenByDescending(y => y.OffsetX).ToList();
                                        }

                                        if (!zoneIndex.HasValue)
                                        {
                                            var zone =
                                                zones.FirstOrDefault(
                                                    zone =>
                                                        zone.ZoneType == ZoneType.View &&
                                                        new Rect(zone.OffsetX.PartDimensionInInches(),
                                                            zone.OffsetY.PartDimensionInInches(),
                                                            zone.Width.PartDimensionInInches(),
                                                            zone.Height.PartDimensionInInches()).Contains(entityPrototype.Position));

                                            zoneIndex = zones.IndexOf(zone);
                                        }

                                        //We calculate the total zones to add so we can project an anchor position.  
                                        int zonesToAdd = zones.Count;

                                        //Position adecuation
                                        var anchorZone =
                                        zones.FirstOrDefault(z => block.Zones.Contains(z.Id)); //Doesnt matter which zone. Zones are global

                                        var offsetX = anchorZone.OffsetX;
                                        var offsetY = anchorZone.OffsetY;

                                        //Apply the offset from the zone to the entity
                                        udfEntityClone.Position = new Point(udfEntityClone.Position.X + offsetX.PartDimensionInInches(), udfEntityClone.Position.Y + offsetY.PartDimensionInInches());



                                        //Copy the content to the target region
                                        var labelIndex = affectedLabelNumbers[i + zoneShift];

                                        var region1 = design.Regions[columnFormat.SideIndex];

                                        var textEntityId = currentZonePosition == 1 ? block.TextEntityOne : block.TextEntityTwo;
                                        var entity = region1.LabelEntities.FindLabelEntity(textEntityId) as RichTextEntity;

                                        if (entity != null)
                                        {
                                            var udfRichTextEntity = udfEntityClone as RichTextEntity;
                                            if (udfRichTextEntity != null)
                                            {
                                                // When the target is already bound to a different,
                                                // non-empty scheme, that scheme's data is first
                                                // cleared from the design through
                                                // CleanDataFromUdfDataScheme. Only then is the
                                                // entity rebound to this scheme.
                                                if (entity.DataSchemeId != Guid.Empty && entity.DataSchemeId != udfRichTextEntity.DataSchemeId)
                                                {
                                                    udfDataScheme.CleanDataFromUdfDataScheme(design, entity.DataSchemeId);
                                                }
                                                entity.Value = udfRichTextEntity.Value;

                                                entity.DataSchemeId = udfRichTextEntity.DataSchemeId;
                                            }

                                            // Column and row are set even when the clone is not
                                            // rich text, so the block entity still records where
                                            // its data came from.
                                            entity.DataColumn = colIndex;
                                            entity.DataRow = dataRowIndex;

                                        }

                                        zoneShift = ((dataRowIndex + 1 + (zonesToAdd % (zonesToAdd))) == 0) ? zoneShift + 1 : zoneShift;

                                        zoneCount++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // This runs after all placements, so contents left empty by the loops are removed from
            // every region.
            foreach (Region region in design.Regions)
            {
                region.LabelContents.RemoveEmptyContents();
            }

            return deletedEntities;
        }

        #region ILayoutUdf

        /// <summary>
        /// Finds the first entity in the first UDF region that is bound to schemeId, and marks the
        /// block that holds it as the start. If that entity is the block's TextEntityOne the start
        /// line is 1; if it is TextEntityTwo the start line is 2. When no bound entity or no
        /// matching block exists, this method marks no block.
        /// </summary>
        public void SetupInitialZoneForScheme(Guid schemeId, LabelDesignFile design)
        {
            ObservableCollection<TerminalBlockPiece> blockItems = GetZoneBlocks();
            TerminalBlockPiece.InitializeStartAndPositionBlockForDragAndDrop(blockItems);

            Region terminalStripRegion = design.UDFDesign.Regions.First();
            var entity1 = terminalStripRegion.GetDataAllBoundEntites(schemeId).FirstOrDefault();
            if (entity1 != null)
            {
                var block =
                    blockItems.FirstOrDefault(b => b.TextEntityOne == entity1.ID);

                if (block != null)
                {
                    block.IsStartBlock = true;
                    block.StartPosition = 1;
                }
                else
                {
                    block =
                    blockItems.FirstOrDefault(b => b.TextEntityTwo == entity1.ID);
                    if (block != null)
                    {
                        block.IsStartBlock = true;
                        block.StartPosition = 2;
                    }
                }
            }


            // The list is stored back in PartInfo.Tag, which is where Apply, WillOverWriteData and
            // the other helpers read it from.
            PartInfo.Tag = blockItems;
        }

        /// <summary>
        /// Both the part info and its blocks are passed so TerminalBlockUtilities can measure the
        /// label when it has the given number of zones.
        /// </summary>
        public double GetNewLabelLength(int zones, RulerUnit unitOfMeasure)
        {
            ObservableCollection<TerminalBlockPiece> blockItems = GetZoneBlocks();
            return TerminalBlockUtilities.GetNewLabelLength(PartInfo, blockItems, zones, unitOfMeasure);
        }

        /// <summary>
        /// Same calculation as GetNewLabelLength, fixed to inches.
        /// </summary>
        public double GetNewLabelLengthInInches(int zones)
        {
            return GetNewLabelLength(zones, RulerUnit.Inches);
        }

        /// <summary>
        /// maximumLengthSupported is in inches, and the count comes from
        /// TerminalBlockUtilities.GetNumbersOfBlocksThatFitInLength.
        /// </summary>
        public int GetNumbersOfZonesThatFitInLengthInInches(int zones, double maximumLengthSupported)
        {
            ObservableCollection<TerminalBlockPiece> blockItems = GetZoneBlocks();
            return TerminalBlockUtilities.GetNumbersOfBlocksThatFitInLength(PartInfo, blockItems, zones, maximumLengthSupported, RulerUnit.Inches);
        }



        /// <summary>
        /// Blocks are rebuilt in the first region. They use one or two text lines, matching the
        /// current last non-spacer block.
        /// </summary>
        public void ReGenerateZones(Design design, int zones)
        {
            ObservableCollection<TerminalBlockPiece> blockItems = PartInfo.Tag as ObservableCollection<TerminalBlockPiece>;
            bool twoLinesBlocks = AreTwoLinesBlocks(blockItems);
            TerminalBlockUtilities.GenerateBlocks(PartInfo, design.Regions.First(), blockItems, zones, twoLinesBlocks);
        }

        /// <summary>
        /// With a copies column, the result is the sum of the copies on every row, with non-numeric
        /// text counting as 1. For example, rows "2", "x" and "3" give 2 + 1 + 3 = 6. Without that
        /// column, the result is the number of affected labels.
        /// </summary>
        public int GetTotalNumberOfZones(UdfDataScheme scheme, int[] affectedLabels)
        {
            int totalZones = 0;
            var twoStartedCopiesColIndex = -1;

            int copies;

            if (!string.IsNullOrEmpty(scheme.LabelCopiesColumnName))
            {
                // Single throws when the named copies column is missing or duplicated.
                var labelCopiesColumn = scheme.ResultTable.TableInfo.Columns.Single(x => x.Name == scheme.LabelCopiesColumnName);
                twoStartedCopiesColIndex = scheme.ResultTable.TableInfo.Columns.IndexOf(labelCopiesColumn);
            }

            if (twoStartedCopiesColIndex != -1)
            {
                for (int i = 0; i < scheme.ResultTable.RowCount; i++)
                {
                    if (!int.TryParse(scheme.ResultTable.GetRecord(twoStartedCopiesColIndex, i).Text, out copies))
                    {
                        copies = 1;
                    }

                    totalZones += copies;
                }

            }
            else
            {
                totalZones = affectedLabels.Count(); ;
            }
            return totalZones;
        }

        /// <summary>
        /// Returns (true, 0) when no blocks need to be added, and (false, n) when
        /// TerminalBlockUtilities reports n more blocks. For example, 12 zones and n = 4 give
        /// (false, 4).
        /// </summary>
        public KeyValuePair<bool, int> IsZonesOfDataFitInCurrentLabelQuantity(Design design, int totalZones)
        {
            var zonesFit = true;
            var zonesMissing = 0;

            int blocksToadd = TerminalBlockUtilities.GetNumbersOfBlocksToAdd(PartInfo.Tag as ObservableCollection<TerminalBlockPiece>, totalZones);
            if (blocksToadd > 0)
            {
                zonesFit = false;
                zonesMissing = blocksToadd;
            }

            return new KeyValuePair<bool, int>(zonesFit, zonesMissing);
        }

        /// <summary>
        /// true means the caller may go ahead; false means the user declined. The check runs once
        /// per column format, so the question can be asked more than once when several formats hit
        /// existing content.
        /// </summary>
        public bool WillOverWriteData(PrintEngine.UDF.Databinding.UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            if (!ShouldValidateOverWriteData)
                return true;

            foreach (var udfDataColumnInfo in udfDataScheme.Columns)
            {
                foreach (var columnFormat in udfDataColumnInfo.ColumnFormats)
                {
                    int iterations = 1;

                    if (udfDataScheme.EditorId == "AdvancedImport")
                    {
                        iterations = udfDataScheme.DataPlacement.SequenceRepeats;
                    }

                    Region report = design.Regions[columnFormat.SideIndex];
                    // This is the number of blocks to inspect. For example, 4 labels with 2
                    // sequence repeats and 1 copy give 4 × 2 × 1 = 8.
                    int zonesToReviewCount = affectedLabelNumbers.Count() * iterations * udfDataScheme.DataPlacement.NumberOfCopies;

                    if (WillDataBeOverWritten(udfDataScheme, PartInfo, report, zonesToReviewCount))
                    {
                        var preNotice = OverWriteDataQuestion;

                        if (string.IsNullOrEmpty(preNotice))
                        {
                            preNotice = Resources.ReplaceContentQuestion;
                        }

                        // The question is shown through the user interaction service found by the
                        // service locator; answering no stops the check and returns false.
                        if (!BWServiceLocator.Current.GetUserInteractionService().ShowYesNoQuestion(preNotice, null))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        #endregion
        #endregion
        #endregion

        #region Overrides

        /// <summary>
        /// The base default prototype is used first. When there is none, a template entity is
        /// cloned, searched first in the design regions and then in the template regions. When no
        /// template is found, a factory instance is created. Column format settings are applied
        /// after that.
        /// </summary>
        protected override EntityBase SetupPrototype(ColumnFormat columnFormat, Design design)
        {
            // Now setup object (prototype) from the column format
            var entityPrototype = GetDefaultEntityProtoType();
            if (entityPrototype == null)
            {
                //looks like template is empty
                //lets look if we have template based column
                EntityBase templateItem = null;
                if (!columnFormat.TemplateObjectId.Equals(Guid.Empty))
                {
                    templateItem =
                        design.Regions.SelectMany(
                            r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e)
                            .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));

                    if (templateItem == null)
                    {
                        templateItem =
                            design.TemplateRegions.SelectMany(
                                r => r.LabelEntities.GetNonContainerEntities(), (r, e) => e)
                                .FirstOrDefault(e => e.ID.Equals(columnFormat.TemplateObjectId));
                    }


                    //if we found the item, create a copy
                    if (templateItem != null)
                    {
                        // The template is cloned, so the settings applied below never change the
                        // entity that is in the design.
                        entityPrototype = templateItem.Clone();
                    }
                    else
                    {
                        //otherwise, create a default instance
                        entityPrototype = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                        entityPrototype.Initialize();
                    }
                    // The template id is recorded even when the template was not found and a
                    // factory default was created instead.
                    entityPrototype.TemplateObjectId = columnFormat.TemplateObjectId;
                }
                else
                {
                    //otherwise, create a default instance
                    entityPrototype = EntityFactory.GetLabelObject(columnFormat.EntityTypeId);
                    entityPrototype.Initialize();
                }
            }

            // SideIndex chooses the region here, and Apply uses the same index to pick the region
            // whose block entities are written.
            entityPrototype.ParentRegion = design.Regions[columnFormat.SideIndex];

            //Apply any default properties
            if (columnFormat.DefaultProperties != null)
            {
                // Bounds are applied after the default properties, so the column's bounds replace
                // any position or size those properties set.
                columnFormat.DefaultProperties.ApplyTo(entityPrototype);
            }

            //Apply Bounds
            if (columnFormat.EntityBounds != null)
            {
                var bounds = columnFormat.EntityBounds.Value;
                entityPrototype.Position = bounds.Location;
                entityPrototype.Width = bounds.Width;
                entityPrototype.Height = bounds.Height;
            }

            //Apply rotation anchor
            if (columnFormat.RotationAnchor.HasValue)
            {
                entityPrototype.SetRotationAnchorPoint(columnFormat.RotationAnchor);
            }

            return entityPrototype;
        }
        #endregion

        #region Privates

        /// <summary>
        /// Returns null when PartInfo.Tag does not hold a TerminalBlockPiece collection.
        /// </summary>
        private ObservableCollection<TerminalBlockPiece> GetZoneBlocks()
        {
            ObservableCollection<TerminalBlockPiece> blockItems;
            blockItems = PartInfo.Tag as ObservableCollection<TerminalBlockPiece>;

            return blockItems; ;
        }

        /// <summary>
        /// Decides from the last non-spacer block: it is two-line when its second text entity id is
        /// set. An empty list, or a list of only spacers, gives false.
        /// </summary>
        private bool AreTwoLinesBlocks(ObservableCollection<TerminalBlockPiece> blockItems)
        {
            bool twoLines = false;

            //Check the last block item to see if its two lines or one
            var lastBlock = blockItems.LastOrDefault(b => !b.IsSpacerBlock);
            if (lastBlock != null)
            {
                twoLines = lastBlock.TextEntityTwo != Guid.Empty;
            }

            return twoLines;
        }

        /// <summary>
        /// This method was added to account to optional spacer blocks that might be mixed on the list.
        /// </summary>
        /// <param name="blockItems"></param>
        /// <param name="index"></param>
        /// <param name="position"></param>
        /// <returns></returns>
        private KeyValuePair<int, int> GetStartIndex(ObservableCollection<TerminalBlockPiece> blockItems, int index, int position)
        {
            // Example: with index 3 a spacer, 4 a spacer and 5 a real block, and position -1, the
            // result is (5, StartPosition of block 3). The position comes from the first block
            // examined.
            bool isSpacer = true;
            do
            {
                TerminalBlockPiece terminalBlockPiece = blockItems.ElementAt(index);
                position = position == -1 ? terminalBlockPiece.StartPosition : position;
                isSpacer = terminalBlockPiece.IsSpacerBlock;
                index = isSpacer ? index + 1 : index;
            } while (isSpacer);

            return new KeyValuePair<int, int>(index, position);
        }

        /// <summary>
        /// Starts at the start block, skipping spacers, and examines at most the number of blocks
        /// left or totalZonesToEvaluate, whichever is smaller. For example, 10 blocks starting at
        /// index 3 with 20 to evaluate checks indexes 3 to 9. It returns true at the first entity
        /// that already holds content.
        /// </summary>
        private bool WillDataBeOverWritten(UdfDataScheme udfDataScheme, LabelPartInfo partInfo, Region region, int totalZonesToEvaluate)
        {
            bool overwrite = false;

            if (partInfo != null)
            {
                int zoneCount = 0;
                var currentZonePosition = -1;
                ObservableCollection<TerminalBlockPiece> blockItems = PartInfo.Tag as ObservableCollection<TerminalBlockPiece>;

                zoneCount = zoneCount == 0 ? blockItems.IndexOf(blockItems.FirstOrDefault(b => b.IsStartBlock)) : zoneCount;

                if (zoneCount < blockItems.Count && zoneCount > -1)
                {
                    var data = GetStartIndex(blockItems, zoneCount, currentZonePosition);
                    zoneCount = data.Key;
                    currentZonePosition = data.Value;
                }

                var totalZones = (blockItems.Count - zoneCount);
                totalZones = totalZones < totalZonesToEvaluate ? totalZones : totalZonesToEvaluate;


                for (int i = zoneCount; i < zoneCount + totalZones; i++)
                {
                    var block = blockItems.ElementAtOrDefault(i);

                    if (block != null)
                    {
                        var entityId = currentZonePosition == 1 ? block.TextEntityOne :
                            block.TextEntityTwo;
                        var entity = region.LabelEntities.FirstOrDefault(e => e.ID == entityId);


                        // Entities already bound to this scheme are left out, because applying the
                        // same scheme again only replaces its own data.
                        if (entity != null && (!(entity is IDataBoundEntity) || (entity as IDataBoundEntity).DataSchemeId != udfDataScheme.SchemeId))
                        {
                            var richTextEntity = entity as RichTextEntity;
                            if (richTextEntity != null)
                            {
                                // The flag is assigned, not combined, but the loop breaks as soon
                                // as it is true, so any non-empty rich text or barcode makes the
                                // result true.
                                overwrite = !String.IsNullOrEmpty(richTextEntity.Value.Text);
                            }

                            var barcodeEntity = entity as BarcodeEntity;
                            if (barcodeEntity != null)
                            {
                                overwrite = !String.IsNullOrEmpty(barcodeEntity.Value);
                            }
                            if (overwrite)
                                break;
                        }
                    }
                }
            }

            return overwrite;
        }

        #endregion

    }
}
