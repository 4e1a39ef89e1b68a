namespace TORVOVO.Common.Components.Extensions
{
    using TORVOVO.Common.Components.Constants;
    using TORVOVO.Common.Components.ErrorProcessing;
    using TORVOVO.Common.Components.Extensions;
    using TORVOVO.Common.Components.Utils;
    using TORVOVO.Core;
    using TORVOVO.Core.Application;
    using TORVOVO.Core.Services;
    using PrintEngine.Common;
    using PrintEngine.Common.Framework.Extensions;
    using PrintEngine.DataProviders;
    using PrintEngine.LabelEditor;
    using PrintEngine.LabelEditor.CommandHistory;
    using PrintEngine.LabelPartsDB;
    using LabelPreview;
    using PrintEngine.LabelProperties;
    using PrintEngine.Renderers;
    using PrintEngine.Renderers.AutoFit;
    using UDF = PrintEngine.UDF;
    using PrintEngine.UDF;
    using PrintEngine.UDF.DataAdapters;
    using PrintEngine.UDF.Databinding;
    using PrintEngine.UDF.Databinding.CombinedFields;
    using PrintEngine.UDF.Databinding.DateTimeData;
    using PrintEngine.UDF.Databinding.GraphicData;
    using PrintEngine.UDF.Databinding.SerializedData;
    using PrintEngine.UDF.Extensions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using TORVOVO.CommonData;
    using PrintEngine.Common.Framework.Extensions;
    using TORVOVO.Common.Components.Properties;
    using PrintEngine.UDF.Databinding.StringFunctions;
    using System.Windows.Documents;

    /// <summary>
    /// Label Dessign Pdf Extensions
    /// </summary>
    public static class LabelDesignExtensions
    {
        public static string MAXIMUM_LENGTH_SUPPORTED_KEY = "MaximumLengthSupported";
        /// <summary>
        /// Exception passed to the refresh function when a non existing Acess 2013 Database Engine was used with a mdb file
        /// </summary>
        private const string REPLACE_EXCEPTION = "Replace Exception 28be8172-e984-41e0-a02f-189c8836612d";

        /// <summary>
        /// Method that determines if the design has a Datetime scheme with automatic values
        /// </summary>
        /// <param name="design">Design to query</param>
        /// <returns>True if the design has schemes that need automatic updates</returns>
        public static bool HasRefreshableDateTimeScheme(this UDF.Design design)
        {
            return design.GetDataSchemes(x => x.TypeId == BoundDataTypeGuids.DateTimeData).Where(scheme => scheme.RefreshDataWhenOpened || scheme.RefreshDataBeforePrinted).Any();
        }

        /// <summary>
        /// Method to Automatically refresh dates in a design
        /// </summary>
        /// <param name="design">Design to update</param>
        /// <param name="isOpening">Indicates if this refresh request comes form a file open event</param>
        /// <returns>If a new Date is set and the design needs a refresh</returns>
        public static bool RefreshDateTimeData(this UDF.Design design, bool isOpening)
        {
            var result = false;
            var automaticDateTimeSchemes = design.GetDataSchemes(x => x.TypeId == BoundDataTypeGuids.DateTimeData).Where(scheme =>
                                       (isOpening && scheme.RefreshDataWhenOpened) || (!isOpening && scheme.RefreshDataBeforePrinted));

            // One timestamp is taken for the whole pass, so every automatic scheme and command
            // token gets exactly the same date and time.
            var snapshotTime = DateTime.Now;

            foreach (var dataScheme in automaticDateTimeSchemes)
            {
                // Only DateTime schemes are selected above, so this cast is expected to succeed.
                var dataAdapter = dataScheme.DataAdapter as DateTimeDataAdapter;

                // Schemes with a custom value keep their date. They are re-rendered below only
                // when increments can change the rendered value.
                if (!dataAdapter.UseCustomDateTimeValue)
                {
                    // Refresh the Date
                    dataAdapter.DateTimeValue = snapshotTime;
                    result = true;
                    // Refresh the Date on the Command Tokens
                    // this is done since they dont watch the changes
                    foreach (var token in dataAdapter.Expression.Tokens)
                    {
                        // Command tokens do not follow changes to the adapter, so each one is
                        // given the snapshot date directly.
                        var commandToken = token as CommandToken;
                        if (commandToken != null)
                        {
                            commandToken.Date = snapshotTime;
                        }
                    }

                    dataScheme.RefreshDesignData(design);
                    continue;
                }

                // Re-render if values change
                if (dataAdapter.DateTimeIncrements.Count > 0)
                {
                    result = true;
                    dataScheme.RefreshDesignData(design);
                }
            }

            return result;
        }

        /// <summary>
        /// Auto Size Rich Text.
        /// </summary>
        /// <param name="labelDesign">UDF file</param>
        /// <param name="labelNumber">Label number</param>
        /// <param name="entityId">Rich Text Entity Id.</param>
        /// <param name="zones">List of Zones.</param>
        /// <param name="cache">Global Auto fit cache</param>
        /// <param name="entitiesChanged">Entities that changed during the autosize.</param>
        public static List<IHistoryItem> AutoSizeRichText(this LabelDesignFile labelDesign, int labelNumber, Guid entityId, List<ZoneItem> zones, IDictionary<string, IList<AutoFitData>> cache, Action<RichTextEntity> entityChanged = null)
        {
            var result = new List<IHistoryItem>();
            foreach (var region in labelDesign.UDFDesign.Regions)
            {
                var content = region.LabelContents.Find(labelNumber);
                if (content != null)
                {
                    var entity = content.LabelEntities.FindLabelEntity(entityId) as RichTextEntity;
                    if (entity != null)
                    {
                        // This clones the document before autosizing, so it holds the old text.
                        // The history item pairs it with a clone taken afterwards.
                        var newDocument = entity.Value.Clone();
                        var oldPosition = entity.Position;
                        var autoSizeResult = UdfObjectOperations.AutoSizeRichTextEntity(region, entity, labelNumber, zones, cache: cache);
                        if (autoSizeResult.IsFontSizeChanged())
                        {
                            result.Add(new ShapeTextChangedHistoryItem(entity, newDocument, entity.Value.Clone(), labelNumber));
                            // Autosizing can also move the entity. The move is recorded as a
                            // second history item so that undo restores the old position too.
                            if (entity.Position != oldPosition)
                            {
                                result.Add(new MoveSelectionHistoryItem(new MovedEntity(entity, oldPosition, entity.Position), null));
                            }
                        }

                        // entityChanged is called for any result other than Unchanged, including
                        // changes that add no history item.
                        if (autoSizeResult != AutoFitResult.Unchanged && entityChanged != null)
                        {
                            entityChanged(entity);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all the data schemes in a given design
        /// </summary>
        /// <param name="design">Design to query</param>
        /// <returns>All the design schemes</returns>
        public static IEnumerable<UDF.Databinding.UdfDataScheme> GetAllDataSchemes(this UDF.Design design)
        {
            return design.GetDataSchemes(ReturnsTrue);
        }

        /// <summary>
        /// Checks the a location of imported files, file path needs to be local files
        /// Method will replace the file path if the files are found in given label file location
        /// </summary>
        /// <param name="design">UDFdesign</param>
        /// <param name="labelFileLocation">path to label file to replace</param>
        public static void UpdateImportedFileLocation(this UDF.Design design, string labelFileLocation)
        {
            foreach (UdfDataScheme dataScheme in design.GetDataSchemes(ReturnsTrue))
            {
                UpdateImportedFileLocationOnScheme(dataScheme, labelFileLocation);

                //Gs1 also have indiriect imported files
                var gs1GeneratedDataAdapter = dataScheme.DataAdapter as Gs1GeneratedDataAdapter;
                if (gs1GeneratedDataAdapter != null && gs1GeneratedDataAdapter.RowSourceReferences != null)
                {
                    foreach (var rowSourceReference in gs1GeneratedDataAdapter.RowSourceReferences)
                    {
                        if (rowSourceReference != null)
                        {
                            foreach (var rowSource in rowSourceReference)
                            {
                                if (rowSource?.SourceScheme != null)
                                {
                                    UpdateImportedFileLocationOnScheme(rowSource.SourceScheme, labelFileLocation);
                                }
                            }
                        }   
                    }
                    
                }
            }
        }

        /// <summary>
        /// Update the DatabaseFile on Scheme, the DatabaseFile copmes from ExcelAdapter
        /// The ExcelAdapter could be either ExcelDataReaderAdapter or AdvancedExcelDataReaderAdapter
        /// </summary>
        /// <param name="scheme">The DataScheme that contains the DatabaseFile</param>
        /// <param name="labelFileLocation">The location that DatabaseFile could possible located, system will check if there is a FileName matching in the location</param>
        private static void UpdateImportedFileLocationOnScheme(UdfDataScheme scheme, string labelFileLocation)
        {
            if (scheme?.DataAdapter == null)
            {
                return;
            }
            string databaseFile = string.Empty;
            if (scheme.DataAdapter is ExcelDataReaderAdapter)
            {
                databaseFile = (scheme.DataAdapter as ExcelDataReaderAdapter).FileLocation;
            }
            else if (scheme.DataAdapter is AdvancedExcelDataReaderAdapter)
            {
                databaseFile = (scheme.DataAdapter as AdvancedExcelDataReaderAdapter).DatabaseFile;
            }
            if ((databaseFile != string.Empty) && (!System.IO.File.Exists(databaseFile)))
            {
                string correctedfilePath = System.IO.Path.Combine(labelFileLocation, System.IO.Path.GetFileName(databaseFile));
                if (System.IO.File.Exists(correctedfilePath))
                {
                    if (scheme.DataAdapter is ExcelDataReaderAdapter)
                    {
                        (scheme.DataAdapter as ExcelDataReaderAdapter).FileLocation = correctedfilePath;
                    }
                    else if (scheme.DataAdapter is AdvancedExcelDataReaderAdapter)
                    {
                        (scheme.DataAdapter as AdvancedExcelDataReaderAdapter).DatabaseFile = correctedfilePath;
                    }
                    var log = BWServiceLocator.Current.GetLogger<UDF.Design>();
                    if (log != null)
                    {
                        log.InfoFormat("Imported file '{0}' does not exist. '{1}' is used instead", databaseFile, correctedfilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Method that is used to return ALL schemes from GetAllDataSchemes method.
        /// </summary>
        /// <param name="scheme">Current UDF scheme.</param>
        /// <returns>Returns true, if GetDataSchemes selects all of the schemes.</returns>
        private static bool ReturnsTrue(UdfDataScheme scheme)
        {
            return true;
        }

        /// <summary>
        /// Resizes the labels in a single data set for all the rich text entities that have AutoFitEnabled
        /// </summary>
        /// <param name="labelDesign">label design to check</param>
        /// <param name="udfDataScheme">data scheme used for the design</param>
        /// <param name="labelNumbersToEnsure">labels that need checking</param>
        /// <returns>The affected by the auto resize history items</returns>
        public static List<IHistoryItem> EnsureAutoFit(this LabelDesignFile labelDesign, UdfDataScheme udfDataScheme, int[] labelNumbersToEnsure)
        {
            // One cache is shared across all labels and regions in this call to reuse fit
            // measurements.
            var autoFitCache = new Dictionary<string, IList<AutoFitData>>();
            // A part with no zones is handled as one zone covering the whole part, so autosizing
            // always has at least one zone to fit into.
            var zones =
                labelDesign.PartInfo.Zones
                    .Select(zoneInfo => new ZoneItem(zoneInfo, labelDesign.PartInfo, false))
                    .DefaultIfEmpty(new ZoneItem(labelDesign.PartInfo)).ToList();
            var result = new List<IHistoryItem>();

            // for each label number in list of labelNumbers passed
            foreach (var labelNumber in labelNumbersToEnsure)
            {
                // for each Region (1 or 2) in Design object having regions of Count > 1
                foreach (var region in labelDesign.UDFDesign.Regions)
                {
                    var content = region.LabelContents.Find(labelNumber);
                    if (content != null)
                    {
                        // for each auto fit RichTextEntity bound to udfDataScheme
                        foreach (var item in content.LabelEntities.GetNonContainerEntities<RichTextEntity>())
                        {
                            if (item.AutoFit)
                            {
                                var dataBndItem = item as IDataBoundEntity;
                                // Only auto fit text bound to the given scheme is resized; other
                                // auto fit text is left as it is.
                                if (dataBndItem != null && dataBndItem.DataSchemeId == udfDataScheme.SchemeId)
                                {
                                    // this function sets history items for every label number passed
                                    result.AddRange(AutoSizeRichText(labelDesign, labelNumber, item.ID, zones, autoFitCache));
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Determines if the label design is template based.
        /// </summary>
        /// <param name="labelDesign">Label design to check.</param>
        /// <returns></returns>
        public static bool IsTemplateBased(this LabelDesignFile labelDesign)
        {
            return labelDesign.UDFDesign.TemplateRegions.Count > 0;
        }

        /// <summary>
        /// Adds template items to the label design
        /// </summary>
        /// <param name="labelDesign">Label design file with the items that need template elements</param>
        /// <param name="startLabelNumber">Range start label number</param>
        /// <param name="endLabelNumber">Range end label number</param>
        /// <param name="enshureTemplateItemExists">Include existing object in the check for which items need to be added</param>
        /// <returns>The affected by the new templates entities</returns>
        public static IList<object> AddTemplateItems(this LabelDesignFile labelDesign, int startLabelNumber, int endLabelNumber, bool enshureTemplateItemExists = false)
        {
            List<object> listCreatedTemplateItems = new List<object>();

            // true is passed here for the flag, so template items are added even to labels that
            // already hold entities. Items already copied are skipped by their TemplateObjectId.
            EnumTemplateItems(labelDesign, startLabelNumber, endLabelNumber,
                (region, templateRegion, labelNumber, templateLblNbr) => AddTemplateItemsInternal(region, templateRegion, labelNumber, templateLblNbr, listCreatedTemplateItems, true));

            // When free form text is not allowed, duplicate lines made by the copy are removed in
            // each region.
            if (!labelDesign.AllowFreeFormText)
            {
                DeleteDuplicateLines(listCreatedTemplateItems.OfType<CreatedEntity>().ToList());
            }

            return listCreatedTemplateItems;
        }

        /// <summary>
        /// Iterates through all the template items and performs the specified action on each one.
        /// </summary>
        /// <param name="labelDesign">Label design file to enumerate items.</param>
        /// <param name="startLabelNumber">Range start label number</param>
        /// <param name="endLabelNumber">Range end label number</param>
        /// <param name="action">Action to be performed on each pair of label/template items.</param>
        public static void EnumTemplateItems(this LabelDesignFile labelDesign, int startLabelNumber, int endLabelNumber, EnumTemplateItemsAction action)
        {
            var udfDesign = labelDesign.UDFDesign;
            if (udfDesign.TemplateRegions == null || udfDesign.Regions == null)
            {
                return;
            }

            int templateRegionsCount = udfDesign.TemplateRegions.Count();
            int regionsCount = udfDesign.Regions.Count;

            if (templateRegionsCount == 0 || regionsCount == 0)
            {
                return;
            }

            // Regions and TemplateRegions are both indexed by idx, so Regions must hold at least
            // as many entries as TemplateRegions. A null template region is skipped.
            for (int idx = 0; idx < templateRegionsCount; idx++)
            {
                var region = udfDesign.Regions[idx];
                var templateRegion = udfDesign.TemplateRegions[idx];
                if (templateRegion == null)
                {
                    continue;
                }

                // LastPrintableLabelNbr is zero based, so the count is one more than it. A value
                // of -1 gives a count of zero, and that template region is skipped.
                var templateLabelsCount = templateRegion.LabelContents.LastPrintableLabelNbr + 1;
                if (templateLabelsCount == 0)
                {
                    continue;
                }

                int currentLabelNbr = startLabelNumber;
                int endLabelNbr = endLabelNumber;

                if (templateLabelsCount > 1)
                {
                    // if template labels > 1, need to adjust selected label numbers

                    // is first label missaligned                    
                    var oPL = startLabelNumber % templateLabelsCount;
                    if (oPL > 0)
                    {
                        // if so, bring it back to alignment
                        currentLabelNbr -= oPL;
                    }

                    // the range selected for labeling may not be enough to potentially affect all the 
                    // template objects and their copies. Expand the range if necessary

                    var labelsCount = endLabelNbr - currentLabelNbr + 1;
                    // A range shorter than one cycle is widened to a full cycle. For example, with
                    // 3 template labels, 7..7 is aligned to 6..7, 2 labels, fewer than 3, so the
                    // end becomes 8 and every template label gets a copy.
                    if (templateLabelsCount > labelsCount)
                    {
                        endLabelNbr = currentLabelNbr + templateLabelsCount - 1;
                    }
                }

                // Steps one whole cycle at a time. Continuing the example, only 6 runs, and labels
                // 6, 7 and 8 are paired with template labels 0, 1 and 2. A range that is not an
                // exact number of cycles still ends on a full cycle, so labels past endLabelNumber
                // can be filled.
                for (; currentLabelNbr <= endLabelNbr; currentLabelNbr += templateLabelsCount)
                {
                    // and then iterate from that step all template labels to fill in
                    // template items copies for each zone 

                    for (int deltaIdx = 0; deltaIdx < templateLabelsCount; deltaIdx++)
                    {
                        var templateLabelNbr = deltaIdx + currentLabelNbr;
                        action(region, templateRegion, templateLabelNbr, deltaIdx);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the label content and, when free form text is not allowed, its zone containers.
        /// </summary>
        /// <param name="labelDesign">Label design file</param>
        /// <param name="region">Region that holds the content</param>
        /// <param name="contentIndex">Label number of the content</param>
        /// <returns>The prepared label content</returns>
        public static LabelContent PrepareLabelContent(this LabelDesignFile labelDesign, Region region, int contentIndex)
        {
            var content = region.LabelContents.CreateLabelContent(contentIndex);
            // Zone containers are added only when the content has none, so calling this again does
            // not duplicate zones.
            if (!labelDesign.AllowFreeFormText && !content.LabelEntities.OfType<ZoneContainerEntity>().Any())
            {
                foreach (var zoneInfo in labelDesign.PartInfo.Zones)
                {
                    region.GetZoneContainer(zoneInfo.Id, contentIndex, true);
                }
            }

            return content;
        }

        /// <summary>
        /// Applies the vertical alignment, wiremark and rotation of the source zone to the same zone of the given labels.
        /// </summary>
        /// <param name="labelDesign">Label design file</param>
        /// <param name="sourceZone">Zone with the parameters to apply</param>
        /// <param name="sideIndex">Index of the side</param>
        /// <param name="labelNumbers">Labels to update</param>
        /// <param name="pushHistory">Used for history operations</param>
        public static void ApplyZoneParametersFrom(this LabelDesignFile labelDesign, ZoneContainerEntity sourceZone, int sideIndex, int[] labelNumbers, Action<IHistoryItem> pushHistory)
        {
            EnsureParameters(labelDesign, sourceZone, sideIndex, labelNumbers);
            ApplyVerticalAlignmentFrom(labelDesign, sourceZone, sideIndex, labelNumbers, pushHistory);
            ApplyWiremarkFrom(labelDesign, sourceZone, sideIndex, labelNumbers, pushHistory);
            ApplyRotationFrom(labelDesign, sourceZone, sideIndex, labelNumbers, pushHistory);
        }

        /// <summary>
        /// Applies the vertical alignment of the source zone to the same zone of the given labels.
        /// </summary>
        public static void ApplyVerticalAlignmentFrom(this LabelDesignFile labelDesign, ZoneContainerEntity sourceZone, int sideIndex, int[] labelNumbers, Action<IHistoryItem> pushHistory)
        {
            EnsureParameters(labelDesign, sourceZone, sideIndex, labelNumbers);
            var region = labelDesign.UDFDesign.Regions[sideIndex];
            foreach (var labelNumber in labelNumbers)
            {
                var zoneToApply = region.GetZoneContainer(sourceZone.ZoneId, labelNumber, true);
                if (zoneToApply.VerticalAlignment != sourceZone.VerticalAlignment)
                {
                    var oldAlignment = zoneToApply.VerticalAlignment;
                    zoneToApply.VerticalAlignment = sourceZone.VerticalAlignment;
                    pushHistory(new ChangeLineModeVerticalAlignmentHistoryItem(zoneToApply, oldAlignment, zoneToApply.VerticalAlignment));
                }
            }
        }

        /// <summary>
        /// Applies the wiremark mode of the source zone to the same zone of the given labels.
        /// </summary>
        public static void ApplyWiremarkFrom(this LabelDesignFile labelDesign, ZoneContainerEntity sourceZone, int sideIndex, int[] labelNumbers, Action<IHistoryItem> pushHistory)
        {
            EnsureParameters(labelDesign, sourceZone, sideIndex, labelNumbers);
            var region = labelDesign.UDFDesign.Regions[sideIndex];
            foreach (var labelNumber in labelNumbers)
            {
                var zoneToApply = region.GetZoneContainer(sourceZone.ZoneId, labelNumber, true);
                // Zones already in the source's wiremark state are skipped, so no history item is
                // pushed for them.
                if (zoneToApply.IsWiremarked == sourceZone.IsWiremarked)
                {
                    continue;
                }

                zoneToApply.IsWiremarked = sourceZone.IsWiremarked;
                if (zoneToApply.IsWiremarked)
                {
                    if (zoneToApply.LabelEntities.Any())
                    {
                        // The last original line is the highest line number that holds text, or 0
                        // if there is none. Lines after it are treated as wiremark output.
                        zoneToApply.LineNumberOfLastOriginalText = zoneToApply.LabelEntities.OfType<RichTextEntity>()
                            .Where(r => !string.IsNullOrEmpty(r.Value.Text))
                            .Select(r => r.LineNumber)
                            .DefaultIfEmpty(0)
                            .Max();
                    }

                    // The history item is pushed before the wiremark stack is restarted, so undo
                    // matches the order in which the mode was entered.
                    pushHistory(new StartWiremarkModeHistoryItem(region, labelNumber, zoneToApply.ZoneId, false));
                    var richTextStack = labelDesign.GetRichTextStack(region, zoneToApply.ZoneId, labelNumber);
                    richTextStack.StopWiremarkMode();
                    richTextStack.StartWiremarkMode(null);
                }
                else
                {
                    // Turning wiremark off removes every text line after the last original line,
                    // so only the user's own lines stay.
                    zoneToApply.LabelEntities.OfType<RichTextEntity>()
                        .Where(r => r.LineNumber > zoneToApply.LineNumberOfLastOriginalText)
                        .ToList()
                        .ForEach(r => region.RemoveLabelEntity(r, labelNumber, zoneToApply.ZoneId, true));
                    pushHistory(new StopWiremarkModeHistoryItem(region, labelNumber, zoneToApply.ZoneId, false));
                }
            }
        }

        /// <summary>
        /// Applies the rotation of the source zone to the same zone of the given labels.
        /// </summary>
        public static void ApplyRotationFrom(this LabelDesignFile labelDesign, ZoneContainerEntity sourceZone, int sideIndex, int[] labelNumbers, Action<IHistoryItem> pushHistory)
        {
            EnsureParameters(labelDesign, sourceZone, sideIndex, labelNumbers);
            var region = labelDesign.UDFDesign.Regions[sideIndex];
            foreach (var labelNumber in labelNumbers)
            {
                var zoneToApply = region.GetZoneContainer(sourceZone.ZoneId, labelNumber, true);
                if (zoneToApply.Rotation != sourceZone.Rotation)
                {
                    var oldRotation = zoneToApply.Rotation;
                    zoneToApply.Rotation = sourceZone.Rotation;
                    pushHistory(new RotatedGroupHistoryItem(zoneToApply, oldRotation, zoneToApply.Rotation));
                }
            }
        }

        /// <summary>
        /// Determines if the label design uses auto repeat length.
        /// </summary>
        public static bool IsAutoRepeatLength(this LabelDesignFile design)
        {
            ExceptionHelper.EnsureArgumentNotNull(design, nameof(design));
            string headerValue;
            bool isAutoRepeatLength;
            // A missing header value or one that does not parse as a boolean means auto repeat
            // length is off.
            return design.HeaderData.TryGetValue("UseAutoRepeatLength", out headerValue)
                && bool.TryParse(headerValue, out isAutoRepeatLength)
                && isAutoRepeatLength;
        }

        /// <summary>
        /// Determines if the label design uses auto repeat length in vertical direction.
        /// </summary>
        public static bool IsVerticalAutoRepeatLength(this LabelDesignFile design)
        {
            ExceptionHelper.EnsureArgumentNotNull(design, nameof(design));
            return IsAutoRepeatLength(design) && design.PartInfo.OutputOrientation == LabelOutputOrientation.LandscapeMode;
        }

        /// <summary>
        /// Determines if the label design uses auto repeat length in horizontal direction.
        /// </summary>
        public static bool IsHorizontalAutoRepeatLength(this LabelDesignFile design)
        {
            ExceptionHelper.EnsureArgumentNotNull(design, nameof(design));
            return IsAutoRepeatLength(design) && design.PartInfo.OutputOrientation == LabelOutputOrientation.PortraitMode;
        }

        /// <summary>
        /// Fits the size of the given labels to their line mode content when auto repeat length is used.
        /// </summary>
        public static void CheckAutoRepeatLengthForLabels(this LabelDesignFile design, int[] labelNumbers, UdfFont defaultFont, Action<IHistoryItem> pushHistory)
        {
            // -1 is passed as the minimum line number for callers that give none.
            CheckAutoRepeatLengthForLabels(design, labelNumbers, -1, defaultFont, pushHistory);
        }

        /// <summary>
        /// Fits the size of the given labels to their line mode content when auto repeat length is used.
        /// </summary>
        public static void CheckAutoRepeatLengthForLabels(this LabelDesignFile design, int[] labelNumbers, int minLineNumber, UdfFont defaultFont, Action<IHistoryItem> pushHistory)
        {
            ExceptionHelper.EnsureArgumentNotNull(design, nameof(design));
            ExceptionHelper.EnsureArgumentNotNull(labelNumbers, nameof(labelNumbers));
            if (IsAutoRepeatLength(design))
            {
                foreach (var labelNumber in labelNumbers)
                {
                    design.CheckSizeFitToLineModeContent(minLineNumber, labelNumber, defaultFont, pushHistory);
                }
            }
        }

        private static void EnsureParameters([ExceptionHelper.ValidatedNotNull] this LabelDesignFile labelDesign, [ExceptionHelper.ValidatedNotNull] ZoneContainerEntity sourceZone, int sideIndex, [ExceptionHelper.ValidatedNotNull] int[] labelNumbers)
        {
            ExceptionHelper.EnsureArgumentNotNull(labelDesign, nameof(labelDesign));
            ExceptionHelper.EnsureArgumentNotNull(sourceZone, nameof(sourceZone));
            ExceptionHelper.EnsureArgumentNotNull(labelNumbers, nameof(labelNumbers));

            // sideIndex must be a valid index into Regions; zero is allowed.
            if (sideIndex < 0 || sideIndex >= labelDesign.UDFDesign.Regions.Count)
            {
                throw new ArgumentException("The side index should be greater than zero and less than sides count.", nameof(sideIndex));
            }

            // A part with no zones accepts any source zone. Otherwise the zone ID must be one of
            // the part's zones.
            if (labelDesign.PartInfo.Zones.Any() && !labelDesign.PartInfo.Zones.Any(z => z.Id == sourceZone.ZoneId))
            {
                throw new ArgumentException("The specified source zone properties can't be applied.", nameof(sourceZone));
            }
        }

        /// <summary>
        /// Method to add the needed rich text entities to a label IText meta structure.
        /// and other entities like Barcodes, lines, etc
        /// The barcodes human readable text are created automaticaly by the suystem while a zone is iterated
        /// and their rich text entities are also added manually.
        /// </summary>
        /// <param name="region">Label design file to enumerate items.</param>
        /// <param name="templateRegion">Template region with the needed information</param>
        /// <param name="labelNumber">Label number to modify</param>
        /// <param name="templateLblNbr">Template label number with the data to copy</param>
        /// <param name="listCreatedTemplateItems">List to hold the rich text entities that are created.</param>
        private static void AddTemplateItemsInternal(Region region, Region templateRegion, int labelNumber, int templateLblNbr, List<object> listCreatedTemplateItems, bool enshureTemplateItemExists = false)
        {
            List<CreatedEntity> ItemsCreatedInZone = new List<CreatedEntity>();
            List<EntityBase> templateZoneEntityList = new List<EntityBase>();
            var currentlabelContent = region.LabelContents.Find(labelNumber);
            // Without the flag, a label that already holds any non-container entity is left
            // untouched.
            if (!enshureTemplateItemExists && currentlabelContent != null && currentlabelContent.LabelEntities.GetNonContainerEntities().Any())
            {
                // Don't write the template objects if any object exist already.
                return;
            }

            var lblContent = templateRegion.LabelContents.Find(templateLblNbr);

            if (lblContent != null)
            {
                foreach (var labelEntity in lblContent.LabelEntities)
                {
                    var templateZoneEntity = labelEntity as ZoneContainerEntity;
                    // Add Zone Container and place its copy of rich text entities to the label                    
                    if (templateZoneEntity != null)
                    {
                        // re-fetch Label Content because it could be re-allocated after the first CreateLabelContent and subsequent zones addition
                        currentlabelContent = region.LabelContents.CreateLabelContent(labelNumber);

                        var zoneToApply = region.LabelContents.Find(labelNumber).LabelEntities
                            .OfType<ZoneContainerEntity>()
                            .FirstOrDefault(x => x.ZoneId == templateZoneEntity.ZoneId);

                        if (zoneToApply == null)
                        {
                            zoneToApply = templateZoneEntity.CreateCopyWithoutEntities();                            
                            //pass new zone container it has new rich text entities copies with filled Zone Content property
                            zoneToApply.ParentRegion = region;
                            zoneToApply.TemplateObjectId = templateZoneEntity.ID;
                            zoneToApply.IsTemplate = true;
                            // new zone container goes into the label
                            region.AddLabelEntity(zoneToApply, labelNumber, labelNumber);
                        }

                        foreach (var childEntity in templateZoneEntity.LabelEntities)
                        {
                            // A child is copied only if no entity in the target zone already
                            // carries its ID as TemplateObjectId. This keeps repeated runs from
                            // duplicating items.
                            if (!zoneToApply.LabelEntities.Where(x => x.TemplateObjectId == childEntity.ID).Any())
                            {  
                                // In a wiremarked template zone, only text lines up to
                                // LineNumberOfLastOriginalText are copied. Wiremark-generated
                                // lines after it are left out. Non-text children are always
                                // copied.
                                if (!(childEntity is RichTextEntity richTextEntity) || !templateZoneEntity.IsWiremarked || richTextEntity.LineNumber <= templateZoneEntity.LineNumberOfLastOriginalText)
                                {
                                    var newEntity = childEntity.Clone();
                                    newEntity.ParentRegion = region;

                                    newEntity.TemplateObjectId = childEntity.ID;
                                    newEntity.IsTemplate = true;

                                    // need to place it to the sedond Predefined content zone here to save an 'id' of this template's rich text entity
                                    // even though, that it was already placed into wiremark zone on the first stage.
                                    region.AddLabelEntity(newEntity, labelNumber, templateZoneEntity.ZoneId);

                                    var createdEntity = new CreatedEntity(region, newEntity, labelNumber, templateZoneEntity.ZoneId);
                                    listCreatedTemplateItems.Add(createdEntity);
                                    ItemsCreatedInZone.Add(createdEntity);
                                    templateZoneEntityList.Add(childEntity);
                                }
                            }
                        }

                        // The template's label length is applied only if the label has no length
                        // override of its own.
                        if (!currentlabelContent.OverrideLabelLength.HasValue)
                        {
                            currentlabelContent.OverrideLabelLength = lblContent.OverrideLabelLength;                            
                        }

                        
                    }
                    else
                    {
                        // these are 'plain' rich text entities
                        if (currentlabelContent == null || !currentlabelContent.LabelEntities.Where(x => x.TemplateObjectId == labelEntity.ID).Any())
                        {
                            var newEntity = labelEntity.Clone();
                            newEntity.ParentRegion = region;
                            newEntity.TemplateObjectId = labelEntity.ID;
                            newEntity.IsTemplate = true;
                            region.AddLabelEntity(newEntity, labelNumber, labelNumber);
                            // from repeat length content take OverrideLabelLength
                            var labelData = region.LabelContents.Find(labelNumber);
                            if (!labelData.OverrideLabelLength.HasValue)
                            {
                                labelData.OverrideLabelLength = lblContent.OverrideLabelLength;
                            }

                            var createdEntity = new CreatedEntity(region, newEntity, labelNumber);
                            listCreatedTemplateItems.Add(createdEntity);
                            ItemsCreatedInZone.Add(createdEntity);
                            templateZoneEntityList.Add(labelEntity);
                        }
                    }
                }

                // Barcodes and their human readable text are linked using the parallel lists of
                // template sources and created copies, so both lists must be filled in the same
                // order.
                BarcodeHumanReadableEntitiesHelper.ConnectBarcodeWithHumandReadableEntities(templateZoneEntityList, ItemsCreatedInZone);
            }
            else
            {
                // With no template content for this label, an empty label content is still created
                // so that the label number exists.
                region.LabelContents.CreateLabelContent(labelNumber);

            }
        }
        /// <summary>
        /// Refresh all the data for the given scheme
        /// </summary>
        /// <param name="labelDesignFile">LabelDesignFile to refresh</param>
        /// <param name="schemePredicate">The criteria to select a particular scheme</param>
        /// <param name="historyAction">Used for history operations</param>
        /// <param name="currentDataSchemeFile">Current Scheme to refresh with custom logic</param>
        /// <param name="failedDatasources">The datasources that failed refreshing</param>
        /// <returns>list of datasources refreshed</returns>
        public static List<string> RefreshData(this LabelDesignFile labelDesignFile, Func<UdfDataScheme, bool> schemePredicate, Action<IHistoryItem> historyAction, string currentDataSchemeFile, out List<string> failedDatasources, bool isOpening = false, bool isLayoutAcrossTerminalStripZones = false, bool isKeepingCurrentLabelQuantity = false, bool isLayoutAcrossStandardPartZones = false)
        {
            var result = new List<string>();
            failedDatasources = new List<string>();            
            // Schemes run in order of creation. ToList takes a snapshot because the loop replaces
            // adapters and layout managers on the schemes.
            foreach (var dataScheme in labelDesignFile.UDFDesign.GetDataSchemes(schemePredicate).OrderBy(x => x.CreationDate).ToList())
            {
                // When a file is given, only database schemes reading that file are refreshed.
                // Multi-scheme adapters are always refreshed because they can draw on that file
                // indirectly.
                if (!string.IsNullOrEmpty(currentDataSchemeFile))
                {
                    var dataAdapter = dataScheme.DataAdapter as DatabaseAdapterBase;
                    if ((dataAdapter == null || dataAdapter.DatabaseFile != currentDataSchemeFile) && !(dataScheme.DataAdapter is MultiSchemeAdapter))
                    {
                        continue;
                    }
                }

                string currentSource = null;

                var firstSide = labelDesignFile.UDFDesign.FirstSide;
                // These are nullable booleans, since a missing side or template region yields
                // null. Only an explicit true counts as the scheme being used, so unused schemes
                // are never refreshed.
                var eachSchemeIsUsedInFirtsSide = firstSide.LabelEntities.GetNonContainerEntities<IDataBoundEntity>()
                    ?.Any(x => x.DataSchemeId == dataScheme.SchemeId);

                var secondSide = labelDesignFile.UDFDesign.SecondSide;
                var eachSchemeIsUsedInSecondSide = secondSide?.LabelEntities.GetNonContainerEntities<IDataBoundEntity>()
                    ?.Any(x => x.DataSchemeId == dataScheme.SchemeId);

                var eachSchemeIsUsedInTemplate = labelDesignFile.UDFDesign.TemplateRegions.FirstOrDefault()?.LabelEntities.GetNonContainerEntities<IDataBoundEntity>()
                    ?.Any(x => x.DataSchemeId == dataScheme.SchemeId);

                bool? eachSchemeIsUsedInTemplateZoneItems = null;
                // A second template region holds the zone items, so it is checked only when more
                // than one template region exists.
                if (labelDesignFile.UDFDesign.TemplateRegions.Count > 1)
                {
                    eachSchemeIsUsedInTemplateZoneItems = labelDesignFile.UDFDesign.TemplateRegions.LastOrDefault()?.LabelEntities.GetNonContainerEntities<IDataBoundEntity>()
                        ?.Any(x => x.DataSchemeId == dataScheme.SchemeId);
                }

                if (eachSchemeIsUsedInFirtsSide == true
                    || eachSchemeIsUsedInSecondSide == true
                    || eachSchemeIsUsedInTemplate == true
                    || eachSchemeIsUsedInTemplateZoneItems == true)
                {
                    // Hack for handling Access 2013 ACE.DLL external dependency and falling back to ExcelDataReaderAdapter
                    if (dataScheme.DataAdapter is ExcelAdapter)
                    {
                        if (dataScheme.EditorId == "AdvancedImport")
                        {
                            var fallbackDataAdapter = new AdvancedExcelDataReaderAdapter();
                            var excelAdapter = (ExcelAdapter)dataScheme.DataAdapter;
                            fallbackDataAdapter.DatabaseFile = excelAdapter.DatabaseFile;
                            fallbackDataAdapter.Delimiters = excelAdapter.Delimiters;
                            fallbackDataAdapter.IsFirstRowHeader = excelAdapter.IsFirstRowHeader;
                            fallbackDataAdapter.Query = excelAdapter.Query;
                            fallbackDataAdapter.ConnectionString = excelAdapter.ConnectionString;
                            dataScheme.DataAdapter = fallbackDataAdapter;
                        }
                        else if (dataScheme.EditorId == "ExcelImport")
                        {
                            var fallbackDataAdapter = new ExcelDataReaderAdapter();
                            var excelAdapter = (ExcelAdapter)dataScheme.DataAdapter;
                            fallbackDataAdapter.FileLocation = excelAdapter.DatabaseFile;
                            fallbackDataAdapter.FirstRowIsColumnHeader = excelAdapter.IsFirstRowHeader;
                            dataScheme.DataAdapter = fallbackDataAdapter;
                        }
                    }

                    // Walk around for a crash when acadb is missing
                    if (IsGraphicEntityPresent(labelDesignFile.UDFDesign, dataScheme.SchemeId, out ImageEntity firstImageEntity))
                    {
                        var dynamicGraphicLayout = new DynamicGraphicLayoutManager();
                        if (dataScheme.DynamicProperties.ContainsStringPropertyKey("DynamicGraphicSharedLocation"))
                        {
                            string dynamicGraphicSharedLcoation = dataScheme.DynamicProperties.GetStringProperty("DynamicGraphicSharedLocation");
                            if (!string.IsNullOrWhiteSpace(dynamicGraphicSharedLcoation))
                            {
                                dynamicGraphicLayout.SharedFileLocation = dynamicGraphicSharedLcoation;
                            }
                        }
                        dataScheme.LayoutManager = dynamicGraphicLayout;
                        //Image data has no alternative until the design has been loaded because the first image entity is undefined, and there is also the ACADB
                        if (firstImageEntity != null)
                        {
                            // A clone of the first bound image becomes the prototype for new
                            // graphic entities.
                            dataScheme.LayoutManager.SetDefaultEntityProtoType(firstImageEntity.Clone());
                        }
                    }
                    else if (isLayoutAcrossTerminalStripZones)
                    {
                        dataScheme.LayoutManager = new DragDropTerminalStripLayoutManager();    
                    }
                    else if (isLayoutAcrossStandardPartZones)
                    {
                        // An existing across-zones layout manager is kept, so its state survives a
                        // repeated refresh.
                        if (!(dataScheme.LayoutManager is DragDropAcrossZonesLayoutManager))
                        {
                            dataScheme.LayoutManager = new DragDropAcrossZonesLayoutManager();
                            (dataScheme.LayoutManager as DragDropAcrossZonesLayoutManager).PartInfo = labelDesignFile.PartInfo;
                        }                        
                    }
                    else
                    {
                        dataScheme.LayoutManager = new DragDropLayoutManager();
                    }

                    if (dataScheme.DataAdapter is DatabaseAdapterBase)
                    {
                        var adapter = (DatabaseAdapterBase)dataScheme.DataAdapter;
                        // The source name is the file path, or the database name from the
                        // connection string when there is no file. For other adapters it stays
                        // null, so the result and failure lists can hold null.
                        if (!String.IsNullOrEmpty(adapter.DatabaseFile))
                        {
                            currentSource = adapter.DatabaseFile;
                        }
                        else
                        {
                            var dbName = SqlAdapter.ExtractDbNameFromConnectionStr(adapter.ConnectionString);
                            currentSource = dbName;
                        }
                    }

                    try
                    {
                        // Multi-scheme adapters have their child schemes updated to the latest
                        // version before any refresh. GS1 rows are refreshed before the scheme
                        // data because they feed it.
                        if (dataScheme.DataAdapter.TypeId == DataBindingConstants.MultiSchemeAdapterTypeId)
                        {
                            dataScheme.UpdateSchemesToLatestVersionInMultiSchemeAdapter(labelDesignFile?.UDFDesign);
                        }
                        if (dataScheme.DataAdapter is Gs1GeneratedDataAdapter gs1GeneratedDataAdapter)
                        {
                            gs1GeneratedDataAdapter.RefreshRows(dataScheme, isOpening);
                        }
                        dataScheme.RefreshData();

                        // Affected labels are worked out after RefreshData, so they reflect the
                        // new row count.
                        var affectedLabels = dataScheme.BuildListOfAffectedLabelNumbers(labelDesignFile.UDFDesign.FirstSide.PageProperties.ColumnsPerSheet);
                        dataScheme.PreserveColumnFormat(labelDesignFile.UDFDesign);                        

                        if (dataScheme.DataAdapter is DateTimeDataAdapter)
                        {
                            // Hack for Refreshing DateTime Data
                            // Need to update design to get new data value in UDFDataschemas
                            labelDesignFile.UDFDesign.RefreshDateTimeData(isOpening);

                            // Refreshing barcode fit to frame bounds
                            labelDesignFile.UDFDesign.RefreshBarcodeFitToFrameBounds();
                        }
                        else if (isLayoutAcrossTerminalStripZones)
                        {
                            double MaximumSupportedLengthInInches = GetMaximumLengthSupportedValue(labelDesignFile.HeaderData);
                            // Zones added by Terminal Strip sbould be restored to intial delete stage
                            // and then the data update
                            var dragDropTerminalStripLayoutManager = dataScheme.LayoutManager as DragDropTerminalStripLayoutManager;

                            // fixedZoneIndex starts as the number of affected labels. When the
                            // current label quantity is kept and the data fits, it is reduced by
                            // the reported amount.
                            int fixedZoneIndex = affectedLabels.Count();

                            dragDropTerminalStripLayoutManager.PartInfo = labelDesignFile.PartInfo;
                            dragDropTerminalStripLayoutManager.SetupInitialZoneForScheme(dataScheme.SchemeId, labelDesignFile);

                            if (isKeepingCurrentLabelQuantity)
                            {
                                var isNewLabelNeeded = dragDropTerminalStripLayoutManager.IsZonesOfDataFitInCurrentLabelQuantity(labelDesignFile.UDFDesign, fixedZoneIndex);
                                if (!isNewLabelNeeded.Key)
                                {
                                    fixedZoneIndex -= isNewLabelNeeded.Value ;
                                }
                            }                            

                            dataScheme.RefreshDesignData(labelDesignFile.UDFDesign, isLayoutAcrossTerminalStripZones);

                            // A missing maximum length reads as 0, so any positive new length
                            // shows the warning. The warning does not stop the refresh.
                            if (dragDropTerminalStripLayoutManager.GetNewLabelLengthInInches(fixedZoneIndex) > MaximumSupportedLengthInInches)
                            {
                                ServiceLocatorExtension.GetUserInteractionService(BWServiceLocator.Current).ShowWarning(Resources.StripWillExceedMaximumSupported);
                            }

                            // When the layout reports that no data would be overwritten, the
                            // scheme is skipped before zones are rebuilt, and its source is not
                            // added to the result.
                            if (!dragDropTerminalStripLayoutManager.WillOverWriteData(dataScheme, labelDesignFile.UDFDesign, affectedLabels))
                            {
                                continue;
                            }

                            dragDropTerminalStripLayoutManager.ReGenerateZones(labelDesignFile.UDFDesign, fixedZoneIndex);
                            dragDropTerminalStripLayoutManager.Apply(dataScheme, labelDesignFile.UDFDesign, affectedLabels);
                        }
                        else if (isLayoutAcrossStandardPartZones)
                        {
                            var layout = dataScheme.LayoutManager as DragDropAcrossZonesLayoutManager;
                            layout.PartInfo = labelDesignFile.PartInfo;

                            // Data change preview
                            if (!layout.WillOverWriteData(dataScheme, labelDesignFile.UDFDesign, affectedLabels))
                            {
                                continue;
                            }

                            dataScheme.RefreshDesignData(labelDesignFile.UDFDesign, isLayoutAcrossStandardPartZones);

                            dataScheme.Apply(labelDesignFile, affectedLabels, historyAction, out _);
                        }
                        else
                        {
                            // For Combine Field Logic, we also need to also refresh the data for child scheme to get latest data
                            if (dataScheme.DataAdapter is MultiSchemeAdapter && dataScheme.EditorId == ApplicationConstants.COMBINE_FIELDS_TOOL)
                            {
                                var multiSchemeAdapter = dataScheme.DataAdapter as MultiSchemeAdapter;
                                if (multiSchemeAdapter.Schemes.Any())
                                {
                                    foreach (var scheme in multiSchemeAdapter.Schemes)
                                    {
                                        scheme.RefreshData();
                                    }
                                }
                                multiSchemeAdapter.RefreshCombinedFieldsData();
                                dataScheme.RefreshDesignData(labelDesignFile.UDFDesign, isLayoutAcrossTerminalStripZones);
                                if (!labelDesignFile.IsTemplate)
                                {
                                    // Affected labels are built again after the combined data
                                    // refresh, because the row count may have changed.
                                    var affectedLabelsCombineFields = dataScheme.BuildListOfAffectedLabelNumbers(labelDesignFile.UDFDesign.FirstSide.PageProperties.ColumnsPerSheet);
                                    BarcodeHumanReadableEntitiesHelper.SetupPrototypeOnBarcodeWithHumanReadableEntities(dataScheme, labelDesignFile.UDFDesign, isLayoutAcrossTerminalStripZones);
                                    dataScheme.Apply(labelDesignFile, affectedLabelsCombineFields, historyAction, out _);
                                }
                            }
                            else
                            {
                                dataScheme.RefreshDesignData(labelDesignFile.UDFDesign, isLayoutAcrossTerminalStripZones);
                                BarcodeHumanReadableEntitiesHelper.SetupPrototypeOnBarcodeWithHumanReadableEntities(dataScheme, labelDesignFile.UDFDesign, isLayoutAcrossTerminalStripZones);
                                dataScheme.Apply(labelDesignFile, affectedLabels, historyAction, out _);
                            }
                        }
                     
                        //Add the refreshed datascheme as a refreshed dataschemes
                        if (!result.Any(x => String.Compare(x, currentSource, StringComparison.InvariantCultureIgnoreCase) == 0))
                        {
                            result.Add(currentSource);
                        }                  
                    }
                    catch (AccessDataBaseEngineNotInstalledException)
                    {
                        // The marker prefix lets RunRefreshData find this message, remove the
                        // marker and show the message by itself.
                        failedDatasources.Add(REPLACE_EXCEPTION + Resources.Unable_ToRefresh_ADE_Not_Installed);
                    }
                    catch (Exception ex)
                    {
                        var log = BWServiceLocator.Current.GetLogger<LabelDesignFile>();
                        log?.ErrorFormat("RefreshData failed for scheme '{0}' (EditorId: {1}, AdapterType: {2}, Source: '{3}'): {4}",
                            dataScheme.SchemeId, dataScheme.EditorId, dataScheme.DataAdapter?.GetType().Name, currentSource, ex);

                        // A failure is logged and recorded once per source. The loop then goes on
                        // with the remaining schemes.
                        if (!failedDatasources.Any(x => String.Compare(x, currentSource, StringComparison.InvariantCultureIgnoreCase) == 0))
                        {
                            failedDatasources.Add(currentSource);
                        }
                    }
                }                
            }

            // this part of the code handles the sorting by z-order for the collection of objects - with z order it doesn't matter how it is actually sorted
            // however, we don't display the order actually in any way, so this need to be just left as is.
            foreach (var region in labelDesignFile.UDFDesign.Regions)
            {
                region.SortByZOrder();
            }
            // Counter data is refreshed last, after all other schemes, so counters can cover the
            // labels those schemes produced.
            if (CounterPrintingHelper.IsDesignCountainsACounterScheme(labelDesignFile.UDFDesign, true))
            {
                // lock the Label Contents to Label Quantitiy
                labelDesignFile.UDFDesign.SetGenerateEmptyLabelContentsOnAllRegions(false);
                int[] labelsWithRemovedEntities;
                labelDesignFile.RefreshCounterData(historyAction, isLayoutAcrossTerminalStripZones, isOpening, out labelsWithRemovedEntities);
                // unlock the Label Contents to Label Quantitiy back
                labelDesignFile.UDFDesign.SetGenerateEmptyLabelContentsOnAllRegions(true);
                // A literal "Counter" entry marks that counters were refreshed, in addition to the
                // source names.
                result.Add("Counter");
            }
            return result;

        }

        /// <summary>
        /// Method to preserve column format settings on datascheme serialization
        /// </summary>
        /// <param name="dataScheme"></param>
        /// <param name="design"></param>
        public static void PreserveColumnFormat(this UdfDataScheme dataScheme, Design design)
        {
            // Template regions are included so formats bound in templates are kept. When several
            // regions match, the last one wins.
            foreach (var region in design.TemplateRegions != null
                ? design.Regions.Concat(design.TemplateRegions)
                : design.Regions)
            {
                foreach (var column in dataScheme.Columns)
                {
                    foreach (var format in column.ColumnFormats)
                    {
                        // The back reference from format to column is set before lookup, because
                        // GetEntityBase reads format.Column.
                        format.Column = column;
                        var colId = GetEntityBase(dataScheme, region, format);
                        if (colId != null)
                        {
                            // Bounds and default properties are taken from the bound entity, so
                            // they persist with the scheme.
                            format.EntityBounds = new Rect(colId.Position, new Size(colId.Width, colId.Height));
                            format.DefaultProperties = new PropertiesStorage();
                            format.DefaultProperties.LoadFrom(colId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refresh all the data for the given scheme
        /// </summary>
        /// <param name="labelDesignFile">LabelDsignFile to refresh</param>
        /// <param name="schemePredicate">The criteria to select a particular scheme</param>
        /// <param name="historyAction">Used for history operations</param>
        /// <returns>List of sources that refreshed</returns>
        public static List<string> RunRefreshData(this LabelDesignFile labelDesignFile, Func<UdfDataScheme, bool> schemePredicate,
            Action<IHistoryItem> historyAction, string errorText, string currentDataSchemeFile, out List<string> failedSources, bool isOpening = false, bool isLayoutAcrossTerminalStripZones = false, bool isKeepingCurrentLabelQuantity = false, bool isLayoutAcrossStandardPartZones = false)
        {
            var failedDatasourceList = new List<string>();
            var result = labelDesignFile.RefreshData(schemePredicate, historyAction, currentDataSchemeFile, out failedDatasourceList, isOpening, isLayoutAcrossTerminalStripZones, isKeepingCurrentLabelQuantity, isLayoutAcrossStandardPartZones);
            failedSources = failedDatasourceList;

            if (failedDatasourceList.Any())
            {
                // Get the Replace Exception out of the list, create message outside of loop
                if (failedDatasourceList.Any(x => x != null && x.Contains(REPLACE_EXCEPTION)))
                {
                    ServiceLocatorExtension.GetUserInteractionService(BWServiceLocator.Current).
                        ShowWarning(failedSources.Find(x => x != null && x.Contains(REPLACE_EXCEPTION)).Replace(REPLACE_EXCEPTION, ""));
                }
                else
                {
                    // The error text is followed by each failed source on its own line. A null
                    // source adds an empty line.
                    StringBuilder stringBuilder = new StringBuilder(errorText);
                    foreach (var failedSource in failedDatasourceList)
                    {
                        stringBuilder.AppendLine();
                        stringBuilder.Append(failedSource);
                    }

                    ServiceLocatorExtension.GetUserInteractionService(BWServiceLocator.Current).ShowWarning(stringBuilder.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Method that refreshes data, used by PDF and PPEX files
        /// </summary>
        /// <param name="labelDesignFile">LabelDsignFile to refresh</param>
        /// <param name="schemePredicate">The criteria to select a particular scheme</param>
        /// <param name="historyAction">Used for history operations</param>
        /// <param name="hidePrinterListOverlaySplash">Action to hide overlay if Printer List is shown when data is refreshed, this is for PPEX file json adapter</param>
        /// <param name="failedDatasourceList">List of failed sources</param>
        /// <returns>List of sources that refreshed</returns>
        public static List<string> RunRefreshData(this LabelDesignFile labelDesignFile, Func<UdfDataScheme, bool> schemePredicate,
            Action<IHistoryItem> historyAction, string errorText, Action hidePrinterListOverlaySplash, out List<string> failedSources, bool isOpening = false, bool isLayoutAcrossTerminalStripZones = false, bool isKeepingCurrentLabelQuantity = false, bool isLayoutAcrossStandardPartZones = false)
        {
            // An empty file name disables the per-file filter in RefreshData, so every matching
            // scheme is refreshed.
            string currentDataSchemeFile = String.Empty; //In the case of Json adapter we don't need to refresh given source, but all of the sources
            var failedDatasourceList = new List<string>();
            var refreshedDataSources = labelDesignFile.RefreshData(schemePredicate, historyAction, currentDataSchemeFile, out failedDatasourceList, isOpening, isLayoutAcrossTerminalStripZones, isKeepingCurrentLabelQuantity, isLayoutAcrossStandardPartZones);
            failedSources = failedDatasourceList;

            if (failedDatasourceList.Any())
            {
                // Get the Replace Exception out of the list, create message outside of loop
                if (failedDatasourceList.Any(x => x != null && x.Contains(REPLACE_EXCEPTION)))
                {
                    // The overlay is hidden before each warning so that the overlay does not hide
                    // the warning.
                    if (hidePrinterListOverlaySplash != null)
                    {
                        hidePrinterListOverlaySplash();
                    }
                    ServiceLocatorExtension.GetUserInteractionService(BWServiceLocator.Current).
                        ShowWarning(failedSources.Find(x => x != null && x.Contains(REPLACE_EXCEPTION)).Replace(REPLACE_EXCEPTION, ""));
                }
                else
                {
                    StringBuilder stringBuilder = new StringBuilder(errorText);
                    foreach (var failedSource in failedDatasourceList)
                    {
                        stringBuilder.AppendLine();
                        stringBuilder.Append(failedSource);
                    }
                    if (hidePrinterListOverlaySplash != null)
                    {
                        hidePrinterListOverlaySplash();
                    }
                    ServiceLocatorExtension.GetUserInteractionService(BWServiceLocator.Current).ShowWarning(stringBuilder.ToString());
                }
            }

            return refreshedDataSources;
        }

        /// <summary>
        /// Method used to refresh data and ask the user a question if there were issues when refreshing the data
        /// Used for data that does get overwritten on refresh, but its adviced to refresh
        /// </summary>
        /// <param name="labelDesignFile">Label Dsign File</param>
        /// <param name="schemePredicate">The criteria to select a particular scheme</param>
        /// <param name="historyAction">The map for the history actions</param>
        /// <param name="errorText">Error text to display or append to a generated one</param>
        /// <param name="errorQuestion">Question string</param>
        /// <param name="isPositiveAnswer">is the answe positive</param>
        /// <returns>List of succsesfully refreshed source files</returns>
        public static List<string> RunRefreshDataWithQuenstion(this LabelDesignFile labelDesignFile, Func<UdfDataScheme, bool> schemePredicate,
            Action<IHistoryItem> historyAction, string errorText, string errorQuestion, out bool isPositiveAnswer)
        {
            string currentDataSchemeFile = String.Empty;
            // isPositiveAnswer stays true when nothing failed; it is false only if the user does
            // not answer yes.
            isPositiveAnswer = true;
            var failedDatasourceList = new List<string>();
            var refreshedDataSources = labelDesignFile.RefreshData(schemePredicate, historyAction, currentDataSchemeFile, out failedDatasourceList);

            if (failedDatasourceList.Any())
            {
                StringBuilder stringBuilder = new StringBuilder(errorText);
                foreach (var failedSource in failedDatasourceList)
                {
                    stringBuilder.AppendLine();
                    stringBuilder.Append(failedSource);
                }
                if (ServiceLocatorExtension.GetUserInteractionService(BWServiceLocator.Current).ShowYesNoQuestion(stringBuilder + Environment.NewLine + errorQuestion) != true)
                {
                    isPositiveAnswer = false;
                }
            }

            return refreshedDataSources;
        }

        /// <summary>
        /// Method to unmark label design from 'IsTemplate' when opening the file.
        /// </summary>
        /// <param name="source"></param>
        public static bool OnOpenTryUnmarkIsTemplate(this LabelDesignFile source)
        {
            if (source.IsTemplate && source.UDFDesign.TemplateRegions.Count > 0)
            {
                // With at most two template entities, the file stays a template only if all of
                // them are frames or preprinted graphics.
                if (source.UDFDesign.TemplateRegions[0].LabelEntities.Count <= 2)
                {
                    foreach (var lbEnt in source.UDFDesign.TemplateRegions[0].LabelEntities)
                    {
                        if (!lbEnt.IsFrame() && !lbEnt.IsPreprintedGraphic())
                        {
                            source.IsTemplate = false;
                        }
                    }
                    return source.IsTemplate;
                }

                // if all entities of that sheet have TemplateObjectId, don't unmark the file 
                var entities = source.UDFDesign.Regions[0].LabelEntities;
                var templates = source.UDFDesign.TemplateRegions[0].LabelEntities;
                // The file stays a template when every entity on the first side comes from an
                // existing template entity. An empty first side also passes this check.
                if (entities.All(x => x.TemplateObjectId != Guid.Empty && templates.Any(y => y.ID == x.TemplateObjectId)))
                {
                    return source.IsTemplate;
                }

                source.IsTemplate = false;
            }
            return source.IsTemplate;
        }

        /// <summary>
        /// Calculates the new label lengths fitting all entities into the label bounds.
        /// </summary>
        /// <param name="design">Current Label Design</param>
        /// <param name="PartInfo">Current part information</param>
        /// <returns>Dictionary with label numbers and new label lengths.</returns>
        public static Dictionary<int, double> CalculateAllAutosizePositions(this UDF.Design design, LabelPartInfo PartInfo)
        {
            Dictionary<int, double> capacities = new Dictionary<int, double>();
            foreach (Region region in design.Regions)
            {
                foreach (LabelContent content in region.LabelContents)
                {
                    PrintLabelPreview preview = new PrintLabelPreview(content, region, PartInfo);
                    if (!capacities.ContainsKey(content.LabelNumber))
                    {
                        capacities.Add(content.LabelNumber, 0);
                    }

                    double maxX = 0;
                    double minX = double.PositiveInfinity;
                    double currentLength;

                    foreach (EntityBase entity in content.LabelEntities)
                    {
                        IRenderer renderer = RendererFactory.GetRenderer(entity.TypeId);
                        Rect bounds;
                        try
                        {
                            bounds = renderer.CalculateBounds(entity, true);
                        }
                        catch (Exception)
                        {
                            // If the renderer fails, the stored design position and size are used,
                            // so one failing entity does not stop the calculation.
                            bounds = new Rect(entity.Position.X, entity.Position.Y, entity.Width, entity.Height); //Fallback to design bounds if calculation fails                            
                        }
                        Rect inches = bounds.DotsToInches();

                        // In portrait output the label length runs along X. Otherwise it runs
                        // along Y, so Top and Height are used instead.
                        bool isPortraitMode = preview.PartInfo.OutputOrientation == LabelOutputOrientation.PortraitMode;

                        double X = isPortraitMode ? inches.Left : inches.Top;
                        double width = isPortraitMode ? inches.Width : inches.Height;

                        if (X < minX)
                        {
                            minX = X;
                        }

                        if (X + width > maxX)
                        {
                            maxX = X + width;
                        }
                    }

                    // With no entities, minX stays at infinity and maxX at 0, so the length is
                    // infinite. The infinity checks below then leave that label's capacity at 0.
                    if (minX < 0)
                    {
                        minX = 0;
                    }

                    // Adding minX to maxX keeps the leading offset as a trailing margin of the
                    // same size. Example: content from 0.2 to 3.0 inches gives a length of 3.2.
                    // Negative offsets are clamped to zero first.
                    currentLength = minX + maxX;

                    // Minimum and maximum lengths apply only when they are positive; zero means
                    // there is no limit.
                    if (preview.MinLabelLength > 0 && currentLength < preview.MinLabelLength)
                    {
                        currentLength = preview.MinLabelLength;
                    }

                    if (preview.MaxLabelLength > 0 && currentLength > preview.MaxLabelLength && !double.IsInfinity(currentLength))
                    {
                        currentLength = preview.MaxLabelLength;
                    }

                    // Labels appear in several regions (sides), so the longest length found across
                    // all regions is kept for each label number.
                    if (!double.IsInfinity(currentLength) && capacities[content.LabelNumber] < currentLength)
                    {
                        capacities[content.LabelNumber] = currentLength;
                    }
                }
            }

            return capacities;
        }

        public static void CloneLabel(this UDF.Design design, int labelNumber, int labelNumberToInsert, DefaultProperties defaultProperties)
        {
            // The new label is inserted in every region before anything is copied, so label
            // numbers stay in step across sides.
            foreach (var region in design.Regions)
            {
                region.InsertLabel(labelNumberToInsert);
            }

            foreach (var region in design.Regions)
            {

                var content = region.LabelContents.Find(labelNumber);
                if (content != null)
                {
                    var zoneContainers = content.LabelEntities.OfType<ZoneContainerEntity>();
                    foreach (var entity in content.LabelEntities.GetNonContainerEntities())
                    {
                        // Entities that sit in a zone are cloned into the same zone on the new
                        // label; all others go to the label itself.
                        Guid? zoneId = region.LabelContents.FindZoneIdByLabelEntity(entity);
                        if (!zoneId.HasValue)
                        {
                            region.AddLabelEntity(entity.Clone(), labelNumberToInsert);
                        }
                        else
                        {
                            region.AddLabelEntity(entity.Clone(), labelNumberToInsert, zoneId.Value);
                        }
                    }

                    foreach (var zoneContainer in zoneContainers)
                    {
                        // The wiremark state and the last original line are copied so the clone
                        // keeps the same split between original and generated lines.
                        if (zoneContainer.IsWiremarked)
                        {
                            var zone = region.GetZoneContainer(zoneContainer.ZoneId, labelNumberToInsert);
                            zone.IsWiremarked = true;
                            zone.LineNumberOfLastOriginalText = zoneContainer.LineNumberOfLastOriginalText;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if design contains any cut entities (zones, universal cut, part cut).
        /// </summary>
        /// <param name="design"></param>
        /// <returns></returns>
        public static bool HasAnyCutEntities(this Design design)
        {
            if (design == null)
            {
                throw new ArgumentNullException(nameof(design));
            }

            if (design.Regions != null)
            {
                foreach (var region in design.Regions)
                {
                    if (region.ContainsCutEntities())
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Check if there are duplicate entity names (ingoring wiremark entities and empty names).
        /// </summary>
        /// <param name="design"></param>
        /// <param name="lastMathingEntity"></param>
        /// <returns></returns>
        public static bool AreEntityNamesDuplicatedOrEmpty(this Design design, out EntityBase lastMatchingEntity)
        {
            lastMatchingEntity = null;
            foreach (var region in design.Regions)
            {
                // Only placeholders and entities with pick lists are checked. The method returns
                // true at the first one with no name and passes it out.
                foreach (var entity in region.LabelEntities.GetNonContainerEntities().Where(x => x.IsPlaceholder() || x.HasPickList()))
                {
                    //If entity is ww generated ignore
                    var entityAsRichText = entity as RichTextEntity;
                    // Lines generated by wiremark are skipped because they carry no name of their
                    // own.
                    if (entityAsRichText != null && entityAsRichText.IsWiremarkGenerated())
                    {
                        continue;
                    }

                    if (String.IsNullOrEmpty(entity.Name))
                    {
                        lastMatchingEntity = entity;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Method used to refresh counter data and remove elements that were added design but not allowed to be added
        /// </summary>
        /// <param name="labelDesignFile">Label design file</param>
        /// <param name="isLayoutAcrossZones">channel to differentaite if we are laying accross zones</param>
        /// <param name="isRefreshOnOpen">if this is a refresh caused by a file open</param>
        /// <param name="labelsWithRemovedEntities">this is an output parameter with a list of labels with removed entities. used to undo</param>
        public static void RefreshCounterData(this LabelDesignFile labelDesignFile, Action<IHistoryItem> historyAction, bool isLayoutAcrossZones, bool isRefreshOnOpen, out int[] labelsWithRemovedEntities)
        {
            var serializedDataSchemes = labelDesignFile.UDFDesign.GetDataSchemes(x => x.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).OrderBy(x => x.CreationDate).ToList();
            // On open, counters are reset before being applied, and the reset is tracked at the
            // end.
            if (isRefreshOnOpen)
            {
                foreach (var dataScheme in serializedDataSchemes)
                {
                    dataScheme.ResetCounterDataScheme();
                }
            }            
            labelsWithRemovedEntities = new int[0];
            foreach (var dataScheme in serializedDataSchemes)
            {
                dataScheme.LayoutManager = new DragDropLayoutManager();
                //get current Value
                var currentValue = dataScheme.GetCounterCurrentValues();
                //get actual counter value
                var affectedlabels = BuildListOfAffectedLabelNumbers(labelDesignFile.UDFDesign, dataScheme, labelDesignFile.UDFDesign.FirstSide.PageProperties.ColumnsPerSheet);
                dataScheme.PreserveColumnFormat(labelDesignFile.UDFDesign);
                //set Counter value back
                dataScheme.RestoreCounterCurrentValues(currentValue, true);
                // The counter result table is filled to one entry per affected label before the
                // design data is refreshed.
                dataScheme.FillCounterResultTableToNumberOfElements(affectedlabels.Length);
                dataScheme.RefreshDesignData(labelDesignFile.UDFDesign, isLayoutAcrossZones);
                var firstDataBoundEntity = GetTheFirstEntityWithScheme(labelDesignFile.UDFDesign.Regions, dataScheme.SchemeId);
                dataScheme.LayoutManager.SetDefaultEntityProtoType(firstDataBoundEntity);                
                // The first label length override is saved before Apply and written back to the
                // first label content afterwards, so applying counters does not change that
                // length.
                var labelLenght = labelDesignFile.UDFDesign.FirstSide.LabelContents.FirstOrDefault(l => l.OverrideLabelLength.HasValue)?.OverrideLabelLength;
                dataScheme.Apply(labelDesignFile, affectedlabels, historyAction, out labelsWithRemovedEntities);
                if (labelLenght.HasValue)
                {
                    labelDesignFile.UDFDesign.FirstSide.LabelContents.FirstOrDefault().OverrideLabelLength = labelLenght.Value;
                }
                //set Counter value back
                dataScheme.RestoreCounterCurrentValues(currentValue, true);
            }

            // Combined fields are rebuilt after the counters because they can include counter
            // values. Multi-scheme adapter errors are ignored so the counter refresh still
            // finishes.
            foreach (var dataScheme in labelDesignFile.UDFDesign.GetDataSchemes(x => x.DataAdapter is MultiSchemeAdapter))
            {
                if (dataScheme.DataAdapter is MultiSchemeAdapter)
                {
                    try
                    {
                        //Update schemes to the latest version before refreshing the data
                        dataScheme.UpdateSchemesToLatestVersionInMultiSchemeAdapter(labelDesignFile.UDFDesign);

                        dataScheme.RefreshDesignData(labelDesignFile.UDFDesign);                        
                        labelDesignFile.UDFDesign.UpdateCombinedFields();
                    }
                    catch (MultiSchemeAdapterException)
                    {                        
                    }                    
                }
            }

            TrackResetOnOpenEvent(serializedDataSchemes, isRefreshOnOpen);
        }

        private static EntityBase GetTheFirstEntityWithScheme(RegionCollection regions, Guid dataSchemeId)
        {
            EntityBase firstDataBoundEntity = null;
            foreach (Region region in regions)
            {
                // Regions with zone containers hold bound entities inside the zones, so the zones
                // are searched instead of the region.
                if (CheckIfIsCounterLineMode(region))
                {
                    foreach (EntityBase eb in region.LabelEntities)
                    {
                        ZoneContainerEntity z = eb as ZoneContainerEntity;
                        if (z != null && firstDataBoundEntity == null)
                        {
                            firstDataBoundEntity = z.LabelEntities.FirstOrDefault(e => e is IDataBoundEntity && (e as IDataBoundEntity).DataSchemeId == dataSchemeId);
                        }
                    }
                }
                else
                {
                    firstDataBoundEntity = region.LabelEntities.FirstOrDefault(e => e is IDataBoundEntity && (e as IDataBoundEntity).DataSchemeId == dataSchemeId);
                }

                if (firstDataBoundEntity != null)
                {
                    break;
                }
            }

            return firstDataBoundEntity;
        }

        /// <summary>
        /// Get affected labels
        /// </summary>
        /// <param name="design"></param>
        /// <param name="serializedDataSchemes"></param>
        /// <param name="columnsPerSheet"></param>
        /// <param name="affectedLabels"></param>
        /// <returns></returns>
        public static int[] BuildListOfAffectedLabelNumbers(UDF.Design design, UdfDataScheme data, int columnsPerSheet)
        {
            var affectedLabels = data.BuildListOfAffectedLabelNumbers(columnsPerSheet);
            // For counter schemes, this replaces the scheme's own list with one sized from the
            // other data in the design.
            affectedLabels = GetListOfAffectedLabelNumbersForCounter(design, data, columnsPerSheet, affectedLabels);

            return affectedLabels;
        }

        /// <summary>
        /// Check if the design contain any entities that were added by the application and not the user
        /// </summary>
        /// <param name="design">Design to check</param>
        /// <param name="isLineMode">Indicates if we are in Line mode of not.</param>
        /// <returns>True if the design contains user added entities.</returns>
        public static bool ContainsUserAddedEntities (Design design, bool isLineMode)
        {
            // A design with no entities at all has nothing added by the user.
            if (design.Regions.Sum(x => x.LabelEntities.Count()) == 0)
            {
                return false;
            }

            foreach (var region in design.Regions)
            {
                var nonContainerEntities = region.LabelEntities.GetNonContainerEntities();

                if (isLineMode)
                {
                    // In line mode, only text that is not empty, or is a placeholder or pick list,
                    // counts. Other modes count any entity that is not a preprinted graphic.
                    if (nonContainerEntities.Where(e => e is RichTextEntity && (!(e as RichTextEntity).Value.IsEmpty ||
                        (e as RichTextEntity).IsPlaceholderOrHasPickList())).Any())
                    {
                        return true;
                    }
                }
                else if (nonContainerEntities.Where(e => !e.IsPreprintedGraphic()).Any())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Refreshes barcode fit to frame bounds. 
        /// </summary>
        /// <param name="design">Current design.</param>
        public static void RefreshBarcodeFitToFrameBounds(this UDF.Design design)
        {
            foreach (var region in design.Regions)
            {
                // Regions without label contents are skipped.
                if (region.LabelContents.Count > 0)
                {
                    foreach (var barcodeEntity in region.LabelEntities.Where(x => x is BarcodeEntity).Select(x => x as BarcodeEntity))
                    {
                        if (barcodeEntity != null && barcodeEntity.IsFitToFrame)
                        {
                            var renderer = RendererFactory.GetRenderer(barcodeEntity.TypeId) as BarcodeRenderer;

                            if (renderer != null)
                            {
                                renderer.Measure(barcodeEntity);
                                barcodeEntity.Width = barcodeEntity.Width;
                                barcodeEntity.Height = barcodeEntity.Height;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// get entity referenced by column format
        /// </summary>
        /// <param name="scheme"></param>
        /// <param name="region"></param>
        /// <param name="columnFormat"></param>
        /// <returns></returns>
        private static EntityBase GetEntityBase(UdfDataScheme scheme, Region region, ColumnFormat columnFormat)
        {
            int startLabelOffset = 0;
            if (scheme.DataPlacement.RowMode)
            {
                int sideCols = region.PageProperties.HorizontalQty;
                // Only the start label's column position counts, since the second term is always
                // zero. Example: start label 5 with 3 labels across gives an offset of 2.
                // HorizontalQty must not be zero.
                startLabelOffset = (scheme.DataPlacement.StartLabelNumber % sideCols) - (0 % sideCols);
            }

            var columns = scheme.TableToUse.Columns;
            var column = columns.FirstOrDefault(c => c.Name == columnFormat.Column.Name);
            // Table may get values from multiple sources, find this columns actual index
            // but only if this column is used for data binding
            var columnIndex = columns.IndexOf(column);

            // Label numbers start counting from zero, offset them and = using row formulae to restore pairing for all rows
            int currentLabelNumber = scheme.DataPlacement.StartLabelNumber + columnFormat.LabelNumberOffset + startLabelOffset;
            // CreateLabelContent makes the content if it is missing, so this lookup can add an
            // empty label.
            var entities = region.LabelContents.CreateLabelContent(currentLabelNumber).LabelEntities.GetNonContainerEntities();
            var columnFormatIndex = columnFormat.Column.ColumnFormats.ToList().IndexOf(columnFormat);
            // The entity must match the scheme, the column index within the table used and the
            // format's position in the column's format list.
            return (EntityBase)entities.OfType<IDataBoundEntity>().FirstOrDefault(e =>
            {
                if (e.IsDataBound)
                {
                    if (e.DataSchemeId.Equals(scheme.SchemeId) && e.DataColumn == columnIndex)
                    {
                        return e.ColumnFormatIndex == columnFormatIndex;
                    }
                }
                return false;
            });
        }

        private static void DeleteDuplicateLines(List<CreatedEntity> listCreatedTemplateItems)
        {
            foreach (var regionGroup in listCreatedTemplateItems.GroupBy(x => x.Region))
            {
                var region = regionGroup.Key;
                var items = regionGroup.Select(x => x.LabelEntity);
                LabelContentHelper.DeleteDuplicateLines(region, items);
            }
        }

        private static double GetMaximumLengthSupportedValue(Dictionary<string, string> labelDesignHeader)
        {
            double MaximumLengthSupportedInInches = 0;
            // A missing key gives 0.
            if (labelDesignHeader.ContainsKey(MAXIMUM_LENGTH_SUPPORTED_KEY))
            {
                MaximumLengthSupportedInInches = Convert.ToDouble(labelDesignHeader[MAXIMUM_LENGTH_SUPPORTED_KEY]);
            }
            return MaximumLengthSupportedInInches;
        }

        /// <summary>
        /// Method to determine if design has a Graphic Entity
        /// </summary>
        /// <param name="udfDesign">Design to check</param>
        /// <param name="SchemeId">Scheme Id of the entity</param>
        /// <param name="firstImageEntity">First Image Entity</param>
        /// <returns>True if design has a Graphic Entity</returns>
        private static bool IsGraphicEntityPresent(PrintEngine.UDF.Design udfDesign, Guid SchemeId, out ImageEntity firstImageEntity)
        {
            //Check for first image entity scheme
            if (udfDesign != null)
            {
                foreach (var region in udfDesign.Regions)
                {
                    foreach (var entity in region.LabelEntities)
                    {
                        var imageEntity = entity as ImageEntity;
                        if (imageEntity != null)
                        {
                            // Only images with one of these two shape types count as graphics
                            // here. The first one bound to the scheme is returned.
                            if (entity.ShapeTypeId == Guid.Parse("006A4243-C44E-47D3-86E4-690ADD99A87E") || entity.ShapeTypeId == Guid.Parse("A01C2EE7-92DC-4E37-B440-D677516414B1"))
                            {
                                if ((entity as ImageEntity).DataSchemeId == SchemeId)
                                {
                                    firstImageEntity = imageEntity;
                                    return true;
                                }
                            }
                        }
                    }

                }
            }
            firstImageEntity = null;
            return false;
        }

        /// <summary>
        /// Gets the maximum value of label number avaliable for Counter
        /// </summary>
        /// <param name="design"></param>
        /// <param name="data"></param>
        /// <param name="serializedDataSchemes"></param>
        /// <returns></returns>
        private static int GetMaxLabelNumberToCounter(Design design, UdfDataScheme data)
        {
            int maxLabelNumber = data.DataPlacement.StartLabelNumber;
            var serializedDataSchemes = design.GetDataSchemes(x => x.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId).Select(s => s.SchemeId).ToList();

            foreach (var region in design.Regions)
            {
                if (CheckIfIsCounterLineMode(region))
                {
                    foreach (var entity in region.LabelEntities)
                    {
                        var zone = entity as ZoneContainerEntity;
                        if (zone != null)
                        {
                            maxLabelNumber = GetMaxLabelNumberByEntities(zone.LabelEntities, serializedDataSchemes, maxLabelNumber);
                        }
                    }
                }
                else
                {
                    maxLabelNumber = GetMaxLabelNumberByEntities(region.LabelEntities, serializedDataSchemes, maxLabelNumber);
                }
            }

            return maxLabelNumber;
        }

        private static int GetMaxLabelNumberByEntities(EntityCollection entities, List<Guid> serializedDataSchemes, int currentMaxLabel)
        {
            int maxLabelNumber = currentMaxLabel;
            // Entities bound to counter schemes, frames and preprinted graphics are left out, so
            // the counter length comes from other data.
            var entitiesWithDSchemes = entities.Where(le => le is IDataBoundEntity
                                                                        && !le.IsPreprintedGraphic()
                                                                        && !le.IsFrame()
                                                                        && ((le as IDataBoundEntity).DataSchemeId == Guid.Empty
                                                                           || !serializedDataSchemes.Contains((le as IDataBoundEntity).DataSchemeId)));
            if (entitiesWithDSchemes.Any())
            {
                var lastEntity = entitiesWithDSchemes.Max(le => le.Contents.MaxLabelNumber());
                maxLabelNumber = lastEntity > maxLabelNumber ? lastEntity : maxLabelNumber;
            }
            return maxLabelNumber;
        }

        private static bool CheckIfIsCounterLineMode(Region region)
        {
            foreach (LabelContent content in region.LabelContents)
            {
                if (content.LabelEntities.Any(x => x is ZoneContainerEntity))
                {
                    return true;
                }
            }
            return false;
        }

        private static void TrackResetOnOpenEvent(List<UdfDataScheme> serializedDataSchemes, bool isOpen)
        {
            // Analytics errors are swallowed so tracking can never stop a refresh.
            try
            {
                if (!isOpen)
                {
                    return;
                }

                var analyticsService = ServiceLocatorExtension.GetAnalyticsService(BWServiceLocator.Current);
                foreach (var scheme in serializedDataSchemes)
                {
                    var counterScheme = scheme.DataAdapter as SerializedCounterDataAdapter;
                    if (counterScheme != null && counterScheme.IsResetOnOpen && analyticsService != null)
                    {
                        analyticsService.TrackEvent("Counter is reset", "On File Open");
                    }
                }
            }
            catch
            {
                //We dont want exceptions here
            }
        }

        private static int[] GetListOfAffectedLabelNumbersForCounter(Design design, UdfDataScheme data, int columnsPerSheet, int[] affectedLabels)
        {
            if (data.DataAdapter is SerializedCounterDataAdapter)
            {
                var maxLabelN = 1;
                if (design.Regions.FirstOrDefault() != null)
                {
                    maxLabelN = GetMaxLabelNumberToCounter(design, data);
                    // This converts the highest label number into a count from the start label.
                    // Example: start 2 and highest label 6 give 5 labels. A highest label of 0 or
                    // less gives 1.
                    maxLabelN = maxLabelN > 0 ? maxLabelN + 1 - data.DataPlacement.StartLabelNumber : 1;
                }
                affectedLabels = data.BuildListOfAffectedLabelNumbers(maxLabelN, columnsPerSheet);
            }

            return affectedLabels;
        }

        /// <summary>
        /// Action performed on each pair of label and template label.
        /// </summary>
        public delegate void EnumTemplateItemsAction(Region region, Region templateRegion, int labelNumber, int templateLabelNumber);
    }
}
