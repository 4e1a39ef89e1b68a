/*
 * Extension helpers that read and change a label design and the label file that holds it. They
 * expand template regions into numbered labels, copy zone settings across labels and refresh bound
 * data: date/time, imported files, combined fields and counters. Changes are reported as
 * reversible history items, either returned as a list or passed to a caller-supplied pushHistory
 * or historyAction callback. RefreshData is the main data path: it refreshes and applies each
 * matching scheme in creation order, re-sorts every side by z-order, and then runs
 * RefreshCounterData. RefreshCounterData regenerates combined fields after the counters because
 * they may combine counter values. The class keeps no mutable state of its own; every method works
 * on the design passed to it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using TORVOVO.Core.Application;
using TORVOVO.CommonData;
using TORVOVO.Core;
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.ErrorProcessing;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.DataProviders;
using PrintEngine.LabelEditor;
using PrintEngine.LabelEditor.CommandHistory;
using PrintEngine.LabelPartsDB;
using PrintEngine.LabelProperties;
using PrintEngine.PrinterServices;
using PrintEngine.Printing;
using PrintEngine.Renderers;
using PrintEngine.Renderers.AutoFit;
using PrintEngine.UDF;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF.Databinding.CombinedFields;
using PrintEngine.UDF.Databinding.DateTimeData;
using PrintEngine.UDF.Databinding.SerializedData;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.Logic;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace SolriVia
{
    public static class LabelDesignExtensions
    {
        #region @Fields

        private const string REPLACE_EXCEPTION = "Replace Exception 28be8172-e984-41e0-a02f-189c8836612d";

        /// <summary>
        /// Header key read by GetMaximumLengthSupportedValue; the header value stored under it must
        /// parse as a double.
        /// </summary>
        public static string MAXIMUM_LENGTH_SUPPORTED_KEY = "MaximumLengthSupported";

        /// <summary>
        /// Callback used by EnumTemplateItems: it receives the target side, its matching template
        /// side, the target label number and the template label number that label copies from.
        /// </summary>
        public delegate void EnumTemplateItemsAction(Region region, Region templateRegion, int labelNumber, int templateLabelNumber);

        #endregion

        #region @Public Methods

        /// <summary>
        /// Determines whether design has any date/time data scheme with RefreshDataWhenOpened = true or RefreshDataBeforePrinted = true 
        /// </summary>
        public static bool HasRefreshableDateTimeScheme(this Design design)
        {
            // True when at least one date/time scheme is flagged for refresh on open or before
            // print; other scheme types are ignored.
            return design.GetDataSchemes(x => x.TypeId == BoundDataTypeGuids.DateTimeData).Where(scheme => scheme.RefreshDataWhenOpened || scheme.RefreshDataBeforePrinted).Any();
        }

        /// <summary>Refreshes date time data when design is loaded or before printing.</summary>
        /// <returns>True if there's date time scheme in design and at least one date time token has changed.</returns>
        public static bool RefreshDateTimeData(this Design design, bool isOpening)
        {
            // Set as soon as any matching scheme is refreshed, whether or not its output text
            // actually changes.
            bool refreshed = false;

            // When isOpening is true only RefreshDataWhenOpened counts; when false only
            // RefreshDataBeforePrinted counts. A scheme with both flags is picked in either case.
            IEnumerable<UdfDataScheme> dateTimeSchemes = design
                .GetDataSchemes(x => x.TypeId == BoundDataTypeGuids.DateTimeData)
                .Where(scheme => isOpening && scheme.RefreshDataWhenOpened || !isOpening && scheme.RefreshDataBeforePrinted);

            // Read once, so every scheme refreshed in this call gets the same timestamp.
            DateTime currentDateTime = DateTime.Now;
            foreach (UdfDataScheme dataScheme in dateTimeSchemes)
            {
                // Schemes of the date/time type are expected to carry a DateTimeDataAdapter; the
                // cast result is used without a null check.
                var dateTimeAdapter = dataScheme.DataAdapter as DateTimeDataAdapter;
                // A scheme with a custom value keeps that value. It is still re-rendered when it
                // has increments, so the incremented values are recomputed.
                if (!dateTimeAdapter.UseCustomDateTimeValue)
                {
                    dateTimeAdapter.DateTimeValue = currentDateTime;
                    refreshed = true;

                    // Command tokens carry their own date, so each one is moved to the new time as
                    // well. Otherwise the expression would still format the old date.
                    foreach (DateTimeToken token in dateTimeAdapter.Expression.Tokens)
                    {
                        if (token is CommandToken commandToken)
                        {
                            commandToken.Date = currentDateTime;
                        }
                    }

                    // Pushes the new value into the design entities bound to this scheme.
                    dataScheme.RefreshDesignData(design);
                }
                else if (dateTimeAdapter.DateTimeIncrements.Count > 0)
                {
                    refreshed = true;
                    dataScheme.RefreshDesignData(design);
                }
            }

            // False when no scheme matched or when every matching scheme uses a custom value
            // without increments.
            return refreshed;
        }



        /// <summary>
        /// Autosizes rich text entity and returns collection of reversible commands
        /// </summary>
        public static List<IHistoryItem> AutoSizeRichText(this LabelDesignFile labelDesign, int labelNumber, Guid entityId, List<ZoneItem> zones, IDictionary<string, IList<AutoFitData>> cache, Action<RichTextEntity> entityChanged = null)
        {
            // Holds undo items only for entities whose font size changed; an unchanged entity adds
            // nothing.
            var commands = new List<IHistoryItem>();

            // Searches every side, so the same entity id is handled wherever it appears for this
            // label number.
            foreach (Region region in labelDesign.UdfDesign.Regions)
            {
                LabelContent currentLabel = region.LabelContents.Find(labelNumber);
                if (currentLabel != null)
                {
                    // Entities that are missing or are not rich text are skipped silently.
                    var currentEntity = currentLabel.LabelEntities.FindLabelEntity(entityId) as RichTextEntity;

                    if (currentEntity != null)
                    {
                        // Clones taken before autosizing keep the old text, so the undo item can
                        // restore it after the entity has been mutated in place.
                        RichTextDocument value = currentEntity.Value.Clone();

                        // Captured so a position shift made by autosizing can be recorded as its
                        // own move item.
                        Point position = currentEntity.Position;

                        // The cache is shared by the caller across calls. The zones bound the
                        // space the text must fit into.
                        AutoFitResult sizeChanged = UdfObjectOperations.AutoSizeRichTextEntity(region, currentEntity, labelNumber, zones, cache);

                        // Only a font size change produces history; other autofit results change
                        // nothing that can be undone here.
                        if (sizeChanged.IsFontSizeChanged())
                        {
                            commands.Add(new ShapeTextChangedHistoryItem(currentEntity, value, currentEntity.Value.Clone(), labelNumber));

                            if (currentEntity.Position != position)
                            {
                                // The move item is added after the text item, so both changes are
                                // recorded together.
                                commands.Add(new MoveSelectionHistoryItem(new MovedEntity(currentEntity, position, currentEntity.Position), null));
                            }
                        }

                        // The callback fires for any result other than None, even one that added
                        // no history items.
                        if (sizeChanged != AutoFitResult.None && entityChanged != null)
                        {
                            entityChanged(currentEntity);
                        }
                    }
                }
            }

            return commands;
        }

        /// <summary>
        /// Gets all the data schemes actually used on the design with data bound entities.
        /// </summary>
        /// <param name="design">the design</param>
        /// <returns>all the data schemes</returns>
        public static IEnumerable<UdfDataScheme> GetAllDataSchemes(this Design design)
        {
            // ReturnsTrue passes every scheme through the filter.
            return design.GetDataSchemes(ReturnsTrue);
        }

        /// <summary>
        /// Repoints Excel-based schemes whose source file no longer exists to a file of the same
        /// name in labelFileLocation. For example, a missing source "old folder/parts.xlsx" with
        /// labelFileLocation "labels" becomes "labels/parts.xlsx", but only if that file exists.
        /// The scheme is left unchanged otherwise.
        /// </summary>
        public static void UpdateImportedFileLocation(this Design design, string labelFileLocation)
        {
            IEnumerable<UdfDataScheme> dataSchemes = design.GetDataSchemes(ReturnsTrue);

            foreach (UdfDataScheme scheme in dataSchemes)
            {
                if (scheme.DataAdapter != null)
                {
                    // Stays empty for adapter types other than the two Excel readers, which skips
                    // the relink below.
                    string schemeFileLocation = string.Empty;
                    // The two reader types store their path in differently named properties, so
                    // each is read and written separately.
                    if (scheme.DataAdapter is ExcelDataReaderAdapter)
                    {
                        schemeFileLocation = (scheme.DataAdapter as ExcelDataReaderAdapter).FileLocation;
                    }
                    else if (scheme.DataAdapter is AdvancedExcelDataReaderAdapter)
                    {
                        schemeFileLocation = (scheme.DataAdapter as AdvancedExcelDataReaderAdapter).DatabaseFile;
                    }

                    // Relinking is only tried when the stored path is set and no longer found on
                    // disk.
                    if (schemeFileLocation != string.Empty && !File.Exists(schemeFileLocation))
                    {
                        // Only the file name is kept; the old folder is replaced by the label's
                        // folder.
                        string newFileLocation = Path.Combine(labelFileLocation, Path.GetFileName(schemeFileLocation));
                        // If the file is not found there either, the stale path is kept as it is.
                        if (File.Exists(newFileLocation))
                        {
                            if (scheme.DataAdapter is ExcelDataReaderAdapter)
                            {
                                (scheme.DataAdapter as ExcelDataReaderAdapter).FileLocation = newFileLocation;
                            }
                            else if (scheme.DataAdapter is AdvancedExcelDataReaderAdapter)
                            {
                                (scheme.DataAdapter as AdvancedExcelDataReaderAdapter).DatabaseFile = newFileLocation;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Predicate used with GetDataSchemes to select all schemes.
        /// </summary>
        private static bool ReturnsTrue(UdfDataScheme scheme)
        {
            return true;
        }

        /// <summary>
        /// Ensures that autofit entites in the given label is sized according to the current autofit data
        /// </summary>
        /// <param name="labelDesign">the label that has the autofit entity</param>
        /// <param name="udfDataScheme">the data scheme which have the source data</param>
        /// <param name="labelNumbersToEnsure">the label numbers to refresh autofit</param>
        /// <returns>collection of the changes made to the label</returns>
        public static List<IHistoryItem> EnsureAutoFit(this LabelDesignFile labelDesign, UdfDataScheme udfDataScheme, int[] labelNumbersToEnsure)
        {
            // One cache shared by every AutoSizeRichText call below, so autofit data computed for
            // one entity can be reused for the rest.
            var cache = new Dictionary<string, IList<AutoFitData>>();

            // One zone item per part zone. A part with no zones gets a single item built from the
            // whole part, so autosizing always has an area to fit into.
            List<ZoneItem> zones = labelDesign.PartInfo.Zones
                .Select(zoneInfo => new ZoneItem(zoneInfo, labelDesign.PartInfo, false)).DefaultIfEmpty(new ZoneItem(labelDesign.PartInfo)).ToList();

            var commands = new List<IHistoryItem>();
            // Every requested label is checked on every side.
            foreach (int lblNbr in labelNumbersToEnsure)
            {
                foreach (Region region in labelDesign.UdfDesign.Regions)
                {
                    LabelContent currentLabel = region.LabelContents.Find(lblNbr);
                    if (currentLabel != null)
                    {
                        foreach (RichTextEntity textEntity in currentLabel.LabelEntities.GetNonContainerEntities<RichTextEntity>())
                        {
                            // Only rich text with AutoFit on and bound to the given scheme is
                            // resized; entities bound to other schemes are left alone.
                            if (textEntity.AutoFit)
                            {
                                IDataBoundEntity boundObject = textEntity as IDataBoundEntity;
                                if (boundObject != null && boundObject.DataSchemeId == udfDataScheme.SchemeId)
                                {
                                    // Autosizing by id searches all sides again for this label, so
                                    // the commands may include the same entity's changes on other
                                    // sides too.
                                    commands.AddRange(AutoSizeRichText(labelDesign, lblNbr, textEntity.ID, zones, cache));
                                }
                            }
                        }
                    }
                }
            }
            // Empty when no matching autofit entity exists for the given labels.
            return commands;
        }

        /// <summary>
        /// Determines whether the label is created using templates.
        /// </summary>
        public static bool IsTemplateBased(this LabelDesignFile labelDesign)
        {
            // The label counts as template-based as soon as one template side exists.
            return labelDesign.UdfDesign.TemplateRegions.Count > 0;
        }



        /// <summary>
        /// Copies template items onto labels startLabelNumber..endLabelNumber and returns what was
        /// created. Each result is a CreatedEntity; zone children also carry their zone id. The
        /// internal call always gets true, so labels that already have content are still filled.
        /// Clones already present by template id are skipped.
        /// </summary>
        public static IList<object> AddTemplateItems(this LabelDesignFile labelDesign, int startLabelNumber, int endLabelNumber, bool enshureTemplateItemExists = false)
        {
            // Filled by AddTemplateItemsInternal for every entity cloned from a template.
            var listCreatedTemplateItems = new List<object>();

            labelDesign.EnumTemplateItems(startLabelNumber, endLabelNumber,
                (region, templateRegion, labelNumber, templateLblNbr) =>
                AddTemplateItemsInternal(region, templateRegion, labelNumber, templateLblNbr, listCreatedTemplateItems, true));

            // Standard (non free-form) designs have their newly created line entities checked for
            // duplicates of lines already on the label.
            if (!labelDesign.AllowFreeFormText)
                DeleteDuplicateLines(listCreatedTemplateItems.OfType<CreatedEntity>().ToList());

            return listCreatedTemplateItems;
        }

        /// <summary>
        /// Delete duplicates for line's entites which exists on the standard label.
        /// </summary>
        private static void DeleteDuplicateLines(List<CreatedEntity> listCreatedTemplateItems)
        {
            // Grouped by side because the duplicate check works on one region at a time.
            foreach (IGrouping<Region, CreatedEntity> regionGroup in listCreatedTemplateItems.GroupBy(x => x.Region))
            {
                Region region = regionGroup.Key;
                IEnumerable<EntityBase> createdEntities = regionGroup.Select(x => x.LabelEntity);
                // Receives only the entities created in this pass, so lines that existed before
                // are the reference, not the target.
                LabelContentHelper.DeleteDuplicateLines(region, createdEntities);
            }
        }

        /// <summary>
        /// Enumerate all template items.
        /// </summary>
        public static void EnumTemplateItems(this LabelDesignFile labelDesign, int startLabelNumber, int endLabelNumber,
            EnumTemplateItemsAction action)
        {
            // Sides are paired by index: TemplateRegions[i] supplies the content for Regions[i].
            Design template = labelDesign.UdfDesign;
            // A design without either collection has nothing to expand.
            if (template.TemplateRegions == null || template.Regions == null)
                return;

            int templateRegionsCnt = template.TemplateRegions.Count();
            int regionsCnt = template.Regions.Count;

            // Nothing is enumerated when either collection is empty.
            if (templateRegionsCnt == 0 || regionsCnt == 0) return;

            // The loop is bounded by the template side count, so the template list decides how
            // many sides are handled.
            for (int regionIndex = 0; regionIndex < templateRegionsCnt; regionIndex++)
            {
                var region = template.Regions[regionIndex];
                var templateRegion = template.TemplateRegions[regionIndex];

                // A side without a template keeps its labels as they are.
                if (templateRegion == null)
                    continue;

                //The last PrintableLabel (excluding invisible labels)
                var printableLabels = templateRegion.LabelContents.LastPrintableLabelNbr + 1;
                // LastPrintableLabelNbr + 1 gives the template's cycle length; zero means there is
                // no printable template label, so the side is skipped.
                if (printableLabels == 0) continue;

                var start = startLabelNumber;
                var end = endLabelNumber;

                // With a multi-label template, the range is aligned to whole template cycles so
                // every label gets the template label at its own position in the cycle.
                if (printableLabels > 1)
                {
                    // For example, with a 3-label template and range 4..5: rest is 1, so the range
                    // shifts to 3..4.
                    int rest = startLabelNumber % printableLabels;

                    if (rest > 0)
                    {
                        start -= rest;
                        end -= rest;
                    }

                    // That shifted range has only 2 labels, fewer than the cycle of 3, so end
                    // becomes 3 + 3 - 1 = 5 and labels 3, 4 and 5 receive template labels 0, 1 and
                    // 2.
                    var quantityToPrint = end - start + 1;

                    if (printableLabels > quantityToPrint)
                    {
                        // Guarantees at least one full cycle is emitted even for a short range.
                        end = start + printableLabels - 1;
                    }
                }


                // Steps one cycle at a time; a cycle is emitted whenever its first label is within
                // end, so the last cycle can run past end.
                for (int startIndex = start; startIndex <= end; startIndex += printableLabels)
                {
                    // With a one-label template, each label in the range gets template label 0.
                    for (int tmplNr = 0; tmplNr < printableLabels; tmplNr++)
                    {
                        //Generate new label content indexes based on the template offsets
                        int labelNumber = tmplNr + startIndex;
                        //Invoke the specified lambdas with the source and new target label offsets
                        action(region, templateRegion, labelNumber, tmplNr);
                    }
                }
            }
        }


        /// <summary>
        /// Returns the content for contentIndex, which comes from CreateLabelContent. A standard
        /// design that has no zone containers on that label yet gets one container per part zone.
        /// </summary>
        public static LabelContent PrepareLabelContent(this LabelDesignFile labelDesign, Region region, int contentIndex)
        {
            LabelContent lblContent = region.LabelContents.CreateLabelContent(contentIndex);

            //We need prepare zones only for a standard design
            if (!labelDesign.AllowFreeFormText && !lblContent.LabelEntities.OfType<ZoneContainerEntity>().Any())
            {
                foreach (var zoneInfo in labelDesign.PartInfo.Zones)
                {
                    // The true argument lets the region create the container when it is missing.
                    region.GetZoneContainer(zoneInfo.Id, contentIndex, true);
                }
            }
            // For free-form designs, or labels that already have zones, the content is returned
            // without adding zones.
            return lblContent;
        }

        /// <summary>
        /// Copies vertical alignment, wiremark state and rotation from sourceZone to the same zone
        /// on every listed label of one side. Each step pushes its own history item for each label
        /// it changes.
        /// </summary>
        public static void ApplyZoneParametersFrom(this LabelDesignFile labelDesign, ZoneContainerEntity sourceZone,
            int sideIndex, int[] labelNumbers, Action<IHistoryItem> pushHistory)
        {
            // Validates once up front, so bad arguments are rejected before any property is
            // changed. Each apply method validates again because it can also be called alone.
            EnsureParameters(labelDesign, sourceZone, sideIndex, labelNumbers);

            labelDesign.ApplyVerticalAlignmentFrom(sourceZone, sideIndex, labelNumbers, pushHistory);
            labelDesign.ApplyWiremarkFrom(sourceZone, sideIndex, labelNumbers, pushHistory);
            labelDesign.ApplyRotationFrom(sourceZone, sideIndex, labelNumbers, pushHistory);
        }

        /// <summary>
        /// Sets the zone's vertical alignment on each listed label to match sourceZone. Labels that
        /// already match get no history item.
        /// </summary>
        public static void ApplyVerticalAlignmentFrom(this LabelDesignFile labelDesign, ZoneContainerEntity sourceZone,
            int sideIndex, int[] labelNumbers, Action<IHistoryItem> pushHistory)
        {
            EnsureParameters(labelDesign, sourceZone, sideIndex, labelNumbers);
            // sideIndex has been range-checked by EnsureParameters, so this index is within
            // Regions.
            Region region = labelDesign.UdfDesign.Regions[sideIndex];

            foreach (int labelNumber in labelNumbers)
            {
                // The zone is created on the label when it is missing, so every listed label ends
                // up with the source setting.
                ZoneContainerEntity zoneToApply = region.GetZoneContainer(sourceZone.ZoneId, labelNumber, true);
                if (zoneToApply.VerticalAlignment != sourceZone.VerticalAlignment)
                {
                    // The old value is saved before overwriting so the history item can undo the
                    // change.
                    VerticalAlignment oldValue = zoneToApply.VerticalAlignment;
                    zoneToApply.VerticalAlignment = sourceZone.VerticalAlignment;

                    pushHistory(new ChangeLineModeVerticalAlignmentHistoryItem(zoneToApply, oldValue, zoneToApply.VerticalAlignment));
                }
            }
        }

        /// <summary>
        /// Turns wiremark mode on or off for sourceZone's zone on each listed label, to match the
        /// source. Turning it on restarts wiremark lines after the last original text. Turning it
        /// off deletes those generated lines.
        /// </summary>
        public static void ApplyWiremarkFrom(this LabelDesignFile labelDesign, ZoneContainerEntity sourceZone,
            int sideIndex, int[] labelNumbers, Action<IHistoryItem> pushHistory)
        {
            EnsureParameters(labelDesign, sourceZone, sideIndex, labelNumbers);
            Region region = labelDesign.UdfDesign.Regions[sideIndex];

            foreach (int labelNumber in labelNumbers)
            {
                ZoneContainerEntity zoneToApply = region.GetZoneContainer(sourceZone.ZoneId, labelNumber, true);
                // Labels already in the source state are left alone, so no history is pushed for
                // them.
                if (zoneToApply.IsWiremarked != sourceZone.IsWiremarked)
                {
                    zoneToApply.IsWiremarked = sourceZone.IsWiremarked;

                    if (zoneToApply.IsWiremarked)
                    {
                        // Find the line number of the last original text, the wire mark lines follow it
                        if (zoneToApply.LabelEntities.Any())
                        {
                            // The highest line number holding non-empty text marks where original
                            // text ends. With no such line, DefaultIfEmpty makes it 0.
                            zoneToApply.LineNumberOfLastOriginalText = zoneToApply.LabelEntities.OfType<RichTextEntity>()
                                .Where(r => !string.IsNullOrEmpty(r.Value.Text))
                                .Select(r => r.LineNumber)
                                .DefaultIfEmpty().Max();
                        }
                        // The start item is pushed before the mode is restarted on the stack.
                        pushHistory(new StartWiremarkModeHistoryItem(region, labelNumber, zoneToApply.ZoneId, false));
                        IRichTextStack richTextStack = labelDesign.GetRichTextStack(region, zoneToApply.ZoneId, labelNumber);
                        // Stopping first clears any existing wiremark state, so starting again
                        // begins from the new last-original line.
                        richTextStack.StopWiremarkMode();
                        richTextStack.StartWiremarkMode(null);
                    }
                    else
                    {
                        // Everything below the last original line counts as wiremark output and is
                        // removed. ToList takes a snapshot, because removing entities while
                        // iterating the zone collection would change it.
                        zoneToApply.LabelEntities.OfType<RichTextEntity>()
                            .Where(r => r.LineNumber > zoneToApply.LineNumberOfLastOriginalText).ToList()
                            .ForEach(r => region.RemoveLabelEntity(r, labelNumber, zoneToApply.ZoneId, true));

                        // Pushed after the lines are removed.
                        pushHistory(new StopWiremarkModeHistoryItem(region, labelNumber, zoneToApply.ZoneId, false));
                    }
                }
            }
        }

        /// <summary>
        /// Sets the zone's rotation on each listed label to match sourceZone, with one history item
        /// per label actually changed.
        /// </summary>
        public static void ApplyRotationFrom(this LabelDesignFile labelDesign, ZoneContainerEntity sourceZone,
            int sideIndex, int[] labelNumbers, Action<IHistoryItem> pushHistory)
        {
            EnsureParameters(labelDesign, sourceZone, sideIndex, labelNumbers);
            Region region = labelDesign.UdfDesign.Regions[sideIndex];

            foreach (int labelNumber in labelNumbers)
            {
                // Check existing zone and apply changes
                ZoneContainerEntity zoneToApply = region.GetZoneContainer(sourceZone.ZoneId, labelNumber, true);
                // Compared exactly as doubles, so any difference at all counts as a change.
                if (zoneToApply.Rotation != sourceZone.Rotation)
                {
                    double oldValue = zoneToApply.Rotation;
                    zoneToApply.Rotation = sourceZone.Rotation;

                    pushHistory(new RotatedGroupHistoryItem(zoneToApply, oldValue, zoneToApply.Rotation));
                }
            }
        }



        /// <summary>
        /// Reads the "UseAutoRepeatLength" header entry. Only a value bool.TryParse accepts as
        /// true, such as "True" or "true", gives true. A missing, unparsable or false value gives
        /// false.
        /// </summary>
        public static bool IsAutoRepeatLength(this LabelDesignFile design)
        {
            ExceptionHelper.EnsureArgumentNotNull(design, "design");

            string autoRepeatLength;
            bool outValue;
            return design.HeaderData.TryGetValue("UseAutoRepeatLength", out autoRepeatLength) &&
                   bool.TryParse(autoRepeatLength, out outValue) &&
                   outValue;
        }

        /// <summary>
        /// True only when auto repeat length is on and the part prints vertically.
        /// </summary>
        public static bool IsVerticalAutoRepeatLength(this LabelDesignFile design)
        {
            ExceptionHelper.EnsureArgumentNotNull(design, "design");

            return design.IsAutoRepeatLength()
                   && design.PartInfo.OutputOrientation == LabelOutputOrientation.Vertical;
        }

        /// <summary>
        /// True only when auto repeat length is on and the part prints horizontally.
        /// </summary>
        public static bool IsHorizontalAutoRepeatLength(this LabelDesignFile design)
        {
            ExceptionHelper.EnsureArgumentNotNull(design, "design");
            return design.IsAutoRepeatLength()
                   && design.PartInfo.OutputOrientation == LabelOutputOrientation.Horizontal;
        }

        /// <summary>
        /// Shorthand for the overload with minLineNumber -1.
        /// </summary>
        public static void CheckAutoRepeatLengthForLabels(this LabelDesignFile design,
            int[] labelNumbers,
            UdfFont defaultFont, Action<IHistoryItem> pushHistory)
        {
            // -1 is passed as minLineNumber; its meaning is decided by
            // CheckSizeFitToLineModeContent.
            design.CheckAutoRepeatLengthForLabels(labelNumbers, -1, defaultFont, pushHistory);
        }

        /// <summary>
        /// When the design uses auto repeat length, runs the line-mode size check on each listed
        /// label. When it does not, nothing happens. A null design or label list throws even then.
        /// </summary>
        public static void CheckAutoRepeatLengthForLabels(this LabelDesignFile design,
            int[] labelNumbers, int minLineNumber,
            UdfFont defaultFont, Action<IHistoryItem> pushHistory)
        {
            ExceptionHelper.EnsureArgumentNotNull(design, "design");
            ExceptionHelper.EnsureArgumentNotNull(labelNumbers, "labelNumbers");

            // Designs without auto repeat length skip every label.
            if (design.IsAutoRepeatLength())
            {
                foreach (int labelNumber in labelNumbers)
                {
                    design.CheckSizeFitToLineModeContent(minLineNumber, labelNumber,
                        defaultFont, pushHistory);
                }
            }
        }

        /// <summary>
        /// Shared argument check for the zone apply methods. It throws ArgumentException when the
        /// side index is outside Regions. It also throws when the part defines zones and none has
        /// sourceZone's id. A part with no zones accepts any zone id.
        /// </summary>
        private static void EnsureParameters([ExceptionHelper.ValidatedNotNull] this LabelDesignFile labelDesign,
            [ExceptionHelper.ValidatedNotNull] ZoneContainerEntity sourceZone, int sideIndex,
            [ExceptionHelper.ValidatedNotNull] int[] labelNumbers)
        {
            ExceptionHelper.EnsureArgumentNotNull(labelDesign, "labelDesign");
            ExceptionHelper.EnsureArgumentNotNull(sourceZone, "sourceZone");
            ExceptionHelper.EnsureArgumentNotNull(labelNumbers, "labelNumbers");

            // Valid indexes run from 0 to Regions.Count - 1; 0 is accepted.
            if (sideIndex < 0 || sideIndex >= labelDesign.UdfDesign.Regions.Count)
            {
                throw new ArgumentException("The side index should be greater than zero and less than sides count.", nameof(sideIndex));
            }

            // When the part defines no zones, any zone id is accepted.
            if (labelDesign.PartInfo.Zones.Any() && !labelDesign.PartInfo.Zones.Any(z => z.Id == sourceZone.ZoneId))
            {
                throw new ArgumentException("The specified source zone properties can't be applied.", nameof(sourceZone));
            }
        }

        /// <summary>
        /// Clones one template label's content onto one target label of a side. Zone containers are
        /// handled apart, so their children land inside a matching zone. Each clone records its
        /// template's id in TemplateObjectId. A clone whose id is already present is not added
        /// again, so calling this twice for one label adds nothing new.
        /// </summary>
        private static void AddTemplateItemsInternal(Region region, Region templateRegion, int labelNumber, int templateLblNbr, List<object> listCreatedTemplateItems, bool enshureTemplateItemExists = false)
        {
            LabelContent labelContent = region.LabelContents.Find(labelNumber);
            // When enshureTemplateItemExists is false, a label that already has non-container
            // entities is left untouched.
            if (!enshureTemplateItemExists && labelContent != null && labelContent.LabelEntities.GetNonContainerEntities().Any())
                return;

            //Generate the label content using the template regions based on the label to generate
            var templateContent = templateRegion.LabelContents.Find(templateLblNbr);
            // A missing template label still leaves an empty content on the target label, through
            // the else branch.
            if (templateContent != null)
            {
                //For each LabelEntity that is defined
                foreach (var labelEntity in templateContent.LabelEntities)
                {
                    //If it is zone, we should create the zone manually and fill the children with the template items
                    var templateZoneEntity = labelEntity as ZoneContainerEntity;
                    // The template's zone container is not cloned whole; an empty copy is made and
                    // its children are added one by one.
                    if (templateZoneEntity != null)
                    {
                        // Makes sure the target content exists before it is searched; the returned
                        // content is kept for the label-length copy below.
                        labelContent = region.LabelContents.CreateLabelContent(labelNumber);

                        var zoneEntity = region.LabelContents.Find(labelNumber).LabelEntities
                            .OfType<ZoneContainerEntity>()
                            .FirstOrDefault(x => x.ZoneId == templateZoneEntity.ZoneId);
                        // The first pass creates the zone. Later passes reuse the existing zone
                        // with the same zone id.
                        if (zoneEntity == null)
                        {
                            // Copied without children so the children can be added individually
                            // and checked for duplicates.
                            zoneEntity = templateZoneEntity.CreateCopyWithoutEntities();
                            zoneEntity.ParentRegion = region;
                            // Links the copy back to its template zone.
                            zoneEntity.TemplateObjectId = templateZoneEntity.ID;
                            zoneEntity.IsTemplate = true;
                            region.AddLabelEntity(zoneEntity, labelNumber, labelNumber);
                        }


                        foreach (var childEntity in templateZoneEntity.LabelEntities)
                        {
                            // A child whose template id is already in the zone was created by an
                            // earlier pass and is skipped.
                            if (zoneEntity.LabelEntities
                                .Where(x => x.TemplateObjectId == childEntity.ID).Any())
                            {
                                continue;
                            }

                            var richTextEntity = childEntity as RichTextEntity;
                            // In a wiremarked template zone, lines after the last original text
                            // are wiremark output and are not copied; only original lines are
                            // cloned.
                            if (richTextEntity != null &&
                                templateZoneEntity.IsWiremarked &&
                                richTextEntity.LineNumber
                                    > templateZoneEntity.LineNumberOfLastOriginalText)
                            {
                                continue;
                            }

                            var clonedZoneEntity = childEntity.Clone();

                            clonedZoneEntity.ParentRegion = region;
                            clonedZoneEntity.TemplateObjectId = childEntity.ID;
                            clonedZoneEntity.IsTemplate = true;

                            // Added into the zone by zone id rather than at label level.
                            region.AddLabelEntity(clonedZoneEntity, labelNumber, templateZoneEntity.ZoneId);

                            // Only zone children are recorded as created; the zone container
                            // itself is not.
                            listCreatedTemplateItems.Add(new CreatedEntity(region, clonedZoneEntity, labelNumber,
                                        templateZoneEntity.ZoneId));


                        }

                        // The label keeps its own length override and only takes the template's
                        // when it has none.
                        if (!labelContent.OverrideLabelLength.HasValue)
                        {
                            labelContent.OverrideLabelLength = templateContent.OverrideLabelLength;
                        }

                        // The zone container itself is not cloned again by the general path below.
                        continue;
                    }



                    // labelContent may still be null here when the label had no content; the
                    // duplicate check is skipped then.
                    if (labelContent != null && labelContent.LabelEntities
                            .Where(x => x.TemplateObjectId == labelEntity.ID).Any())
                    {
                        continue;
                    }

                    //Clone the template items to the region
                    var clonedEntity = labelEntity.Clone();
                    clonedEntity.ParentRegion = region;
                    clonedEntity.TemplateObjectId = labelEntity.ID;
                    clonedEntity.IsTemplate = true;
                    // AddLabelEntity is expected to create the content if needed, since it is
                    // looked up straight after.
                    region.AddLabelEntity(clonedEntity, labelNumber, labelNumber);

                    var content = region.LabelContents.Find(labelNumber);
                    // As with zones, an existing length override wins over the template's.
                    if (!content.OverrideLabelLength.HasValue)
                    {
                        content.OverrideLabelLength = templateContent.OverrideLabelLength;
                    }

                    listCreatedTemplateItems.Add(new CreatedEntity(region, clonedEntity, labelNumber));
                }
            }
            else
            {
                //Ensure at least one content is generated
                region.LabelContents.CreateLabelContent(labelNumber);
            }
        }

        #endregion

        /// <summary>
        /// Refreshes the labels data using the DataPlacement and the DataAdapter in the design
        /// </summary>
        public static List<string> RefreshData(this LabelDesignFile labelDesignFile, Func<UdfDataScheme, bool> schemePredicate, Action<IHistoryItem> historyAction,
                                               string currentDataSchemeFile, out List<string> failedDatasources, bool isOpening = false, bool isLayoutAcrossTerminalStripZones = false,
                                               bool isKeepingCurrentLabelQuantity = false, bool isLayoutAcrossStandardPartZones = false)
        {


            // Names of the sources (file path or database name) that refreshed without error.
            // Matching ignores case, and each name is listed once.
            var processedSchemes = new List<string>();
            // Sources whose refresh threw, collected the same way as processedSchemes.
            failedDatasources = new List<string>();
            // Schemes are processed in creation order, so earlier schemes are applied before later
            // ones that may overlap them.
            List<UdfDataScheme> udfDataSchemes = labelDesignFile.UdfDesign.GetDataSchemes(schemePredicate)
                                                                .OrderBy(x => x.CreationDate).ToList();
            // Each scheme is refreshed in its own try block, so one failing source does not stop
            // the others.
            foreach (UdfDataScheme dataScheme in udfDataSchemes)
            {
                //skip schemes that don't use the data file being imported
                if (!string.IsNullOrEmpty(currentDataSchemeFile))
                {
                    // With a file filter, only database-style adapters pointing at exactly that
                    // file path are refreshed; the comparison is case-sensitive.
                    var currentDataSchema = dataScheme.DataAdapter as DatabaseAdapterBase;
                    if (currentDataSchema == null || currentDataSchema.DatabaseFile != currentDataSchemeFile)
                    {
                        continue;
                    }
                }

                // Stays null for adapters not derived from DatabaseAdapterBase, and that null is
                // what gets recorded as the source.
                string currentSource = null;
                // A scheme is only refreshed if some entity on the front, the back, the first
                // template side or, when there are several, the last template side is bound to it.
                bool isDesignFrontDataSchemeExist = labelDesignFile.UdfDesign.FirstSide.LabelEntities.GetNonContainerEntities<IDataBoundEntity>()?.Any(x => x.DataSchemeId == dataScheme.SchemeId) == true;
                bool isDesignBackDataSchemeExist = labelDesignFile.UdfDesign?.SecondSide?.LabelEntities.GetNonContainerEntities<IDataBoundEntity>()?.Any(x => x.DataSchemeId == dataScheme.SchemeId) == true;
                bool isDesignTemplateFrontDataSchemeExist = labelDesignFile.UdfDesign?.TemplateRegions?.FirstOrDefault()?.LabelEntities.GetNonContainerEntities<IDataBoundEntity>()?.Any(x => x.DataSchemeId == dataScheme.SchemeId) == true;

                bool isDesignTemplateBackDataSchemeExist = false;
                // The last template side is only checked when there are at least two; with one, it
                // would be the first template side checked again.
                if (labelDesignFile.UdfDesign.TemplateRegions.Count > 1)
                {
                    isDesignTemplateBackDataSchemeExist = labelDesignFile.UdfDesign.TemplateRegions.LastOrDefault()?.LabelEntities.GetNonContainerEntities<IDataBoundEntity>()?.Any(x => x.DataSchemeId == dataScheme.SchemeId) == true;
                }

                if (isDesignFrontDataSchemeExist ||
                    isDesignBackDataSchemeExist ||
                    isDesignTemplateFrontDataSchemeExist ||
                    isDesignTemplateBackDataSchemeExist)
                {
                    // Older generic Excel adapters are replaced by reader adapters, chosen by the
                    // editor that created the scheme; other EditorId values keep the old adapter.
                    if (dataScheme.DataAdapter is ExcelAdapter)
                    {
                        if (dataScheme.EditorId == "AdvancedImport")
                        {
                            // The advanced reader takes over the file, delimiters, header flag,
                            // query and connection string.
                            var adapter = new AdvancedExcelDataReaderAdapter();
                            var adapterToConvert = (ExcelAdapter)dataScheme.DataAdapter;
                            adapter.DatabaseFile = adapterToConvert.DatabaseFile;
                            adapter.Delimiters = adapterToConvert.Delimiters;
                            adapter.IsFirstRowHeader = adapterToConvert.IsFirstRowHeader;
                            adapter.Query = adapterToConvert.Query;
                            adapter.ConnectionString = adapterToConvert.ConnectionString;
                            dataScheme.DataAdapter = adapter;
                        }
                        else if (dataScheme.EditorId == "ExcelImport")
                        {
                            // The plain reader needs only the file location and the header-row
                            // flag.
                            var adapter = new ExcelDataReaderAdapter();
                            var adapterToConvert = (ExcelAdapter)dataScheme.DataAdapter;
                            adapter.FileLocation = adapterToConvert.DatabaseFile;
                            adapter.FirstRowIsColumnHeader = adapterToConvert.IsFirstRowHeader;
                            dataScheme.DataAdapter = adapter;
                        }
                    }

                    // Check if there is dynamic graphic in design
                    if (IsGraphicEntityPresent(labelDesignFile.UdfDesign, dataScheme.SchemeId, out ImageEntity imageEntity))
                    {
                        // Schemes that drive a dynamic image get the graphic layout manager; all
                        // others get drag-and-drop layout.
                        var dynamicGraphicLayoutManager = new DynamicGraphicLayoutManager();

                        // A shared image folder is only set when the property exists and is not
                        // blank.
                        if (dataScheme.DynamicProperties.ContainsStringPropertyKey("DynamicGraphicSharedLocation"))
                        {
                            string dynamicGraphicFlp = dataScheme.DynamicProperties.GetStringProperty("DynamicGraphicSharedLocation");

                            if (!string.IsNullOrWhiteSpace(dynamicGraphicFlp))
                            {
                                dynamicGraphicLayoutManager.SharedFileLocation = dynamicGraphicFlp;
                            }
                        }

                        dataScheme.LayoutManager = dynamicGraphicLayoutManager;

                        if (imageEntity != null)
                        {
                            // A clone of the first matching image is the prototype for new image
                            // entities, so later edits to the design image do not change it.
                            dataScheme.LayoutManager.SetDefaultEntityProtoType(imageEntity.Clone());
                        }
                    }
                    else
                    {
                        dataScheme.LayoutManager = new DragDropLayoutManager();
                    }

                    if (dataScheme.DataAdapter is DatabaseAdapterBase)
                    {
                        var adapter = (DatabaseAdapterBase)dataScheme.DataAdapter;
                        // A file-based adapter is named by its file. Otherwise the database name
                        // is taken from the connection string.
                        if (!string.IsNullOrEmpty(adapter.DatabaseFile))
                        {
                            currentSource = adapter.DatabaseFile;
                        }
                        else
                        {
                            string currentDatabaseName = SqlAdapter.ExtractDbNameFromConnectionStr(adapter.ConnectionString);
                            currentSource = currentDatabaseName;
                        }
                    }

                    try
                    {
                        // Multi-scheme adapters first bring their inner schemes up to date with
                        // the design.
                        if (dataScheme.DataAdapter.TypeId == DataBindingConstants.MultiSchemeAdapterTypeId)
                        {
                            dataScheme.UpdateSchemesToLatestVersionInMultiSchemeAdapter(labelDesignFile?.UdfDesign);
                        }

                        dataScheme.RefreshData();
                        // Computed before the adapter-specific branches; only the general else
                        // branch uses it.
                        int[] affectedLabels = dataScheme.BuildListOfAffectedLabelNumbers(labelDesignFile.UdfDesign.FirstSide.PageProperties.ColumnsPerSheet);

                        // Column formats are captured from the current entities before Apply lays
                        // the data out again.
                        dataScheme.PreserveColumnFormat(labelDesignFile.UdfDesign);

                        int[] labelNumbersToEnsure;

                        // Date/time data is refreshed across the whole design. The barcode fit
                        // must run after the barcode entities hold their new values.
                        if (dataScheme.DataAdapter is DateTimeDataAdapter)
                        {
                            labelDesignFile.UdfDesign.RefreshDateTimeData(isOpening);
                            labelDesignFile.UdfDesign.RefreshBarcodeFitToFrameBounds(); //RefreshBarcodeFitFromBounds must be called after the entities of type barcode is refreshed
                        }
                        else if (dataScheme.DataAdapter is MultiSchemeAdapter multiSchemeAdapter && dataScheme.EditorId == ApplicationConstants.COMBINE_FIELDS_TOOL)
                        {
                            // First refresh data in each scheme that's in combined fields adapter to make sures the data we use to combine all fields to be the latest/synced
                            if (multiSchemeAdapter.Schemes.Any())
                            {
                                foreach (UdfDataScheme scheme in multiSchemeAdapter.Schemes)
                                {
                                    scheme.RefreshData();
                                }
                            }

                            // Now generate the combine fields result by internalized data
                            multiSchemeAdapter.RefreshCombinedFieldsData();

                            dataScheme.RefreshDesignData(labelDesignFile.UdfDesign, isLayoutAcrossTerminalStripZones);
                            // Template files only refresh design data for combined fields;
                            // standard files also apply the result to their labels.
                            if (!labelDesignFile.IsTemplate)
                            {
                                // Rebuilt after the refresh, so the label list reflects the
                                // combined output.
                                int[] affectedLabelsForStandard = dataScheme.BuildListOfAffectedLabelNumbers(labelDesignFile.UdfDesign.FirstSide.PageProperties.ColumnsPerSheet);
                                BarcodeHumanReadableEntitiesHelper.SetupPrototypeOnBarcodeWithHumanReadableEntities(dataScheme, labelDesignFile.UdfDesign, isLayoutAcrossTerminalStripZones);
                                dataScheme.Apply(labelDesignFile, affectedLabelsForStandard, historyAction, out labelNumbersToEnsure);
                            }
                        }
                        else
                        {
                            // General path: refresh the bound design data, set up barcode
                            // prototypes with human-readable text, then lay the rows out on the
                            // affected labels.
                            dataScheme.RefreshDesignData(labelDesignFile.UdfDesign, isLayoutAcrossTerminalStripZones);
                            BarcodeHumanReadableEntitiesHelper.SetupPrototypeOnBarcodeWithHumanReadableEntities(dataScheme, labelDesignFile.UdfDesign, isLayoutAcrossTerminalStripZones);
                            dataScheme.Apply(labelDesignFile, affectedLabels, historyAction, out labelNumbersToEnsure);
                        }

                        // A source is listed once, however many schemes read it.
                        if (!processedSchemes.Any(x => string.Compare(x, currentSource, StringComparison.InvariantCultureIgnoreCase) == 0))
                        {
                            processedSchemes.Add(currentSource);
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception from this scheme is caught here and recorded as a failed
                        // source, so the remaining schemes are still refreshed.
                        if (!failedDatasources.Any(x => string.Compare(x, currentSource, StringComparison.InvariantCultureIgnoreCase) == 0))
                        {
                            failedDatasources.Add(currentSource);
                        }
                    }
                }
            }

            // Applying data can add entities, so each side is re-sorted by z-order before counters
            // run.
            foreach (Region side in labelDesignFile.UdfDesign.Regions)
            {
                side.SortByZOrder();
            }

            //refresh embedded counters in front or back sized, then in templates sides
            bool isCounterZplRollkitScheme = CounterPrintingHelper.IsDesignCountainsACounterScheme(labelDesignFile.UdfDesign, true);

            // The true argument is passed to the counter check on the design.
            if (isCounterZplRollkitScheme)
            {
                // Empty label content generation is turned off while counters run, then turned
                // back on; it stays off if RefreshCounterData throws.
                labelDesignFile.UdfDesign.SetGenerateEmptyLabelContentsOnAllRegions(false);
                labelDesignFile.RefreshCounterData(historyAction, isLayoutAcrossTerminalStripZones, isOpening, out int[] labelsWithRemovedEntities);
                labelDesignFile.UdfDesign.SetGenerateEmptyLabelContentsOnAllRegions(true);

                // "Counter" is added whenever counters were refreshed, with no duplicate check.
                processedSchemes.Add("Counter");
            }

            // The failures are reported through failedDatasources; this list holds only the
            // successes.
            return processedSchemes;
        }

        /// <summary>
        /// Stores, for each column format of the scheme, the bounds and properties of the entity
        /// currently showing that format. Later refreshes can then recreate entities with the same
        /// look. Template sides are included when present.
        /// </summary>
        public static void PreserveColumnFormat(this UdfDataScheme dataScheme, Design design)
        {
            IEnumerable<Region> tempRegions = design.TemplateRegions == null ? design.Regions : design.Regions.Concat(design.TemplateRegions);
            foreach (Region region in tempRegions)
            {
                foreach (DataSourceColumnMetadata metaData in dataScheme.Columns)
                {
                    foreach (ColumnFormat format in metaData.ColumnFormats)
                    {
                        // Links the format back to its column, so GetEntityBase can find the
                        // column name and format index.
                        format.Column = metaData;

                        EntityBase entityProto = GetEntityBase(dataScheme, region, format);
                        // A region with no matching entity leaves the format as it was. When
                        // several regions match, the last one scanned wins.
                        if (entityProto != null)
                        {
                            // Bounds are built from the entity's position and size.
                            format.EntityBounds = new Rect(entityProto.Position, new Size(entityProto.Width, entityProto.Height));
                            // A fresh storage is made each time, so no properties carry over from
                            // a previous capture.
                            format.DefaultProperties = new PropertiesStorage();
                            format.DefaultProperties.LoadFrom(entityProto);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the entity that shows a given column format on a region. The label is
        /// StartLabelNumber plus the format's label offset, plus a row offset in row mode. The
        /// entity must be bound to this scheme's column and format index.
        /// </summary>
        private static EntityBase GetEntityBase(UdfDataScheme scheme, Region region, ColumnFormat columnFormat)
        {
            int offsetRow = 0;
            if (scheme.DataPlacement.RowMode)
            {
                // In row mode, the start label's position within its row shifts the label number.
                // For example, with 3 labels per row and start label 4, offsetRow is 4 % 3 = 1.
                int labelsPerRow = region.PageProperties.HorizontalQty;
                offsetRow = (scheme.DataPlacement.StartLabelNumber % labelsPerRow) - (0 % labelsPerRow);  // offsetRow exists because labellength is set to fit on one row, it's a compensation            
            }

            var columns = scheme.TableToUse.Columns;
            // Columns are matched by name, so columnIndex is -1 when the format's column is no
            // longer in the table, and then no entity can match.
            DataSourceColumnMetadata column = columns.FirstOrDefault(c => c.Name == columnFormat.Column.Name);
            int columnIndex = columns.IndexOf(column);
            // Continuing the example: a format offset of 2 gives label 4 + 2 + 1 = 7.
            int labelNumber = scheme.DataPlacement.StartLabelNumber + columnFormat.LabelNumberOffset + offsetRow;

            // The position of this format among its column's formats, used to tell apart several
            // entities bound to the same column.
            int columnFormatIndex = columnFormat.Column.ColumnFormats.ToList().IndexOf(columnFormat);

            return (EntityBase)region.LabelContents.CreateLabelContent(labelNumber)
                                     .LabelEntities.GetNonContainerEntities()
                                     .OfType<IDataBoundEntity>()
                                     .FirstOrDefault(e =>
                                     {
                                         // Scheme id, column index and format index must all
                                         // match.
                                         if (e.IsDataBound && e.DataSchemeId.Equals(scheme.SchemeId) &&
                                             e.DataColumn == columnIndex)
                                         {
                                             // If multiple format exists for the same entity use the column format index to find the exact  format which applies for the given entity
                                             return e.ColumnFormatIndex == columnFormatIndex;

                                         }
                                         // Entities bound to other schemes or columns are never
                                         // returned.
                                         return false;
                                     });

        }

        private static double GetMaximumLengthSupportedValue(Dictionary<string, string> labelDesignHeader)
        {
            double maximumLength = 0;
            if (labelDesignHeader.ContainsKey(MAXIMUM_LENGTH_SUPPORTED_KEY))
            {
                maximumLength = Convert.ToDouble(labelDesignHeader[MAXIMUM_LENGTH_SUPPORTED_KEY]);
            }
            return maximumLength;
        }

        /// <summary>
        /// Finds the first image entity on any side that has one of two fixed shape types and is
        /// bound to SchemeId. Sides are searched in order, then entities in order. Returns false
        /// with a null image when none matches or the design is null.
        /// </summary>
        private static bool IsGraphicEntityPresent(Design UdfDesign, Guid SchemeId, out ImageEntity firstImageEntity)
        {
            if (UdfDesign != null)
            {
                foreach (Region region in UdfDesign.Regions)
                {
                    foreach (EntityBase entity in region.LabelEntities)
                    {
                        var imageEntity = entity as ImageEntity;
                        if (imageEntity != null)
                        {
                            // Only image entities with these two shape type ids count here; every
                            // other image is skipped.
                            if (entity.ShapeTypeId == Guid.Parse("006A4243-C44E-47D3-86E4-690ADD99A87E") || entity.ShapeTypeId == Guid.Parse("A01C2EE7-92DC-4E37-B440-D677516414B1"))
                            {
                                if (imageEntity.DataSchemeId == SchemeId)
                                {
                                    firstImageEntity = imageEntity;
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // The out value is cleared on every path that finds no image.
            firstImageEntity = null;
            return false;
        }

        /// <summary>
        /// For each label number, estimates the label length needed to fit its content. The sum of
        /// the smallest leading edge and the largest trailing edge of its entities is clamped to
        /// the preview's minimum and maximum length. The largest value over all sides is kept.
        /// Values are in inches.
        /// </summary>
        public static Dictionary<int, double> CalculateAllAutosizePositions(this Design design, LabelPartInfo PartInfo)
        {
            Dictionary<int, double> LabelPositionsList = new Dictionary<int, double>();
            foreach (Region r in design.Regions)
            {
                foreach (LabelContent lc in r.LabelContents)
                {
                    // Supplies the minimum and maximum label length and the output orientation for
                    // this content.
                    LabelPreview.PrintLabelPreview previewData = new LabelPreview.PrintLabelPreview(lc, r, PartInfo);
                    if (!LabelPositionsList.ContainsKey(lc.LabelNumber))
                    {
                        // Every label number gets an entry, starting at 0; it stays 0 if no length
                        // can be computed.
                        LabelPositionsList.Add(lc.LabelNumber, 0);
                    }

                    double position_negative = 0;
                    // Starts at infinity so the first entity always becomes the smallest leading
                    // edge.
                    double position_end = double.PositiveInfinity;
                    double position_end_stripmodel;
                    foreach (EntityBase entity in lc.LabelEntities)
                    {
                        // Bounds come from the entity's renderer. If calculating them throws, the
                        // plain position and size are used instead.
                        IRenderer renderer = RendererFactory.GetRenderer(entity.TypeId);
                        Rect rect;

                        try
                        {
                            rect = renderer.CalculateBounds(entity, true);
                        }
                        catch (Exception)
                        {
                            rect = new Rect(entity.Position.X, entity.Position.Y, entity.Width, entity.Height);
                        }

                        Rect boundingRect = rect.DotsToInches();
                        bool isHorizontal = previewData.PartInfo.OutputOrientation == LabelOutputOrientation.Horizontal;
                        // In a horizontal layout the label runs along X, so the left edge and
                        // width are used; otherwise the top edge and height.
                        double top = isHorizontal ? boundingRect.Left : boundingRect.Top;
                        double boundingTop = isHorizontal ? boundingRect.Width : boundingRect.Height;

                        // Tracks the smallest leading edge.
                        if (top < position_end)
                        {
                            position_end = top;
                        }

                        // Tracks the largest trailing edge.
                        if (top + boundingTop > position_negative)
                        {
                            position_negative = top + boundingTop;
                        }
                    }
                    // Entities sticking out before the label start do not reduce the length.
                    if (position_end < 0)
                    {
                        position_end = 0;
                    }

                    // For example, entities spanning 0.2 to 1.0 and 0.5 to 1.4 give 0.2 + 1.4 =
                    // 1.6.
                    position_end_stripmodel = position_end + position_negative;

                    // A minimum of 2 would raise that 1.6 to 2; a zero or negative minimum means
                    // no minimum.
                    if (previewData.MinLabelLength > 0 && position_end_stripmodel < previewData.MinLabelLength)
                    {
                        position_end_stripmodel = previewData.MinLabelLength;
                    }

                    // A content with no entities stays at infinity, which no clamp replaces, so it
                    // is not stored below.
                    if (previewData.MaxLabelLength > 0 && position_end_stripmodel > previewData.MaxLabelLength && !double.IsInfinity(position_end_stripmodel))
                    {
                        position_end_stripmodel = previewData.MaxLabelLength;
                    }

                    // Only a finite value larger than what another side produced replaces the
                    // stored one.
                    if (!double.IsInfinity(position_end_stripmodel) && LabelPositionsList[lc.LabelNumber] < position_end_stripmodel)
                    {
                        LabelPositionsList[lc.LabelNumber] = position_end_stripmodel;
                    }
                }
            }
            return LabelPositionsList;
        }

        #region Clone Label methods and helpers

        /// <summary>
        /// Inserts a new label at labelNumberToInsert on every side, then copies the source label's
        /// entities and wiremark settings into it. The defaultProperties argument is not read.
        /// </summary>
        public static void CloneLabel(this Design design, int labelNumber, int labelNumberToInsert, DefaultProperties defaultProperties)
        {
            // The insert is done on all sides before any copying, so label numbers stay aligned
            // across sides while entities are added.
            foreach (Region region in design.Regions)
            {
                region.InsertLabel(labelNumberToInsert);
            }
            foreach (Region region in design.Regions)
            {
                var labelContentBase = region.LabelContents.Find(labelNumber);
                if (labelContentBase == null)
                {
                    continue;
                }
                // Kept for the wiremark pass after the entities are copied.
                var zoneContainerParents = labelContentBase.LabelEntities.OfType<ZoneContainerEntity>();
                foreach (EntityBase entityBase in labelContentBase.LabelEntities.GetNonContainerEntities())
                {
                    // An entity inside a zone is added to the same zone on the new label; other
                    // entities go to label level.
                    var zoneContainerId = region.LabelContents.FindZoneIdByLabelEntity(entityBase);
                    if (!zoneContainerId.HasValue)
                    {
                        // Entities are cloned, so the two labels do not share entity objects.
                        region.AddLabelEntity(entityBase.Clone(), labelNumberToInsert);
                    }
                    else
                    {
                        region.AddLabelEntity(entityBase.Clone(), labelNumberToInsert, zoneContainerId.Value);
                    }
                }
                foreach (ZoneContainerEntity zoneContainerEntity in zoneContainerParents)
                {
                    // Only wiremarked zones need their mode and last-original line carried over;
                    // other zones keep the defaults of the new label.
                    if (zoneContainerEntity.IsWiremarked)
                    {
                        // This reads the zone at labelNumberToInsert, the newly inserted label
                        // that the entities were just copied into.
                        var zone = region.GetZoneContainer(zoneContainerEntity.ZoneId, labelNumberToInsert, true);
                        zone.IsWiremarked = true;
                        zone.LineNumberOfLastOriginalText = zoneContainerEntity.LineNumberOfLastOriginalText;
                    }
                }
            }
        }

        #endregion

        #region Design

        /// <summary>
        /// True as soon as any side reports cut entities. Throws ArgumentNullException for a null
        /// design, and returns false when Regions is null.
        /// </summary>
        public static bool HasAnyCutEntities(this Design design)
        {
            if (design == null)
            {
                throw new ArgumentNullException("design");
            }
            if (design.Regions != null)
            {
                foreach (Region r in design.Regions)
                {
                    if (r.ContainsCutEntities())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Checks the names of placeholder and pick-list entities on all sides. Returns true for
        /// the first one with an empty name or a name shared with another. lastMatchingEntity is
        /// set to that entity, or null when the result is false. Wiremark-generated rich text is
        /// ignored, and names are compared case-sensitively.
        /// </summary>
        public static bool AreEntityNamesDuplicatedOrEmpty(this Design design, out EntityBase lastMatchingEntity)
        {
            lastMatchingEntity = null;

            var labelEntities = new List<EntityBase>();

            foreach (Region region in design.Regions)
            {
                // Only placeholders and entities with a pick list are checked; other entities may
                // share names freely.
                labelEntities.AddRange(region.LabelEntities.GetNonContainerEntities().Where(x => x.IsPlaceholder() || x.HasPickList()));
            }

            // Reversed, so the entity reported is the later one in side order. For example, names
            // A, B, A in order give reversed A, B, A, and the first A compared is the third
            // entity.
            labelEntities.Reverse();
            int cnt = labelEntities.Count();

            // Nothing to check gives false with a null out value.
            if (cnt == 0)
                return false;

            var first = labelEntities[0];

            // first is always labelEntities[i - 1]; it is compared only with entities after it.
            for (var i = 1; i <= cnt; i++)
            {
                if (first is RichTextEntity)
                {
                    var richTextFirst = first as RichTextEntity;
                    // A generated wiremark line is skipped without any check. The loop breaks
                    // after the last entry.
                    if (richTextFirst != null && richTextFirst.IsWiremarkGenerated())
                    {
                        if (i == cnt) break;

                        first = labelEntities[i];
                        continue;
                    }
                }

                // Only string.Empty counts as empty here; a null name does not.
                if (first.Name == string.Empty)
                {
                    lastMatchingEntity = first;
                    return true;
                }

                // The last entry has nothing after it to compare with.
                if (i == cnt || cnt <= 1) break;

                for (var idx = i; idx < cnt; idx++)
                {
                    var richText = labelEntities[idx] as RichTextEntity;
                    if (richText != null && richText.IsWiremarkGenerated())
                    {
                        continue;
                    }

                    // InvariantCulture compares with case, so "a" and "A" are different names.
                    if (string.Equals(first.Name, labelEntities[idx].Name, StringComparison.InvariantCulture))
                    {
                        lastMatchingEntity = first;
                        return true;
                    }
                }

                // Moves on to the next entity.
                first = labelEntities[i];
            }

            return false;
        }

        #endregion

        #region Counter
        /// <summary>
        /// Refresh counter DataScheme based on current label data.
        /// </summary>
        public static void RefreshCounterData(this LabelDesignFile labelDesignFile, Action<IHistoryItem> historyAction,
                                              bool isLayoutAcrossZones, bool isRefreshOnOpen, out int[] labelsWithRemovedEntities)
        {
            // Counter schemes are handled in creation order.
            List<UdfDataScheme> serializedDataSchemes = labelDesignFile.UdfDesign
                .GetDataSchemes(x => x.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId)
                .OrderBy(x => x.CreationDate).ToList();

            // When opening the file, each counter scheme is reset first; the tracking call at the
            // end records this.
            if (isRefreshOnOpen)
            {
                foreach (UdfDataScheme serializedDataScheme in serializedDataSchemes)
                {
                    serializedDataScheme.ResetCounterDataScheme();
                }
            }

            // Returned as empty when there are no counter schemes. Otherwise each Apply overwrites
            // it, so only the last scheme's labels remain.
            labelsWithRemovedEntities = new int[0];



            foreach (UdfDataScheme serializedDataScheme in serializedDataSchemes)
            {
                // Counters always use drag-and-drop layout.
                serializedDataScheme.LayoutManager = new DragDropLayoutManager();

                // The current counter values are saved, so steps that rebuild the scheme cannot
                // lose them.
                List<KeyValuePair<int, string>> currentValues = serializedDataScheme.GetCounterCurrentValues();

                //find the last label in the design - and use startlabelnumber to figure out total table size
                int[] affectedLabelNumbers = BuildListOfAffectedLabelNumbers(labelDesignFile.UdfDesign, serializedDataScheme,
                        labelDesignFile.UdfDesign.FirstSide.PageProperties.ColumnsPerSheet);

                // Formats are captured before Apply so the counter entities keep their look.
                serializedDataScheme.PreserveColumnFormat(labelDesignFile.UdfDesign);
                // Restored once before the table is filled, so the fill continues from the saved
                // values.
                serializedDataScheme.RestoreCounterCurrentValues(currentValues, true);
                // The result table gets one row per affected label.
                serializedDataScheme.FillCounterResultTableToNumberOfElements(affectedLabelNumbers.Length);

                serializedDataScheme.RefreshDesignData(labelDesignFile.UdfDesign, isLayoutAcrossZones);

                //set up default property
                EntityBase counterEntity = labelDesignFile.UdfDesign.GetTheFirstEntityWithScheme(serializedDataScheme.SchemeId);
                // The first entity bound to this counter is the prototype for the entities Apply
                // creates.
                serializedDataScheme.LayoutManager.SetDefaultEntityProtoType(counterEntity);

                //store old label length if there is one
                var currentFirstLabelOverriteContentLength = labelDesignFile.UdfDesign.FirstSide.LabelContents.FirstOrDefault(
                    l => l.OverrideLabelLength.HasValue)?.OverrideLabelLength;
                //sets content overrite for all labels
                serializedDataScheme.Apply(labelDesignFile, affectedLabelNumbers, historyAction,
                        out labelsWithRemovedEntities);
                //restore it 
                if (currentFirstLabelOverriteContentLength.HasValue)
                {
                    // Apply can change label lengths. The saved length, taken from the first
                    // content that had an override, is written back to the first content of the
                    // front side.
                    labelDesignFile.UdfDesign.FirstSide.LabelContents.FirstOrDefault().OverrideLabelLength =
                        currentFirstLabelOverriteContentLength.Value;
                }

                // Restored again after Apply, so the saved values are what the scheme holds at the
                // end.
                serializedDataScheme.RestoreCounterCurrentValues(currentValues, true);
            }

            List<UdfDataScheme> combinedFieldDataSchemes = labelDesignFile.UdfDesign.GetDataSchemes(x => x.DataAdapter is MultiSchemeAdapter).ToList();
            // Combined fields are regenerated after counters because they may include counter
            // values.
            if (combinedFieldDataSchemes.Any())
            {
                // Redo combined field generation as this might be combining with counter scheme which would need to be regenerate again
                foreach (UdfDataScheme scheme in combinedFieldDataSchemes)
                {
                    // Already filtered by adapter type; the check guards the loop body.
                    if (scheme.DataAdapter is MultiSchemeAdapter)
                    {
                        // Only MultiSchemeAdapterException is caught; a failure in one combined
                        // scheme does not stop the others.
                        try
                        {
                            scheme.UpdateSchemesToLatestVersionInMultiSchemeAdapter(labelDesignFile.UdfDesign);
                            labelDesignFile.UdfDesign.UpdateCombinedFields();
                            scheme.RefreshDesignData(labelDesignFile.UdfDesign);
                        }
                        catch (MultiSchemeAdapterException)
                        {
                            // No further action as this exception is already logged when is being thrown
                        }
                    }
                }
            }

            // Runs last and never throws.
            TrackResetOnOpenEvent(serializedDataSchemes, isRefreshOnOpen);
        }

        /// <summary>
        /// Returns the first entity on any side bound to dataSchemeId, or null. Sides whose labels
        /// contain zone containers are searched inside their zones. Other sides are searched at
        /// label level.
        /// </summary>
        private static EntityBase GetTheFirstEntityWithScheme(this Design design, Guid dataSchemeId)
        {
            EntityBase dataBoundEntity = null;

            foreach (Region region in design.Regions)
            {
                //for every zone in every content of the region, the relevant serialized entity takes the label number
                if (CheckIfIsCounterLineMode(region))
                {
                    foreach (EntityBase entityParentBase in region.LabelEntities)
                    {
                        var entityParent = entityParentBase as ZoneContainerEntity;
                        // Zone containers are searched until one holds a match, so the entity
                        // comes from the first zone that has one.
                        if (entityParent != null && dataBoundEntity == null)
                        {
                            // Zone containers are searched until one holds a match, so the
                            // entity found comes from the first zone that has one.
                            dataBoundEntity = entityParent.LabelEntities.FirstOrDefault(
                                e => e is IDataBoundEntity && ((IDataBoundEntity)e).DataSchemeId == dataSchemeId);
                        }
                    }
                }
                else
                {
                    //for standard the first serialized entity (whereever it is in the design) will be given the counter starting value
                    dataBoundEntity = region.LabelEntities.FirstOrDefault(e => e is IDataBoundEntity && ((IDataBoundEntity)e).DataSchemeId == dataSchemeId);
                }

                //exit
                if (dataBoundEntity != null)
                    break;
            }
            // Null when no side holds an entity bound to the scheme.
            return dataBoundEntity;
        }

        /// <summary>
        /// Returns the scheme's affected labels. For counter schemes the list is rebuilt so it
        /// reaches the last label that holds other bound content.
        /// </summary>
        public static int[] BuildListOfAffectedLabelNumbers(Design design, UdfDataScheme data, int columnsPerSheet)
        {
            int[] affectedLabels = data.BuildListOfAffectedLabelNumbers(columnsPerSheet);
            affectedLabels = GetListOfAffectedLabelNumbersForCounter(design, data, columnsPerSheet, affectedLabels);

            return affectedLabels;
        }

        private static int[] GetListOfAffectedLabelNumbersForCounter(Design design, UdfDataScheme data, int columnsPerSheet, int[] affectedLabels)
        {
            // Other adapter types keep the list computed from the scheme itself.
            if (data.DataAdapter is SerializedCounterDataAdapter)
            {
                // A design with no sides gets a single-label count.
                int labelCount = 1;
                if (design.Regions.FirstOrDefault() != null)
                {
                    labelCount = GetMaxLabelNumberToCounter(design, data);
                    // For example, with the highest content on label 9 and a start label of 2, the
                    // count is 9 + 1 - 2 = 8. A maximum of 0 gives 1.
                    labelCount = labelCount > 0 ? labelCount + 1 - data.DataPlacement.StartLabelNumber : 1;
                }
                affectedLabels = data.BuildListOfAffectedLabelNumbers(labelCount, columnsPerSheet);
            }
            return affectedLabels;
        }

        private static int GetMaxLabelNumberToCounter(Design design, UdfDataScheme data)
        {
            // Starts at the scheme's start label, so the result is never below it.
            int maxLabelNumber = data.DataPlacement.StartLabelNumber;
            // Entities bound to any counter scheme are left out, so counters do not extend their
            // own range.
            List<Guid> serializedSchemeIds = design
                .GetDataSchemes(x => x.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId)
                .Select(s => s.SchemeId).ToList();

            foreach (Region region in design.Regions)
            {
                // Sides in zone mode are scanned through each zone's children.
                if (CheckIfIsCounterLineMode(region))
                {
                    foreach (EntityBase entity in region.LabelEntities)
                    {
                        var zoneContainer = entity as ZoneContainerEntity;
                        if (zoneContainer != null)
                        {
                            maxLabelNumber = GetMaxLabelNumberByEntities(zoneContainer.LabelEntities, serializedSchemeIds, maxLabelNumber);
                        }
                    }
                    // Zone sides skip the label-level scan below.
                    continue;
                }

                maxLabelNumber = GetMaxLabelNumberByEntities(region.LabelEntities, serializedSchemeIds, maxLabelNumber);
            }
            return maxLabelNumber;
        }

        /// <summary>
        /// Returns the larger of currentMaxLabel and the highest label number used by the bound
        /// entities in the collection. Preprinted graphics, frames and entities bound to a counter
        /// scheme are excluded; entities with an empty scheme id are included.
        /// </summary>
        private static int GetMaxLabelNumberByEntities(EntityCollection entities, List<Guid> serializedDataSchemes, int currentMaxLabel)
        {
            int maxLabel = currentMaxLabel;
            IEnumerable<EntityBase> boundEntities = entities.Where(le => le is IDataBoundEntity
                                                                         && !le.IsPreprintedGraphic()
                                                                         && !le.IsFrame()
                                                                         && (((IDataBoundEntity)le).DataSchemeId == Guid.Empty || !serializedDataSchemes.Contains(((IDataBoundEntity)le).DataSchemeId)));
            // Max would throw on an empty sequence, so an empty set keeps the current maximum.
            if (boundEntities.Any())
            {
                int entitiesMaxLabel = boundEntities.Max(le => le.Contents.MaxLabelNumber());
                maxLabel = entitiesMaxLabel > maxLabel ? entitiesMaxLabel : maxLabel;
            }
            return maxLabel;
        }

        /// <summary>
        /// A side counts as zone (line) mode as soon as any of its label contents holds a zone
        /// container.
        /// </summary>
        private static bool CheckIfIsCounterLineMode(Region region)
        {
            foreach (LabelContent lContent in region.LabelContents)
            {
                //isCounterLine = "for any labely type, check EntityParent"              
                if (lContent.LabelEntities.Any(x => x is ZoneContainerEntity))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// When opening a file, sends one analytics event for each counter scheme set to reset on
        /// open. It does nothing otherwise, or when no analytics service is available.
        /// </summary>
        private static void TrackResetOnOpenEvent(List<UdfDataScheme> serializedDataSchemes, bool isOpen)
        {
            try
            {
                // Resets only happen on open, so there is nothing to track otherwise.
                if (!isOpen)
                {
                    return;
                }

                IAnalyticsService analyticsService = BWServiceLocator.Current.GetAnalyticsService();
                foreach (UdfDataScheme serializedDataScheme in serializedDataSchemes)
                {
                    var counterAdapter = serializedDataScheme.DataAdapter as SerializedCounterDataAdapter;
                    if (counterAdapter != null && counterAdapter.IsResetOnOpen && analyticsService != null)
                    {
                        analyticsService.TrackEvent("Counter is reset", "On File Open", null);
                    }
                }
            }
            catch
            {
                // Tracking failures never affect refreshing the counters
            }
        }
        #endregion

        #region Content Check - Not working for counter/serialized, postabased and rolllkit

        /// <summary>
        /// True when any side holds content a user added. In line mode that means rich text that is
        /// non-empty or is a placeholder or pick list. Otherwise it means any entity that is not a
        /// preprinted graphic.
        /// </summary>
        public static bool ContainsUserAddedEntities(Design design, bool isLineMode)
        {
            //method crashed in 5.8. because there were no entities in the section being checked
            if (design.Regions.Sum(x => x.LabelEntities.Count()) == 0)
            {
                // A design with no entities on any side returns false straight away.
                return false;
            }

            foreach (Region region in design.Regions)
            {
                IEnumerable<EntityBase> currentContent = region.LabelEntities.GetNonContainerEntities();
                if (isLineMode)
                {
                    // In line mode only rich text counts; empty lines without a placeholder or
                    // pick list are ignored.
                    if (currentContent.Where(e => e is RichTextEntity && (!((RichTextEntity)e).Value.IsEmpty || ((RichTextEntity)e).IsPlaceholderOrHasPickList())).Any())
                    {
                        return true;
                    }
                    // Line mode never reaches the general check below.
                    continue;
                }

                // Outside line mode, only preprinted graphics are treated as not user-added.
                if (currentContent.Where(e => !e.IsPreprintedGraphic()).Any())
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Refresh Barcode Fit To Framebounds

        /// <summary>
        /// Re-measures every fit-to-frame barcode on sides that have at least one label content, so
        /// its size matches its new data. Sides without content are skipped.
        /// </summary>
        public static void RefreshBarcodeFitToFrameBounds(this Design design)
        {
            foreach (Region r in design.Regions)
            {
                //Just run on first label. Entities with this method will be copied to all labels.
                if (r.LabelContents.Count > 0)
                {
                    foreach (BarcodeEntity entity in r.LabelEntities.Where(x => x is BarcodeEntity).Select(x => x as BarcodeEntity))
                    {
                        if (entity != null && entity.IsFitToFrame)
                        {
                            // Barcodes whose renderer is not a BarcodeRenderer are left
                            // unmeasured.
                            BarcodeRenderer brenderer = RendererFactory.GetRenderer(entity.TypeId) as BarcodeRenderer;
                            if (brenderer != null)
                            {
                                // Measure recomputes the barcode's size from its current data.
                                brenderer.Measure(entity);
                                entity.Width = entity.Width;
                                entity.Height = entity.Height;
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
