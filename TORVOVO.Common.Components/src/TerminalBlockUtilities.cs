/*
 * Grows a terminal-block label by a requested number of blocks and builds the label content for
 * each new block. The sizing helpers turn a requested block total into a count to add, take the
 * pitch from the last non-spacer block, and work out the resulting label length or how many blocks
 * fit under a maximum. InsertBlocks then handles each new block index in turn: it gets a printable
 * zone, adds the text entities, adds four separator line segments, and finally adds an image
 * entity. Entity IDs are written back onto the matching TerminalBlockPiece. The text and separator
 * steps look a piece up by its position among the pieces of one label index, so that piece must
 * already be in blockItems when they run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TORVOVO.Common.Components.Extensions;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelShapes;
using PrintEngine.LabelViewer.Common;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.BuildUDF;
using TORVOVO.Common.Components.Commands;
using PrintEngine.LabelProperties;

namespace TORVOVO.Common.Components
{
    public static class TerminalBlockUtilities
    {
        /// <summary>
        /// Uses the last non-spacer piece as the model for new blocks. Any unit other than
        /// MetricMillimeters takes the inch pitch. Enumerable.Last throws InvalidOperationException
        /// when every piece is a spacer or the list is empty.
        /// </summary>
        public static double GetNewBlockPitchValue(ObservableCollection<TerminalBlockPiece> blockItems, RulerUnit unitOfMeasure)
        {
            var newBlockPitchValue = unitOfMeasure == RulerUnit.MetricMillimeters ?
                                            blockItems.Last(b => !b.IsSpacerBlock).PitchInMillimeter :
                                            blockItems.Last(b => !b.IsSpacerBlock).PitchInInch;
            return newBlockPitchValue;
        }

        /// <summary>
        /// Here blocks is a target total rather than a count to add. GetBlocksToAdd converts it
        /// first, so asking for no more blocks than already exist returns the current length
        /// unchanged.
        /// </summary>
        public static double GetNewLabelLength(LabelPartInfo partInfo, ObservableCollection<TerminalBlockPiece> blockItems, int blocks, RulerUnit unitOfMeasure)
        {
            int numberOfBlocksToAdd = GetBlocksToAdd(blockItems, blocks);
            return GetNewLabelLengthForMoreBlocks(partInfo, blockItems, numberOfBlocksToAdd, unitOfMeasure);
        }

        // For NBN printables we dont want the length be based on the value in NBNLabelLengthSKUTable
        // So I made this helper function to calculate the length just based on the unitOfMeasure we are setting for.
        public static double GetNewLabelLengthForMoreBlocks(LabelPartInfo partInfo, ObservableCollection<TerminalBlockPiece> blockItems, int blocks, RulerUnit unitOfMeasure)
        {
            // Unlike GetNewLabelLength, blocks is added directly. For example, a 50 mm label with
            // a 6 mm pitch and blocks = 3 gives 50 + 18 = 68 mm.
            var newBlockPitchValue = GetNewBlockPitchValue(blockItems, unitOfMeasure);
            return partInfo.GetLabelLength(unitOfMeasure) + (blocks * newBlockPitchValue);
        }

        /// <summary>
        /// Starts from the number of blocks the request would add and steps down one at a time
        /// until the resulting length is within the maximum. For example, with a length of 50, a
        /// pitch of 6, a maximum of 62 and 4 blocks requested, 74 and 68 are too long and 62 fits,
        /// so it returns the current count + 2.
        /// </summary>
        public static int GetNumbersOfBlocksThatFitInLength(LabelPartInfo partInfo, ObservableCollection<TerminalBlockPiece> blockItems, int blocks, double maximumLengthSupported, RulerUnit unitOfMeasure)
        {
            int blocksToAdd = 0;
            // Counts every piece, including spacers and pieces of other label indexes, unlike
            // BlockCount.
            int newBlockCount = blockItems.Count();
            var newBlockPitchValue = GetNewBlockPitchValue(blockItems, unitOfMeasure);
            int blocksThatFit = GetBlocksToAdd(blockItems, blocks);
            var currentLabelLength = partInfo.GetLabelLength(unitOfMeasure);

            for (blocksToAdd = blocksThatFit; blocksToAdd >= 0; blocksToAdd--)
            {
                var requiredLength = currentLabelLength + (blocksToAdd * newBlockPitchValue);
                if (maximumLengthSupported >= requiredLength)
                {
                    break;
                }
            }
            return newBlockCount + blocksToAdd;
        }

        /// <summary>
        /// Always reads the pitch in millimetres, because InsertBlocks hands the width to AddZones
        /// as MetricMillimeters. New blocks copy the separator type of the last real block and are
        /// appended after all existing pieces as non-spacers on label index 0.
        /// </summary>
        public static void GenerateBlocks(LabelPartInfo partInfo, Region region, ObservableCollection<TerminalBlockPiece> blockItems, int blocks, bool areTwoLines)
        {
            var newBlockPitchValue = GetNewBlockPitchValue(blockItems, RulerUnit.MetricMillimeters);
            var newBlockSeparatorType = GetNewBlockSeparatorType(blockItems);
            int numberOfBlocksToAdd = GetBlocksToAdd(blockItems, blocks);
            if (numberOfBlocksToAdd > 0)
            {
                int startIndex = blockItems.Count();
                InsertBlocks(partInfo, region, blockItems, startIndex, numberOfBlocksToAdd, newBlockPitchValue, newBlockSeparatorType, false, areTwoLines);
            }
        }

        /// <summary>
        /// Forwards with labelIndex 0, so every block gets a newly created zone instead of reusing
        /// one from label 0.
        /// </summary>
        public static void InsertBlocks(LabelPartInfo partInfo, Region region, ObservableCollection<TerminalBlockPiece> blockItems, int startIndexBlock, int totalBlocks, double width, TerminalBlockSeparatorType separatorType, bool isSpacer, bool areTwoLines, DefaultProperties defaultProps = null, double? labelViewRotation = null)
        {
            InsertBlocks(partInfo, region, blockItems, startIndexBlock, totalBlocks, width, separatorType, isSpacer, 0, areTwoLines, defaultProps, labelViewRotation);
        }

        /// <summary>
        /// Counts non-spacer pieces across all label indexes.
        /// </summary>
        public static int BlockCount(ObservableCollection<TerminalBlockPiece> blockItems)
        {
            return blockItems.Count(b => !b.IsSpacerBlock);
        }

        public static int GetNumbersOfBlocksToAdd(ObservableCollection<TerminalBlockPiece> blockItems, int blocks)
        {
            return GetBlocksToAdd(blockItems, blocks);
        }

        public static TerminalBlockSeparatorType GetNewBlockSeparatorType(ObservableCollection<TerminalBlockPiece> blockItems)
        {
            // Throws like GetNewBlockPitchValue when there is no non-spacer piece.
            return blockItems.Last(b => !b.IsSpacerBlock).SeparatorType;
        }

        /// <summary>
        /// Handles the indexes from startIndexBlock up to, but not including, startIndexBlock +
        /// totalBlocks. A totalBlocks of zero or less adds nothing.
        /// </summary>
        public static void InsertBlocks(LabelPartInfo partInfo, Region region, ObservableCollection<TerminalBlockPiece> blockItems, int startIndexBlock, int totalBlocks, double width, TerminalBlockSeparatorType separatorType, bool isSpacer, int labelIndex, bool areTwoLines, DefaultProperties defaultProps = null, double? labelViewRotation = null)
        {
            int endIndex = startIndexBlock + totalBlocks;
            for (int i = startIndexBlock; i < endIndex; i++)
            {
                LabelZoneInfo newZoneInfo = null;

                // LabelIndex '0' is always there and we add the blocks based on this Index
                if (labelIndex == 0)
                {
                    // AddZones is told the width is in millimetres, which matches the pitch that
                    // GenerateBlocks passes in.
                    newZoneInfo = partInfo.AddZones(region, i, width, blockItems, RulerUnit.MetricMillimeters, isSpacer);
                }
                else // For other Indexes we read from the existing region using the LabelIndex '0' block
                {
                    // Reuses the printable zone of the i-th real block of label 0. It also appends
                    // a matching piece for this label index, which the following steps find by
                    // position.
                    newZoneInfo = GetPrintableZoneByBlockIndex(partInfo, i, labelIndex, blockItems);
                }

                // Text comes before separators. AddTextEntity records TextEntityOne and
                // TextEntityTwo on the piece, and AddSeparators appends four IDs to its Separators
                // list.
                AddTextEntity(partInfo, newZoneInfo, region, i, isSpacer, blockItems, labelIndex, areTwoLines, defaultProps, labelViewRotation);
                AddSeparators(partInfo, newZoneInfo, region, i, isSpacer, separatorType, blockItems, labelIndex);
                AddImageEntity(partInfo, newZoneInfo, region, i, isSpacer, blockItems, labelIndex);
            }
        }

        /// <summary>
        /// Draws four open two-point segments in the zone. Two run inward from the left and right
        /// ends of the top edge (OffsetY), and two do the same on the bottom edge (OffsetY +
        /// Height). Each segment is separatorOffSet long. Spacers get no separators.
        /// </summary>
        public static void AddSeparators(LabelPartInfo partInfo, LabelZoneInfo printableZone, Region region, int index,
            bool isSpacer, TerminalBlockSeparatorType separatorType, ObservableCollection<TerminalBlockPiece> blockItems, int labelIndex)
        {
            if (isSpacer)
            {
                return;
            }

            // index is the position among this label index's pieces, spacers included. An index
            // past the end throws ArgumentOutOfRangeException.
            var blockItem = blockItems.Where(b => b.LabelIndex == labelIndex).ToList()[index];

            var separatorOffSet = 0;

            // The requested type overwrites the piece's own type first, so the switch effectively
            // tests the separatorType argument.
            blockItem.SeparatorType = separatorType;
            switch (blockItem.SeparatorType)
            {
                case TerminalBlockSeparatorType.Line:
                    // Line and Fill use the full zone width, so each pair of segments covers its
                    // whole edge. Tick uses a fixed short offset. Any other value leaves the
                    // offset at 0, giving zero-length segments.
                    separatorOffSet = printableZone.Width;
                    break;
                case TerminalBlockSeparatorType.Tick:
                    separatorOffSet = TerminalBlockPartInfoExtensions.SeparatorOffSet;
                    break;
                case TerminalBlockSeparatorType.Fill:
                    separatorOffSet = printableZone.Width;
                    break;
            }

            var labelPlacement = partInfo.GetLabelPlacement(labelIndex);
            // The zone height is converted to millimetres so the thickness can be derived from the
            // separator type and the block height.
            var height = (double)printableZone.Height.FromPartUnits(RulerUnit.MetricMillimeters);
            var thickness = TerminalBlockPartInfoExtensions.GetSeparatorLineThickness(blockItem.SeparatorType, height);

            Point startPoint;
            Point endPoint;

            var startAndEndPoints = new PolyLine();

            // In label coordinates the axes are swapped: OffsetY supplies the point's X and
            // OffsetX supplies its Y.
            if (partInfo.OutputOrientation == LabelOutputOrientation.LabelCoordinates)
            {
                startPoint = new Point(printableZone.OffsetY.PartDimensionInInches(), printableZone.OffsetX.PartDimensionInInches());
                endPoint = new Point(printableZone.OffsetY.PartDimensionInInches(), (printableZone.OffsetX + separatorOffSet).PartDimensionInInches());
            }
            else
            {
                startPoint = new Point(printableZone.OffsetX.PartDimensionInInches(), printableZone.OffsetY.PartDimensionInInches());
                endPoint = new Point((printableZone.OffsetX + separatorOffSet).PartDimensionInInches(), printableZone.OffsetY.PartDimensionInInches());
            }

            startAndEndPoints.Points.Add(startPoint);
            startAndEndPoints.Points.Add(endPoint);
            startAndEndPoints.Closed = false;

            // Each segment is locked against moving and selecting. It is placed at this label
            // index's placement, and its ID is appended to Separators in drawing order.
            var lineEntity = PrintEngine.BuildUDF.BuildUDF.CreatePolyPoly(region, new List<PolyLine>() { startAndEndPoints });
            lineEntity.Name = TerminalBlockPartInfoExtensions.GetNameSeparatorBlock(labelIndex, index, TerminalBlockSeparatorPositionType.TopLeft);
            lineEntity.CanMove = false;
            lineEntity.CanSelect = false;
            lineEntity.LineThickness = thickness;
            MakeCoreEntities.AddEntityToRegion(lineEntity, region, labelPlacement);

            blockItem.Separators.Add(lineEntity.ID);

            startAndEndPoints = new PolyLine();

            if (partInfo.OutputOrientation == LabelOutputOrientation.LabelCoordinates)
            {
                startPoint = new Point(printableZone.OffsetY.PartDimensionInInches(), (printableZone.OffsetX + printableZone.Width - separatorOffSet).PartDimensionInInches());
                endPoint = new Point(printableZone.OffsetY.PartDimensionInInches(), (printableZone.OffsetX + printableZone.Width).PartDimensionInInches());
            }
            else
            {
                startPoint = new Point((printableZone.OffsetX + printableZone.Width - separatorOffSet).PartDimensionInInches(), printableZone.OffsetY.PartDimensionInInches());
                endPoint = new Point((printableZone.OffsetX + printableZone.Width).PartDimensionInInches(), printableZone.OffsetY.PartDimensionInInches());
            }
            startAndEndPoints.Points.Add(startPoint);
            startAndEndPoints.Points.Add(endPoint);
            startAndEndPoints.Closed = false;

            lineEntity = PrintEngine.BuildUDF.BuildUDF.CreatePolyPoly(region, new List<PolyLine>() { startAndEndPoints });
            lineEntity.Name = TerminalBlockPartInfoExtensions.GetNameSeparatorBlock(labelIndex, index, TerminalBlockSeparatorPositionType.ButtonLeft);
            lineEntity.CanMove = false;
            lineEntity.CanSelect = false;
            lineEntity.LineThickness = thickness;
            MakeCoreEntities.AddEntityToRegion(lineEntity, region, labelPlacement);

            blockItem.Separators.Add(lineEntity.ID);
            startAndEndPoints = new PolyLine();

            if (partInfo.OutputOrientation == LabelOutputOrientation.LabelCoordinates)
            {
                startPoint = new Point((printableZone.OffsetY + printableZone.Height).PartDimensionInInches(), printableZone.OffsetX.PartDimensionInInches());
                endPoint = new Point((printableZone.OffsetY + printableZone.Height).PartDimensionInInches(), (printableZone.OffsetX + separatorOffSet).PartDimensionInInches());
            }
            else
            {
                startPoint = new Point((printableZone.OffsetX).PartDimensionInInches(), (printableZone.OffsetY + printableZone.Height).PartDimensionInInches());
                endPoint = new Point((printableZone.OffsetX + separatorOffSet).PartDimensionInInches(), (printableZone.OffsetY + printableZone.Height).PartDimensionInInches());
            }
            startAndEndPoints.Points.Add(startPoint);
            startAndEndPoints.Points.Add(endPoint);
            startAndEndPoints.Closed = false;

            lineEntity = PrintEngine.BuildUDF.BuildUDF.CreatePolyPoly(region, new List<PolyLine>() { startAndEndPoints });
            lineEntity.Name = TerminalBlockPartInfoExtensions.GetNameSeparatorBlock(labelIndex, index, TerminalBlockSeparatorPositionType.TopRight);
            lineEntity.CanMove = false;
            lineEntity.CanSelect = false;
            lineEntity.LineThickness = thickness;
            MakeCoreEntities.AddEntityToRegion(lineEntity, region, labelPlacement);

            blockItem.Separators.Add(lineEntity.ID);
            startAndEndPoints = new PolyLine();

            if (partInfo.OutputOrientation == LabelOutputOrientation.LabelCoordinates)
            {
                startPoint = new Point((printableZone.OffsetY + printableZone.Height).PartDimensionInInches(), (printableZone.OffsetX + printableZone.Width - separatorOffSet).PartDimensionInInches());
                endPoint = new Point((printableZone.OffsetY + printableZone.Height).PartDimensionInInches(), (printableZone.OffsetX + printableZone.Width).PartDimensionInInches());
            }
            else
            {
                startPoint = new Point((printableZone.OffsetX + printableZone.Width - separatorOffSet).PartDimensionInInches(), (printableZone.OffsetY + printableZone.Height).PartDimensionInInches());
                endPoint = new Point((printableZone.OffsetX + printableZone.Width).PartDimensionInInches(), (printableZone.OffsetY + printableZone.Height).PartDimensionInInches());
            }

            startAndEndPoints.Points.Add(startPoint);
            startAndEndPoints.Points.Add(endPoint);
            startAndEndPoints.Closed = false;

            lineEntity = PrintEngine.BuildUDF.BuildUDF.CreatePolyPoly(region, new List<PolyLine>() { startAndEndPoints });
            lineEntity.Name = TerminalBlockPartInfoExtensions.GetNameSeparatorBlock(labelIndex, index, TerminalBlockSeparatorPositionType.ButtonRight);
            lineEntity.CanMove = false;
            lineEntity.CanSelect = false;
            lineEntity.LineThickness = thickness;
            MakeCoreEntities.AddEntityToRegion(lineEntity, region, labelPlacement);

            blockItem.Separators.Add(lineEntity.ID);
        }

        /// <summary>
        /// Adds one empty single-line text sized to the zone. It takes no label placement. The
        /// TB_TEXT_BLOCK__ name prefix is what GetRotationForTextEntity searches for when it picks
        /// a rotated base entity for non-chiclet text.
        /// </summary>
        public static void CreateRichTextEntityFromZoneAndAddToRegion(this LabelPartInfo partInfo, LabelZoneInfo printableZone, Region region)
        {
            var offsetXInInch = printableZone.OffsetX.PartDimensionInInches();
            var width = printableZone.Width;
            var height = printableZone.Height;
            var fakeText = string.Empty;
            var textRect = partInfo.GetTextRectForTextEntity(printableZone, 1, offsetXInInch, height, width, 1);
            var textEntity = PrintEngine.BuildUDF.BuildUDF.CreateText(textRect, region, new UdfFont(), fakeText, true);

            partInfo.SetupDefaultValuesToTextEntity(textEntity, region, null);

            textEntity.Name = $"TB_TEXT_BLOCK__{printableZone.Name}";
            MakeCoreEntities.AddEntityToRegion(textEntity, region);
        }

        /// <summary>
        /// Works on a zone the caller already has. It passes that zone to the AddZones extension,
        /// then adds text with chiclet handling switched on, then separators. Unlike InsertBlocks,
        /// it adds no image entity.
        /// </summary>
        public static void InsertBlockFromZone(LabelPartInfo partInfo, Region region, LabelZoneInfo printableZone, ObservableCollection<TerminalBlockPiece> blockItems, int indexBlock, bool isSpacer, int labelIndex, bool areTwoLines, TerminalBlockSeparatorType separatorType, DefaultProperties defaultProperties = null, double? labelViewRotation = null)
        {
            TerminalBlockPartInfoExtensions.AddZones(printableZone, partInfo, indexBlock, blockItems, RulerUnit.MetricMillimeters, isSpacer, labelIndex);
            AddTextEntity(partInfo, printableZone, region, indexBlock, isSpacer, blockItems, labelIndex, areTwoLines, true, defaultProperties, labelViewRotation);
            AddSeparators(partInfo, printableZone, region, indexBlock, isSpacer, separatorType, blockItems, labelIndex);
        }

        public static List<TerminalBlockPiece> GetWireMarkerBlocks(ObservableCollection<TerminalBlockPiece> blocks)
        {
            // Keeps only pieces that are neither spacers nor toppers.
            return blocks.Where(b => !b.IsSpacerBlock && !b.IsTopper).ToList();
        }

        /// <summary>
        /// Looks at the column of zones that share this zone's OffsetX, ordered top to bottom. It
        /// returns the bottom margin minus the top margin, in inches. For example, with a part
        /// height of 1000, a top zone at Y 50 and a bottom zone ending at 900, the result is 1000 −
        /// 900 − 50 = 50 part units.
        /// </summary>
        public static double GetChicletPartOffset(LabelPartInfo partInfo, LabelZoneInfo printableZone)
        {
            var offsetYInt = 0;
            var columnZones = partInfo.Zones.Where(z => z.OffsetX == printableZone.OffsetX).OrderBy(z => z.OffsetY);
            if (columnZones == null)
            {
                return offsetYInt;
            }
            var topZone = columnZones.FirstOrDefault();
            var bottomZone = columnZones.LastOrDefault();
            if (topZone != null && bottomZone != null)
            {
                var offsetTop = topZone.OffsetY;
                offsetYInt = partInfo.Height - (bottomZone.OffsetY + bottomZone.Height) - offsetTop;
            }

            return offsetYInt.PartDimensionInInches();
        }

        #region Private Members

        /// <summary>
        /// Turns a requested block total into a count to add. By default the start position is the
        /// last item index, spacers included. When a start block exists, it is that block's
        /// position among the non-spacer pieces instead.
        /// </summary>
        private static int GetBlocksToAdd(ObservableCollection<TerminalBlockPiece> blockItems, int blocks)
        {
            int numberOfBlocksToAdd = 0;
            int startIndex = blockItems.Count - 1;

            var totalBlocks = TerminalBlockUtilities.BlockCount(blockItems);

            if (blockItems.Any(b => b.IsStartBlock))
            {
                var realBlocks = blockItems.Where(b => !b.IsSpacerBlock).ToList();
                var startIndexBlock = blockItems.FirstOrDefault(b => b.IsStartBlock);
                startIndex = realBlocks.IndexOf(startIndexBlock);
            }

            // For example, with 10 pieces including 2 spacers (8 real) and no start block: 9 + 3 =
            // 12, which exceeds 8, so 4 are added. If the start block is at real position 2 and 8
            // are requested, then 10 − 8 = 2 are added.
            var totalBlocksToCalculate = startIndex + blocks;

            // For items with min/max blocks, we dont want the user to select the higher blocks
            // then supported on the Part, so the totalBlocksToCalculate will reflect the actual value that needs to be added
            if (totalBlocksToCalculate > 0 && totalBlocksToCalculate > totalBlocks)
            {
                numberOfBlocksToAdd = totalBlocksToCalculate - totalBlocks;
            }

            return numberOfBlocksToAdd;
        }

        /// <summary>
        /// Builds one or two empty text entities in the zone and stores their IDs on the piece at
        /// position index for this label index. TextEntityTwo is reset to Guid.Empty unless a
        /// second line is added.
        /// </summary>
        private static void AddTextEntity(LabelPartInfo partInfo, LabelZoneInfo printableZone, Region region, int index,
            bool isSpacer, ObservableCollection<TerminalBlockPiece> blockItems, int labelIndex, bool areTwoLines, bool isChicletPart, DefaultProperties defaultProperties = null, double? labelViewRotation = null)
        {
            double offsetXInInch = 0.0;
            var offsetYInInch = 0.0;
            // A missing view rotation counts as 0.
            var rotation = labelViewRotation == null ? 0.0 : Convert.ToDouble(labelViewRotation);


            if (isChicletPart)
            {
                // Only chiclet parts get a vertical offset, namely the margin difference of the
                // zone's column.
                offsetYInInch = TerminalBlockUtilities.GetChicletPartOffset(partInfo, printableZone);
            }

            var labelPlacementParam = partInfo.GetLabelPlacement(labelIndex);

            // The X offset comes from the part's DEFAULT_PRINTABLE_ZONE when it has one, so text
            // lines up with that zone rather than with the block's own zone.
            var partZone = partInfo.Zones.FirstOrDefault(z => z.Name == "DEFAULT_PRINTABLE_ZONE");
            if (partZone != null)
            {
                offsetXInInch = partZone.OffsetX.PartDimensionInInches();
            }
            else
            {
                offsetXInInch = printableZone.OffsetX.PartDimensionInInches();
            }

            // Text is 98.5% of the zone size, rounded to an integer. For example, a width of 400
            // gives 394.
            int textWidth = Convert.ToInt32(printableZone.Width * 0.985);
            int textHight = Convert.ToInt32(printableZone.Height * 0.985);

            var blocksForLabelIndex = blockItems.Where(b => b.LabelIndex == labelIndex).ToList();
            RichTextEntity newText;

            if (isSpacer)
            {
                var spacerRect = partInfo.GetTextRectForTextEntity(printableZone, 1, offsetYInInch, offsetXInInch, textHight, textWidth, 1);
                // Spacer text never looks up a base entity and never uses chiclet rotation. It is
                // always a single line.
                var rotationSpacer = GetRotationForTextEntity(spacerRect, region, Guid.Empty, false, rotation);
                newText = PrintEngine.BuildUDF.BuildUDF.CreateText(spacerRect, region, new UdfFont(), string.Empty, true);
                partInfo.SetupTerminalBlockDefaultPropertiesToTextEntity(newText, region, labelIndex, index, 1, true, rotationSpacer, defaultProperties);
                MakeCoreEntities.AddEntityToRegion(newText, region, labelPlacementParam);
                blocksForLabelIndex[index].TextEntityOne = newText.ID;
                blocksForLabelIndex[index].TextEntityTwo = Guid.Empty;
            }
            else
            {
                var lineCount = areTwoLines ? 2 : 1;
                var rect = partInfo.GetTextRectForTextEntity(printableZone, 1, offsetYInInch, offsetXInInch, textHight, textWidth, lineCount);
                // Finds the first text entity of a piece on another label index with the same
                // topper flag. For chiclet parts, GetRotationForTextEntity uses that entity's
                // rotation.
                var baseBlockEntityId = TerminalBlockUtilities.GetLabelEntityIdByBlockType(blockItems, blocksForLabelIndex[index]);
                var rotation1 = GetRotationForTextEntity(rect, region, baseBlockEntityId, isChicletPart, rotation);
                newText = PrintEngine.BuildUDF.BuildUDF.CreateText(rect, region, new UdfFont(), string.Empty, true);
                // Chiclet text is set up unrotated and then rotated by ApplyChicletRotation after
                // it is in the region, because that method finds the entity by ID in
                // region.LabelEntities. Other text gets its rotation during setup.
                var text1Rotation = isChicletPart ? 0.0 : rotation1;
                partInfo.SetupTerminalBlockDefaultPropertiesToTextEntity(newText, region, labelIndex, index, 1, false, text1Rotation, defaultProperties);
                MakeCoreEntities.AddEntityToRegion(newText, region, labelPlacementParam);
                blocksForLabelIndex[index].TextEntityOne = newText.ID;
                blocksForLabelIndex[index].TextEntityTwo = Guid.Empty;

                ApplyChicletRotation(isChicletPart, region, newText.ID, rotation1);

                if (areTwoLines)
                {
                    // The second-line rectangle uses an overload that takes no Y offset argument,
                    // and it passes line number 2.
                    var rect2 = partInfo.GetTextRectForTextEntity(printableZone, 2, offsetXInInch, textHight, textWidth, lineCount);
                    var rotation2 = GetRotationForTextEntity(rect2, region, baseBlockEntityId, isChicletPart, rotation);
                    RichTextEntity newText2 = PrintEngine.BuildUDF.BuildUDF.CreateText(rect2, region, new UdfFont(), string.Empty, true);
                    var text2Rotation = isChicletPart ? 0.0 : rotation2;
                    partInfo.SetupTerminalBlockDefaultPropertiesToTextEntity(newText2, region, labelIndex, index, 2, false, text2Rotation, defaultProperties);  
                    MakeCoreEntities.AddEntityToRegion(newText2, region, labelPlacementParam);
                    blocksForLabelIndex[index].TextEntityTwo = newText2.ID;

                    ApplyChicletRotation(isChicletPart, region, newText2.ID, rotation2);
                }
            }
        }

        /// <summary>
        /// Does nothing for non-chiclet parts or when the ID is not in the region. Otherwise it
        /// assumes the entity is a RichTextEntity, and the cast throws InvalidCastException if it
        /// is not.
        /// </summary>
        private static void ApplyChicletRotation(bool isChicletPart, Region region, Guid entityId, double rotation)
        {
            if (!isChicletPart)
            {
                return;
            }

            var textEntity = region.LabelEntities.FirstOrDefault(re => re.ID == entityId);
            if (textEntity == null)
            {
                return;
            }

            ((RichTextEntity)textEntity).RotateTextEntity(rotation);
        }

        /// <summary>
        /// This overload sets chiclet handling off; InsertBlocks uses it.
        /// </summary>
        private static void AddTextEntity(LabelPartInfo partInfo, LabelZoneInfo printableZone, Region region, int index, bool isSpacer, ObservableCollection<TerminalBlockPiece> blockItems, int labelIndex, bool areTwoLines, DefaultProperties defaultProperties = null, double? labelViewRotation = null)
        {
            AddTextEntity(partInfo, printableZone, region, index, isSpacer, blockItems, labelIndex, areTwoLines, false, defaultProperties, labelViewRotation);
        }

        /// <summary>
        /// Returns Guid.Empty when no piece on a different label index shares the block's topper
        /// flag. It can also return Guid.Empty when the matching piece has no text yet.
        /// </summary>
        private static Guid GetLabelEntityIdByBlockType(ObservableCollection<TerminalBlockPiece> blockItems, TerminalBlockPiece block)
        {
            var sourceBlock = blockItems.FirstOrDefault(b => b.IsTopper == block.IsTopper && b.LabelIndex != block.LabelIndex);
            if (sourceBlock == null)
            {
                return Guid.Empty;
            }
            return sourceBlock.TextEntityOne;
        }

        /// <summary>
        /// Non-chiclet text takes its base from the first region entity with a positive rotation
        /// and a TB_TEXT_BLOCK_ name. Chiclet text takes its base from the entity with
        /// baseEntityId. With no base entity, the result is 0.
        /// </summary>
        private static double GetRotationForTextEntity(Rect textRect, Region region, Guid baseEntityId, bool isChicletPart, double viewRotation)
        {
            var rotation = 0.0;
            var endPtadBaseEntity = region.LabelEntities.FirstOrDefault(re => re.Rotation > 0 && re.Name.StartsWith("TB_TEXT_BLOCK_"));
            if (isChicletPart)
            {
                endPtadBaseEntity = region.LabelEntities.FirstOrDefault(re => re.ID == baseEntityId);
            }
            if (endPtadBaseEntity != null)
            {
                // For non-chiclet text at view rotation 0, a base rotation of 90 or 270 is
                // returned as is.
                if (endPtadBaseEntity.Rotation == 90 || endPtadBaseEntity.Rotation == 270)
                {
                    if (!isChicletPart && viewRotation == 0)
                    {
                        var height = textRect.Height;
                        var width = textRect.Width;

                        var p = textRect.GetCenter();
                        textRect = new RotateTransform(endPtadBaseEntity.Rotation * -1, p.X, p.Y).TransformBounds(textRect);

                        textRect.Height = width;
                        textRect.Width = height;

                        rotation = endPtadBaseEntity?.Rotation ?? 0;
                        return rotation;
                    }
                }
            }

            // Non-chiclet text copies a base of 180 only at view rotation 0. Every other
            // non-chiclet case returns 0.
            if (endPtadBaseEntity?.Rotation == 180 && !isChicletPart && viewRotation == 0)
            {
                rotation = endPtadBaseEntity.Rotation;
            }
            else if ((endPtadBaseEntity?.Rotation == 90 || endPtadBaseEntity?.Rotation == 270) && isChicletPart && viewRotation == 270)
            {
                rotation = endPtadBaseEntity?.Rotation == 90 ? 0 : 180;
            }
            else if ((endPtadBaseEntity?.Rotation == 0 || endPtadBaseEntity?.Rotation == 180) && isChicletPart && viewRotation == 270)
            {
                rotation = endPtadBaseEntity?.Rotation == 0 ? 270 : 90;
            }
            else if (isChicletPart && viewRotation == 0)
            {
                rotation = endPtadBaseEntity?.Rotation ?? 0;
            }

            return rotation;
        }

        private static void AddImageEntity(LabelPartInfo partInfo, LabelZoneInfo printableZone, Region region, int index,
            bool isSpacer, ObservableCollection<TerminalBlockPiece> blockItems, int labelIndex)
        {
            partInfo.AddImageEntity(printableZone, region, index, isSpacer, blockItems, labelIndex);
        }

        /// <summary>
        /// blockIndex counts only the non-spacer pieces of label 0. ElementAt throws
        /// ArgumentOutOfRangeException when it is past the end. The zone chosen is the first one
        /// that the block lists and whose name starts with TB_PRINTABLE_ZONE_; if none matches, it
        /// is null.
        /// </summary>
        private static LabelZoneInfo GetPrintableZoneByBlockIndex(LabelPartInfo partInfo, int blockIndex, int labelIndex, ObservableCollection<TerminalBlockPiece> blockItems)
        {
            LabelZoneInfo zone = null;
            var zoneBlocks = blockItems.Where(b => !b.IsSpacerBlock && b.LabelIndex == 0);
            var block = zoneBlocks.ElementAt(blockIndex);
            if(block != null)
            {
                zone = partInfo.Zones.FirstOrDefault(z => (block.Zones.Contains(z.Id)) && (z.Name.StartsWith("TB_PRINTABLE_ZONE_")));
                // Appends a piece for the target label index that copies the source block's inch
                // pitch, zone IDs and spacer flag. Because it is appended at the end, blocks must
                // be added in order for it to end up at position blockIndex among that label's
                // pieces.
                var newTerminalBlockPeace = new TerminalBlockPiece();
                newTerminalBlockPeace.SetPitch(block.PitchInInch, RulerUnit.Inches);
                newTerminalBlockPeace.Zones.AddRange(block.Zones);
                newTerminalBlockPeace.IsSpacerBlock = block.IsSpacerBlock;
                newTerminalBlockPeace.LabelIndex = labelIndex;
                blockItems.Add(newTerminalBlockPeace);
            }

            return zone;
        }

        #endregion
    }
}
