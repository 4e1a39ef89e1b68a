namespace TORVOVO.Common.Components
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using TORVOVO.Common.Components.ErrorProcessing;
    using TORVOVO.Common.Components.Properties;
    using TORVOVO.Core;
    using PrintEngine.Common;
    using PrintEngine.LabelEditor;
    using PrintEngine.LabelPartsDB;
    using PrintEngine.Renderers;
    using PrintEngine.UDF;
    using PrintEngine.UDF.Databinding;
    using PrintEngine.UDF.Extensions;
    using PrintEngine.UDF.Logic;

    /// <summary>
    /// A <see cref="IUdfDataLayoutManager" /> which places entities on their targeted zone and is independent of the data Page Layout and Sequence data settings
    /// </summary>
    [Serializable]
    public class DragDropAcrossZonesLayoutManager : DragDropLayoutManager, IUdfDataLayoutManager
    {
        /// <summary>
        /// Layout manager Identifier
        /// </summary>
        private static readonly Guid _id = PrintEngine.LabelEditor.Constants.DragDropAcrossZonesLayoutManagerId;

        /// <summary>
        /// When the label can only be created in Line Mode (therefore only a line mode label), need to ensure that
        /// no entities are placed on the created label because the default entity placements mechanism would do that by default killing
        /// the entities that are placed later on in the process.
        /// </summary>
        private bool wasEntitiesCreatedOnLabel;

        /// <summary>
        /// Indicates that we should generate entities on new zone without entities and delete existing entities when the new entity drop on the zone.
        /// </summary>
        private bool shouldGenerateEntitiesOnNewZonesAndDeleteIntersectingObjects;

        /// <summary>
        /// The label view rotation that will be used
        /// </summary>
        private double _labelViewRotation;

        /// <summary>
        /// Indicates if the layout manager should validate the existence of contents overwriding and will notify the user.
        /// </summary>
        private bool _shouldValidateOverwritingData;

        /// <summary>
        /// Gets a unique Id.
        /// </summary>
        /// <value>
        /// The unique Id.
        /// </value>
        public Guid Id => _id;

        /// <inheritdoc />
        public bool ShouldGenerateEntitiesOnNewZonesAndDeleteIntersectingObjects
        {
            get
            {
                return this.shouldGenerateEntitiesOnNewZonesAndDeleteIntersectingObjects;
            }

            set
            {
                if (this.shouldGenerateEntitiesOnNewZonesAndDeleteIntersectingObjects == value)
                {
                    return;
                }

                this.shouldGenerateEntitiesOnNewZonesAndDeleteIntersectingObjects = value;
            }
        }

        /// <inheritdoc />
        public double LabelViewRotation
        {
            get
            {
                return this._labelViewRotation;
            }

            set
            {
                if (this._labelViewRotation == value)
                {
                    return;
                }

                this._labelViewRotation = value;
            }
        }

        /// <inheritdoc />
        public bool ShouldValidateOverWriteData
        {
            get
            {
                return this._shouldValidateOverwritingData;
            }

            set
            {
                if (this._shouldValidateOverwritingData == value)
                {
                    return;
                }

                this._shouldValidateOverwritingData = value;
            }
        }

        /// <summary>
        /// Gets the over write data question
        /// </summary>
        public string OverWriteDataQuestion { get; set; }

        /// <inheritdoc />
        public override IEnumerable<DeletedEntity> Apply(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            this.wasEntitiesCreatedOnLabel = false;
            // The design data is refreshed before layout so that the records read by row and
            // column reflect the current design.
            udfDataScheme.RefreshDesignData(design, true);
            // affectedLabelNumbers must contain at least one entry. Only the first one is used as
            // the starting label, and later labels are reached by incrementing.
            this.StartingLabelNumber = affectedLabelNumbers[0];
            var removed = new List<DeletedEntity>();

            // Iterate columns
            foreach (var udfDataColumnInfo in udfDataScheme.Columns)
            {
                var dataSourceColumnMetadata = udfDataScheme.ResultTable.TableInfo.Columns.FirstOrDefault(c => c.Name == udfDataColumnInfo.Name);
                // If no source column matches the name, FirstOrDefault yields null and IndexOf
                // returns -1, which is then used as the data column.
                var index = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(dataSourceColumnMetadata);

                int? copiesColumnIndex = null;
                if (!string.IsNullOrEmpty(udfDataScheme.LabelCopiesColumnName))
                {
                    // Single throws when the copies column name matches zero columns or more than
                    // one.
                    var copiesColumn = udfDataScheme.ResultTable.TableInfo.Columns.Single(x => x.Name == udfDataScheme.LabelCopiesColumnName);
                    copiesColumnIndex = udfDataScheme.ResultTable.TableInfo.Columns.IndexOf(copiesColumn);
                }

                // Iterate the format elements of the given column
                foreach (var columnFormat in udfDataColumnInfo.ColumnFormats)
                {
                    // Every column format restarts from the first affected label, so each column
                    // fills the same labels in parallel instead of continuing after the previous
                    // column's last label.
                    var startingLabelNumber = this.StartingLabelNumber;

                    // Get prototype of entity according to data column
                    var prototype = this.SetupPrototype(columnFormat, design);

                    // Sequence repeats only apply to the "AdvancedImport" editor. For any other
                    // editor the data is laid out once.
                    var sequenceRepeats = udfDataScheme.EditorId == "AdvancedImport" ? udfDataScheme.DataPlacement.SequenceRepeats : 1;

                    // Zones are built once per column format from the starting label and reused
                    // for every label the loop moves on to. This assumes every label of the part
                    // has the same zone layout.
                    var zoneItems = UdfObjectOperations.CreateZones(design.Regions[columnFormat.SideIndex], startingLabelNumber, this.PartInfo);
                    var placementIndex = 0;
                    for (int iteration = 0; iteration < sequenceRepeats; iteration++)
                    {
                        // Iterate data rows
                        var rowCount = this.GetRowCount(udfDataScheme, affectedLabelNumbers);

                        for (var row = 0; row < rowCount; row++)
                        {
                            // Get the record
                            var udfData = udfDataScheme.ResultTable.GetRecord(index, row);

                            // Create the entity
                            var newEntity = prototype.Clone();

                            // Setup binding info for this instance
                            if (!(newEntity is IDataBoundEntity boundEntity))
                            {
                                // Prototypes must implement IDataBoundEntity, because the binding
                                // properties below are required to tie the entity back to its row
                                // and column.
                                throw new InvalidOperationException();
                            }

                            boundEntity.DataSchemeId = udfDataScheme.SchemeId;
                            boundEntity.DataColumn = index;
                            boundEntity.DataRow = row;
                            boundEntity.ColumnFormatIndex = udfDataColumnInfo.GetFormatIndex(columnFormat);

                            this.SetValueFromData(boundEntity, udfData);
                            this.FormatDataboundEntity(boundEntity);

                            var prototypeEntityBase = boundEntity as EntityBase;
                            // Human-readable prototypes only exist for EntityBase entities;
                            // otherwise this stays null.
                            var humanReadablePrototypes = boundEntity is EntityBase ? BarcodeHumanReadableEntitiesHelper.GetHumanReadablePrototypeList(prototypeEntityBase, this.DefaultHumanReadablePrototypes) : null;

                            // Setup entity metrics if it is a text entity
                            if (boundEntity is RichTextEntity)
                            {
                                // Setup the entity metrics
                                CommonTextHelper.UpdateTextEntityMetrics(boundEntity as RichTextEntity);
                            }

                            // Find droppedZone for this column format within zoneItems
                            var droppedZone = FindDroppedZone(columnFormat, newEntity, zoneItems);

                            // Get printables zones to evaluate based in the droppedZone
                            var printableZonesToEvaluate = GetPrintablesZonesToEvaluate(droppedZone, zoneItems, udfDataScheme);
                            EntityBase entity = boundEntity as EntityBase;

                            var startIndex = printableZonesToEvaluate.IndexOf(droppedZone);
                            var region = design.Regions[columnFormat.SideIndex];

                            var totalZones = printableZonesToEvaluate.Count;

                            // for the number of copies
                            for (int c = 0; c < udfDataScheme.DataPlacement.NumberOfCopies; c++)
                            {
                                var currentZoneId = columnFormat.ZoneId;
                                // Zones are visited round-robin from the dropped zone: the index
                                // advances by one for every placed copy across rows and repeats,
                                // so with 4 zones, a start index of 1 and 3 earlier placements,
                                // the zone index is (3+1)%4 = 0.
                                // Consecutive placements therefore fill consecutive zones and
                                // wrap around.
                                var evaluateZoneIndex = (placementIndex++ + startIndex) % totalZones;
                                var zoneItem = printableZonesToEvaluate[evaluateZoneIndex];
                                // A column format with a zone id targets a specific zone. Its
                                // ZoneId is swapped to the evaluated zone so that
                                // AddEntityToRegion places the entity there, then restored
                                // afterwards. Without the restore, the next row would start from a
                                // shifted zone.
                                if (columnFormat.ZoneId != null)
                                {
                                    columnFormat.ZoneId = zoneItem.Id;
                                    // When the label does not exist yet, a line-mode label is
                                    // created first, so that AddEntityToRegion has content to add
                                    // to.
                                    if (region.LabelContents.Find(startingLabelNumber) == null)
                                    {
                                        var lineModeLabel = LabelContentFactory.GetSampleLabelContent(region, startingLabelNumber, LabelContentGenerationMode.LineMode);
                                        region.DuplicateLineModeLabel(new List<LabelContent> { lineModeLabel }, startingLabelNumber, true);
                                    }

                                    removed.AddRange(this.AddEntityToRegion(entity, region, startingLabelNumber, columnFormat));

                                    var data = entity as RichTextEntity;
                                    // The parent zone container is reformatted from the prototype
                                    // only when no profile is defined and the entity is text.
                                    if (!LabelContentFactory.IsProfileDefined() && data != null)
                                    {
                                        data.ParentZoneContainer.FormatParentZoneContainer(prototype);
                                    }

                                    // The original zone id is put back here. The same columnFormat
                                    // instance is reused for every row and copy, and later rows
                                    // must still resolve against the original zone.
                                    columnFormat.ZoneId = currentZoneId;
                                }
                                else
                                {
                                    if (ShouldGenerateEntitiesOnNewZonesAndDeleteIntersectingObjects)
                                    {
                                        // Blocks are generated on the empty zones before
                                        // intersecting entities are deleted.
                                        // GenerateEntitiesOnZone may create the label content that
                                        // DeletedEntityOnZone then looks up; if that content is
                                        // missing, the delete step returns nothing.
                                        this.GenerateEntitiesOnZone(this.PartInfo, zoneItem, region, startingLabelNumber);
                                        var removedEntities = DeletedEntityOnZone(udfDataScheme, this.PartInfo, zoneItem, region, startingLabelNumber);
                                        removed.AddRange(removedEntities);
                                    }

                                    // The entity is repositioned relative to the dropped zone
                                    // before being added. The same entity instance is reused for
                                    // every copy, so each copy overwrites the previous position.
                                    DataLayoutManagerHelper.SetupNewEntityPositionOverZone(entity, droppedZone, zoneItem);
                                    removed.AddRange(this.AddEntityToRegion(entity, region, startingLabelNumber, columnFormat));

                                    // Add to the region the human readable entities if any
                                    BarcodeHumanReadableEntitiesHelper.AddHumanReadableEntitiesPrototypes(entity, humanReadablePrototypes, startingLabelNumber, this.GetDefaultEntityProtoType() != null);
                                    this.AddHumanReadableEntityToRegion(entity, startingLabelNumber, columnFormat, removed);
                                }

                                // Moving to the next label is tied to passing the last zone of the
                                // evaluated list. With 4 zones the label number goes up after
                                // index 3, and the next entity lands back at index 0 of the
                                // following label.
                                if ((evaluateZoneIndex + 1) % totalZones == 0)
                                {
                                    // if we reached the last zone let's jump to another label
                                    startingLabelNumber++;
                                    // The flag is cleared so that GenerateEntitiesOnZone fills the
                                    // empty zones of the new label once. Within one label it only
                                    // runs the first time.
                                    this.wasEntitiesCreatedOnLabel = false;
                                }
                            }
                        }
                    }
                }
            }

            // Remove the contents that were added for data binding and that do not have any entity placed
            foreach (var region in design.Regions)
            {
                // Label contents created while placing data, for example the line-mode labels
                // above, are removed again when no entity ended up on them.
                region.LabelContents.RemoveEmptyContents();
            }

            return removed;
        }

        /// <inheritdoc />
        public bool WillOverWriteData(UdfDataScheme udfDataScheme, Design design, int[] affectedLabelNumbers)
        {
            // When validation is off, this always answers true, meaning the caller may proceed
            // without asking the user.
            if (!this.ShouldValidateOverWriteData)
            {
                return true;
            }

            this.StartingLabelNumber = affectedLabelNumbers[0];

            // Iterate columns
            foreach (var udfDataColumnInfo in udfDataScheme.Columns)
            {
                // Iterate the format elements of the given column
                foreach (var columnFormat in udfDataColumnInfo.ColumnFormats)
                {
                    var startingLabelNumber = this.StartingLabelNumber;

                    var prototype = this.SetupPrototype(columnFormat, design);

                    var sequenceRepeats = udfDataScheme.EditorId == "AdvancedImport" ? udfDataScheme.DataPlacement.SequenceRepeats : 1;

                    var zoneItems = UdfObjectOperations.CreateZones(design.Regions[columnFormat.SideIndex], startingLabelNumber, this.PartInfo);

                    // Create the entity
                    var entity = prototype.Clone();
                    var droppedZone = FindDroppedZone(columnFormat, entity, zoneItems);
                    var printableZonesToEvaluate = GetPrintablesZonesToEvaluate(droppedZone, zoneItems, udfDataScheme);
                    var startIndex = printableZonesToEvaluate.IndexOf(droppedZone);

                    var sideRegion = design.Regions[columnFormat.SideIndex];
                    // This is the number of zone slots to inspect across labels: for example 3
                    // labels × 2 repeats × 2 copies = 12. It is not derived from the number of
                    // data rows.
                    var totalZones = affectedLabelNumbers.Count() * sequenceRepeats * udfDataScheme.DataPlacement.NumberOfCopies;

                    // The user is asked at most once per column format. A "No" returns false
                    // immediately and skips the remaining formats.
                    if (WillDataBeOverWritten(udfDataScheme, startingLabelNumber, startIndex, this.PartInfo, sideRegion, printableZonesToEvaluate, totalZones))
                    {
                        var question = this.OverWriteDataQuestion;

                        // A custom question takes precedence. The resource text is the fallback
                        // when the question is null or empty.
                        if (string.IsNullOrEmpty(question))
                        {
                            question = Resources.ReplaceContentQuestion;
                        }

                        if (!BWServiceLocator.Current.GetUserInteractionService().ShowYesNoQuestion(question))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Define the zone item where the entity was dropped.
        /// </summary>
        /// <param name="columnFormat">the colum format element</param>
        /// <param name="entity">the entity to be placed</param>
        /// <param name="zoneItems">the list of available zone items</param>
        /// <returns>the zone item where the entity was placed</returns>
        private static ZoneItem FindDroppedZone(ColumnFormat columnFormat, EntityBase entity, List<ZoneItem> zoneItems)
        {
            return DataLayoutManagerHelper.FindDroppedZone(columnFormat.ZoneId, entity, zoneItems);
        }

        /// <summary>
        /// Retrieves the printables zone to evaluate
        /// </summary>
        /// <param name="droppedZone">the droppedZone where the entity is expected to be printed</param>
        /// <param name="allZoneItems">the allZoneItems</param>
        /// <param name="udfDataScheme">the udf data scheme</param>
        /// <returns>the list with the printable zones</returns>
        private static List<ZoneItem> GetPrintablesZonesToEvaluate(ZoneItem droppedZone, List<ZoneItem> allZoneItems, UdfDataScheme udfDataScheme)
        {
            return DataLayoutManagerHelper.GetPrintablesZonesToEvaluate(droppedZone, allZoneItems, udfDataScheme.DataPlacement.ProcessingDirection);
        }

        /// <summary>
        /// Generates entities on zone.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="droppedZone">The dropped zone.</param>
        /// <param name="region">The region.</param>
        /// <param name="labelNumber">The label number.</param>
        private void GenerateEntitiesOnZone(LabelPartInfo partInfo, ZoneItem droppedZone, Region region, int labelNumber)
        {
            int zoneID = 0;
            const TerminalBlockSeparatorType terminalBlockSeparatorType = TerminalBlockSeparatorType.None;
            var terminalBlockPieceCollection = new ObservableCollection<TerminalBlockPiece>();

            var labelContent = region.LabelContents.Find(labelNumber);

            if (labelContent == null)
            {
                // Creation can fail and return null; in that case nothing is generated.
                var newLabelContent = region.LabelContents.CreateLabelContent(labelNumber);

                if (newLabelContent == null)
                {
                    return;
                }

                var printableZones = partInfo.Zones.Where(z => z.ZoneType == ZoneType.Printable).ToList();

                foreach (var printableZone in printableZones)
                {
                    // zoneID counts the blocks inserted so far, starting at 0 for the first
                    // printable zone.
                    TerminalBlockUtilities.InsertBlockFromZone(partInfo, region, printableZone, terminalBlockPieceCollection, zoneID, false, labelNumber, false, terminalBlockSeparatorType, null, this.LabelViewRotation);

                    zoneID++;
                }

                this.wasEntitiesCreatedOnLabel = true;
            }
            else
            {
                // Existing labels are filled only once per label. The flag is reset whenever Apply
                // moves to the next label.
                if (this.wasEntitiesCreatedOnLabel)
                {
                    return;
                }

                var labelEntities = labelContent.LabelEntities.Where(le => le is IDataBoundEntity).ToList();
                var printableZones = partInfo.Zones.Where(z => z.ZoneType == ZoneType.Printable).ToList();

                foreach (var printableZone in printableZones)
                {
                    // Only zones with no data-bound entity over them, checked in reverse mode, get
                    // a generated block; occupied zones are left alone.
                    var clashingLabelEntities = GetEntitiesOverZone(partInfo, printableZone, labelEntities, true);

                    if (!clashingLabelEntities.Any())
                    {
                        TerminalBlockUtilities.InsertBlockFromZone(partInfo, region, printableZone, terminalBlockPieceCollection, zoneID, false, labelNumber, false, terminalBlockSeparatorType, null, this.LabelViewRotation);

                        zoneID++;
                    }
                }

                this.wasEntitiesCreatedOnLabel = true;
            }
        }

        /// <summary>
        /// Deleted entities on the zone
        /// </summary>
        /// <param name="udfDataScheme">the udf data scheme</param>
        /// <param name="partInfo">the part info</param>
        /// <param name="zoneItem">The zone item.</param>
        /// <param name="region">The region.</param>
        /// <param name="labelNumber">The lebel number.</param>
        /// <returns>The entities that were removed.</returns>
        private static IEnumerable<DeletedEntity> DeletedEntityOnZone(UdfDataScheme udfDataScheme, LabelPartInfo partInfo, ZoneItem zoneItem, Region region, int labelNumber)
        {
            var removed = new List<DeletedEntity>();
            var labelContent = region.LabelContents.Find(labelNumber);
            if (labelContent == null)
            {
                return removed;
            }

            // Only entities bound to other data schemes are candidates for deletion, so entities
            // from the scheme being applied are never removed here.
            var labelEntities = labelContent.LabelEntities
                .Where(le => le is IDataBoundEntity && (le as IDataBoundEntity).DataSchemeId != udfDataScheme.SchemeId)
                .ToList();

            List<EntityBase> intersectedEntities = GetEntitiesOverZone(partInfo, zoneItem.LabelZoneInfo, labelEntities, false);

            foreach (var intersectedEntity in intersectedEntities)
            {
                // Each removed entity is recorded with its region and label number so that the
                // caller receives everything that was deleted.
                region.RemoveLabelEntity(intersectedEntity, labelNumber);
                DeletedEntity deletedEntity = new DeletedEntity(intersectedEntity, region, labelNumber);
                removed.Add(deletedEntity);
            }

            return removed;
        }

        /// <summary>
        /// Retrieves a set of entities that are intersecting a target zone.
        /// </summary>
        /// <param name="partInfo">The part information.</param>
        /// <param name="labelZoneInfo">The target zone.</param>
        /// <param name="labelEntities">The list of the avaiable label entities.</param>
        /// <param name="isReverseMode">Indicates if the calcs should be reversed</param>
        /// <returns>An enumerable with the list of entities overlapped.</returns>
        private static List<EntityBase> GetEntitiesOverZone(LabelPartInfo partInfo, LabelZoneInfo labelZoneInfo, List<EntityBase> labelEntities, bool isReverseMode)
        {
            var printableZone = labelZoneInfo;
            // The tolerances are a tenth of the zone size, and height and width are deliberately
            // crossed. For example, a 1.0 tall by 0.5 wide zone gives offSetX = 0.1 and offSetY =
            // 0.05.
            var offSetX = printableZone.Height / 10; // this two calc will be use to offset the bounds and be more accurate in the criteria to find the intersecting entities
            var offSetY = printableZone.Width / 10;
            var chicletOffsetX = TerminalBlockUtilities.GetChicletPartOffset(partInfo, printableZone);

            var printableZones = printableZone;
            var zoneEntities = labelEntities;
            var entitiesOverZone = new List<EntityBase>();

            if (!isReverseMode) // if the criteria is not in reverse mode use this calc
            {
                // In normal mode, the bounds' X is compared against the part height minus the
                // zone's vertical span, and Y against the zone's horizontal span. The axes are
                // swapped because of the label's rotation.
                entitiesOverZone = zoneEntities
                    .Where(s => s.GetBounds().X
                        .ToPartUnits(RulerUnit.Inch) >= partInfo.Height - (printableZone.OffsetY + printableZone.Height + offSetX) && // adding the offset to the printableZone pos and size dimensions to define the top and bottom limits of the zone
                                s.GetBounds().X.ToPartUnits(RulerUnit.Inch) <= partInfo.Height - printableZone.OffsetY &&
                                s.GetBounds().Y.ToPartUnits(RulerUnit.Inch) >= printableZones.OffsetX - offSetY && // adding the offset to the printableZone pos and size dimensions to define the left and right limits of the zone
                                s.GetBounds().Y.ToPartUnits(RulerUnit.Inch) <= printableZones.OffsetX + printableZones.Width)
                    .ToList();
            }
            else // if instead the criteria is in reverse mode use this calc
            {
                // Reverse mode checks the entity position instead of its bounds, shifted by the
                // chiclet offset of the part.
                entitiesOverZone = zoneEntities
                    .Where(s => s.Position.X
                        .ToPartUnits(RulerUnit.Inch) >= printableZones.OffsetY + chicletOffsetX.ToPartUnits(RulerUnit.Inch) - offSetX && // adding the offset to the printableZone pos and size dimensions to define the top and bottom limits of the zone
                                s.Position.X.ToPartUnits(RulerUnit.Inch) <= printableZones.OffsetY + chicletOffsetX.ToPartUnits(RulerUnit.Inch) + printableZones.Height &&
                                s.Position.Y.ToPartUnits(RulerUnit.Inch) >= printableZones.OffsetX - offSetY && // adding the offset to the printableZone pos and size dimensions to define the left and right limits of the zone
                                s.Position.Y.ToPartUnits(RulerUnit.Inch) <= printableZones.OffsetX + printableZones.Width)
                    .ToList();
            }

            return entitiesOverZone;
        }

        /// <summary>
        /// Determines if data will be overwritten
        /// </summary>
        /// <param name="udfDataScheme">the udf data scheme</param>
        /// <param name="labelNumber">the label number</param>
        /// <param name="startIndexZone">start index</param>
        /// <param name="partInfo">the part information</param>
        /// <param name="region">the current region</param>
        /// <param name="zoneItems">the available zone items</param>
        /// <param name="totalZonesToEvaluate">total zones to evaluate</param>
        /// <returns>True if data will be overwritten</returns>
        private static bool WillDataBeOverWritten(
            UdfDataScheme udfDataScheme,
            int labelNumber,
            int startIndexZone,
            LabelPartInfo partInfo,
            Region region,
            List<ZoneItem> zoneItems,
            int totalZonesToEvaluate)
        {
            bool willDataBeOverWritten = false;
            var evaluateStartingLabelNumber = labelNumber;

            var evaluateStartIndex = startIndexZone;

            var remainingZones = totalZonesToEvaluate;
            while (remainingZones > 0 && !willDataBeOverWritten)
            {
                // A missing label ends the check early. Labels not yet created hold no data that
                // could be overwritten.
                var labelContent = region.LabelContents.Find(evaluateStartingLabelNumber);
                if (labelContent == null)
                {
                    return willDataBeOverWritten;
                }

                var labelEntities = labelContent.LabelEntities.Where(le => le is IDataBoundEntity).ToList();

                foreach (var zoneItem in zoneItems)
                {
                    // Zones before the start index are skipped only on the first label. After
                    // moving to the next label the start index is 0, so all zones are checked.
                    if (zoneItems.IndexOf(zoneItem) < evaluateStartIndex)
                    {
                        continue;
                    }

                    var overZoneEntities = GetEntitiesOverZone(partInfo, zoneItem.LabelZoneInfo, labelEntities, false);

                    foreach (var overZoneEntity in overZoneEntities)
                    {
                        // Entities from the same scheme are ignored, since re-applying that scheme
                        // replaces its own data without asking.
                        if (overZoneEntity is IDataBoundEntity && (overZoneEntity as IDataBoundEntity).DataSchemeId == udfDataScheme.SchemeId)
                        {
                            continue;
                        }

                        var richTextEntity = overZoneEntity as RichTextEntity;
                        if (richTextEntity != null)
                        {
                            // Only non-empty text or barcode values count as data. Empty entities
                            // may be overwritten silently.
                            willDataBeOverWritten = !string.IsNullOrEmpty(richTextEntity.Value.Text);
                        }

                        var barcodeEntity = overZoneEntity as BarcodeEntity;
                        if (barcodeEntity != null)
                        {
                            willDataBeOverWritten = !string.IsNullOrEmpty(barcodeEntity.Value);
                        }

                        if (willDataBeOverWritten)
                        {
                            break;
                        }
                    }

                    // Every inspected zone uses up one of the remaining slots, even when it is
                    // empty.
                    if (--remainingZones <= 0)
                    {
                        break;
                    }

                    if (willDataBeOverWritten)
                    {
                        break;
                    }
                }

                // Once overwriting is found, continuing re-tests the while condition, which then
                // exits.
                if (willDataBeOverWritten)
                {
                    continue;
                }

                evaluateStartingLabelNumber++;
                evaluateStartIndex = 0;
            }

            return willDataBeOverWritten;
        }
    }
}
