/*
 * Sends usage analytics for a print job from the print control, and holds a license-id lookup and
 * a barcode check. TrackAnalyticEvents is the entry point. Inside one super event it reports
 * printer, serial, layout, part, ribbon, supply, label counts, job length, print mode, RFID and
 * file details, using ReportSerialNumber and ReportLabelContentDetails to gather values. It then
 * sends counter events under a second super event, cut-object counts built by
 * GetCutObjectCountsForAnalytics, and the extended print options' own events. All of these read
 * shared control state (PrintOptions, PrintRegion, InstalledPart, InstalledRibbon, BiDiInfo,
 * SelectedPrinter) rather than taking parameters, while ValidateBarcodes writes CanPrint on the
 * region's barcode entities.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using log4net;
using TORVOVO.Common.Components.Controls;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Licensing;
using TORVOVO.Licensing.Presentation;
using TORVOVO.ShellAppCommunication.AddInView;
using PrintEngine.Common.Framework;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.PICL;
using PrintEngine.Printing;
using PrintEngine.UDF;
using PrintEngine.UDF.Extensions;
using PrintEngine.UDF.DataAdapters;
using PrintEngine.BarcodeLibrary;
using Region = PrintEngine.UDF.Region;
using TORVOVO.Presentation;
using TORVOVO.CommonData;
using Prism.Events;
using Ninject;
using TORVOVO.MEF.Contracts;
using BarcodeType = PrintEngine.UDF.BarcodeType;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using System.Text;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Shapes;
using PrintEngine.PrinterServices.DirectPrint;
using TORVOVO.Common.Components.Controls.PrintControl;

namespace TORVOVO.Common.Components
{
    public partial class PrintControl : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Every event is a name/value pair passed to _analyticsService.TrackEvent. Most events sit
        /// behind a guard that skips absent or blank values, so the set of events sent differs from
        /// job to job.
        /// </summary>
        private void TrackAnalyticEvents()
        {
            // With no analytics service the method returns before reading any print state, so none
            // of the property access below runs.
            if (_analyticsService == null)
                return;
            // Events sent inside this using block are grouped under one super event, which closes
            // at the end of the block. The counter, cut-object and extended-option events further
            // down are sent after it has closed.
            using (_analyticsService.StartSuperEvent("Print Action Super Event"))
            {
                // The value is prefixed, so driver "X" is sent as "Printer: X".
                if (SelectedPrinter.DriverName != string.Empty)
                {
                    _analyticsService.TrackEvent("Print page. Used printer event", string.Format("Printer: {0}", SelectedPrinter.DriverName));
                }

                // ReportSerialNumber tries the discovered printer, then the bidirectional info,
                // then the printer object. An empty result sends no event.
                string serialNumber = ReportSerialNumber();
                if (!string.IsNullOrEmpty(serialNumber))
                {
                    _analyticsService.TrackEvent("Print Page. Printer Serial Number", serialNumber);
                }

                // Mirror and rotate are checked separately, so a job with both set sends the same
                // event name twice with different values.
                if (PrintOptions.MirrorPrint)
                {
                    _analyticsService.TrackEvent("Print page. Page layout changed event.", "Page Layout changed to Mirror Print");
                }

                if (PrintOptions.Rotate180)
                {
                    _analyticsService.TrackEvent("Print page. Page layout changed event.", "Page Layout changed to Rotate 180");
                }

                // A null PartInfo gives an empty name. Unlike most events here, the design part
                // name is still sent at the end of this step even when it is empty.
                var partName = LabelDesignFile.PartInfo?.Name ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(partName))
                {
                    var partNameConverter = new LabelPartNameConverter();
                    // Only non-blank names reach the converter, so it never receives null. Its
                    // result replaces the raw name before tracking.
                    partName = (string) partNameConverter.Convert(LabelDesignFile.PartInfo.Name, typeof(string), null, CultureInfo.CurrentCulture);
                }
                _analyticsService.TrackEvent("Print page. Design file part name", partName);

                // partInstalled gates several later events. The used-part event itself is always
                // sent, as "Part: " followed by an empty name when nothing is installed.
                var partInstalled = InstalledPart != null;
                _analyticsService.TrackEvent("Print page. Used part event", string.Format("Part: {0}", partInstalled ? InstalledPart.Name : string.Empty));

                // Full part name
                if (partInstalled)
                {
                    // Only the first related part whose YNumber equals the installed part's
                    // default is reported. The break stops any later matches from being sent.
                    foreach (var part in InstalledPart.RelatedParts)
                    {
                        if (part.YNumber == InstalledPart.DefaultYNumber)
                        {
                            _analyticsService.TrackEvent("Print Page. Full part name", string.Format("Part: {0}", part.PartName));
                            break;
                        }
                    }
                }

                if (InstalledRibbon != null)
                {
                    if (!string.IsNullOrWhiteSpace(_ribbonPartNumber))
                    {
                        _analyticsService.TrackEvent("Part_in_printer_Ribbon_Name", _ribbonPartNumber);
                    }
                    const string delimiter = ", ";
                    // A null RibbonColors list becomes an empty sequence, so the join yields an
                    // empty string and the color event is skipped. Two colors A and B produce "A,
                    // B".
                    var colors = string.Join(delimiter, InstalledRibbon.RibbonColors?.Select(x => x.ToString()) ?? Enumerable.Empty<string>());
                    if (!string.IsNullOrWhiteSpace(colors))
                    {
                        _analyticsService.TrackEvent("Part_in_printer_Ribbon_Color", colors);
                    }
                }

                // Report Serial Number of Cartridge (Cmy Values).
                // Report size of part (manually entered values).
                var info = BiDiInfo as piclBidirectionalInfo;
                // Everything in this block needs BiDiInfo to be a piclBidirectionalInfo. A null or
                // different type skips all of it, including the ribbon percentages and the
                // firmware version.
                if (info != null)
                {
                    // In manual substrate mode the installed part's height, width and name are
                    // reported as the manual part.
                    if (info.SubstrateMode == SubstrateMode.Manual)
                    {
                        _analyticsService.TrackEvent("Manual Part. Size:",
                            string.Format("height: {0}, width: {1}", InstalledPart.Height, InstalledPart.Width));
                        _analyticsService.TrackEvent("Manual Part. Name:", InstalledPart.Name);
                    }
                    // Supply events need an installed part. The remaining amount goes under one
                    // event name, with the unit text chosen by the part: continuous parts say
                    // "inches", others say "labels".
                    if (partInstalled)
                    {
                        _analyticsService.TrackEvent("supply smart cell serial number", info.SubstrateROMIdentifier);
                        _analyticsService.TrackEvent("Supply remaining percentage",
                            string.Concat(info.RemainingSubstratePercent, ", percent"));
                        if (InstalledPart.IsContinuous)
                        {
                            _analyticsService.TrackEvent("Supply remaining inches",
                                string.Format("{0}, inches", info.SubstrateRemaining));
                        }
                        else
                        {
                            _analyticsService.TrackEvent("Supply remaining inches",
                                string.Format("{0}, labels", info.SubstrateRemaining));
                        }
                    }
                    // Each inkhead serial is sent only when it is not blank, so one can be
                    // reported without the other.
                    if (!string.IsNullOrWhiteSpace(info.CmySerialNumber))
                    {
                        _analyticsService.TrackEvent("Inkhead Serial Number Cmy", info.CmySerialNumber);
                    }
                    if (!string.IsNullOrWhiteSpace(info.KSerialNumber))
                    {
                        _analyticsService.TrackEvent("Inkhead Serial Number K", info.KSerialNumber);
                    }

                    // Report Ribbon Percentage
                    if (InstalledRibbon != null)
                    {
                        // The remaining length is kept in mils and divided by 1000 for inches, so
                        // 12000 mils is reported as "12, inches".
                        _analyticsService.TrackEvent("Ribbon remaining percentage", string.Format("{0}, percent", _ribbonRemainingPercent));
                        _analyticsService.TrackEvent("Ribbon remaining inches", string.Format("{0}, inches", _ribbonRemainingMils / 1000));
                    }

                    // Report Firmware Version
                    if (!String.IsNullOrEmpty(info.FirmwareVersion))
                    {
                        _analyticsService.TrackEvent("Print Page. Firmware Version", info.FirmwareVersion);
                    }
                }

                // Report Label and Chiclet Count
                var numberOfLabelsBeingPrinted = PrintOptions.PrintRanges.Aggregate(0, (current, range) => current + range.Subtotal);
                // The total above is the sum of every print range's Subtotal, so ranges of 3 and 5
                // give 8. Rigid parts report that total as cards and also report chiclets; other
                // parts report it as labels.
                if (PrintOptions.LabelPartInfo.IsRigid)
                {
                    // Chiclets are image zones whose lowercased names contain neither "tree" nor
                    // "topper". With 4 such zones and 8 cards the next line gives 32 chiclets.
                    var numberOfChiclets = PrintOptions.LabelPartInfo.Zones.Count(x => x.ZoneType == ZoneType.Image && !x.Name.ToLower().Contains("tree") && !x.Name.ToLower().Contains("topper"));
                    numberOfChiclets = numberOfChiclets*numberOfLabelsBeingPrinted;

                    _analyticsService.TrackEvent("Print page: number of cards printed", numberOfLabelsBeingPrinted.ToString());
                    _analyticsService.TrackEvent("Print page: number of chiclets printed", numberOfChiclets.ToString());
                }
                else
                {
                    _analyticsService.TrackEvent("Print page: number of labels printed", numberOfLabelsBeingPrinted.ToString());
                }

                // Labels in set is the total divided by the copy count, so 8 printed with 2 copies
                // reports 4 labels in set.
                _analyticsService.TrackEvent("Print Page. Labels in set vs. copies",
                    string.Format("Total printed: {0}, Labels in set: {1}, Copies {2}",
                        numberOfLabelsBeingPrinted.ToString(), (numberOfLabelsBeingPrinted / PrintOptions.LabelCopies).ToString(), PrintOptions.LabelCopies.ToString()));

                // Track Side to print menu selection.
                if (PrintOptions.LabelPartInfo.IsDoubleSided)
                {
                    // The side-to-print choice is only sent for double-sided parts.
                    _analyticsService.TrackEvent("Print page. Side to Print selected", _selectedSideToPrintCombination.ToString());
                }

                // The installed YNumber falls back to empty when no part is installed. The
                // design's YNumber is read from LabelDesignFile.PartInfo with no null check.
                _analyticsService.TrackEvent("Print page. Installed YNumber", InstalledPart?.DefaultYNumber ?? string.Empty);
                _analyticsService.TrackEvent("Print page. YNumber", string.Concat("YNumber: ", LabelDesignFile.PartInfo.DefaultYNumber));

                double totalLength;
                if (PrintOptions.LabelPartInfo.IsContinuous)
                {
                    // For continuous parts the length comes from GetCurrentPrintJobLength, run
                    // through the control's Dispatcher so it executes on the UI thread; this call
                    // blocks until that method returns. Other parts multiply page length by label
                    // count, so 1.5 inches × 8 gives 12.
                    totalLength = Dispatcher.Invoke(GetCurrentPrintJobLength);
                }
                else
                {
                    totalLength = PrintOptions.LabelPartInfo.LabelPageLength*numberOfLabelsBeingPrinted;
                }
                _analyticsService.TrackEvent("Print page. Length of print job", string.Format("Length: {0} inches.", totalLength));
                // Mode and path are sent only when the driver name passes the shared model check
                // and a print mode option is selected. The mode name is first mapped by
                // AnalyticsReportHelper.
                if (PrintEngine.Printing.Common.IsSyranexJ7300Printer(SelectedPrinter?.DriverName) && SelectedPrintModeOption != null)
                {
                    var mode = AnalyticsReportHelper.PrintQualityModeForReporting(SelectedPrintModeOption.OriginalPrintModeName);
                    _analyticsService.TrackEvent("Print mode", mode);
                    _analyticsService.TrackEvent("Print path", SelectedPrinter.IsDirectPrinter ? "Direct" : "Driver");
                }

                // RFID sizes need both encoding support and RFID media loaded. A missing RfidInfo
                // or part info reports "Unknown" for each size.
                if (BiDiInfo?.EncodeRfidDataSupported ?? false)
                {
                    if (BiDiInfo?.SubstrateIsRfidMedia ?? false)
                    {
                        _analyticsService.TrackEvent("RFID EPC Size", "EPC Size: " + (PrintOptions.LabelPartInfo?.RfidInfo?.EPCBankLength.ToString() ?? "Unknown"));
                        _analyticsService.TrackEvent("RFID User Memory Size", "User Memory Size: " + (PrintOptions.LabelPartInfo?.RfidInfo?.UserBankLength.ToString() ?? "Unknown"));
                    }
                }
                // The file id event is skipped when the design has no id.
                if (!String.IsNullOrEmpty(LabelDesignFile.LabelDesignFileId))
                {
                    _analyticsService.TrackEvent("Print Page. File Printed", "ID: " + LabelDesignFile.LabelDesignFileId);
                }
                // Called with storeOnPrinter left false, so the plain event names are used, still
                // inside the print super event.
                ReportLabelContentDetails();
            }

            // Counter events get their own super event. An exception in any of the four is caught
            // and dropped, so the remaining counter events are skipped but the cut-object and
            // extended-option events still run.
            if (PrintOptions.HasCounter)
            {
                using (_analyticsService.StartSuperEvent("Counter Printed superevent"))
                {
                    try
                    {
                        _analyticsService.TrackEvent("Ctr: Quantity", CounterNumberOfLabels.ToString());
                        // The print source is reported as the current AppDomain's friendly name.
                        _analyticsService.TrackEvent("Ctr: Print from", AppDomain.CurrentDomain.FriendlyName);
                        _analyticsService.TrackEvent("Ctr: Reprinted", _numberOfReprints.ToString());
                        _analyticsService.TrackEvent("Ctr: Print file type", LabelDesignFile.IsTemplate ? "template" : "label");
                    }
                    catch { }
                }
            }

            // The cut-object summary is sent only when the region reports cut entities.
            if (PrintRegion.ContainsCutEntities())
            {
                string cutObjectString = GetCutObjectCountsForAnalytics();
                _analyticsService.TrackEvent("Cut Objects Printed", cutObjectString);
            }

            // The extended print options receive the service and the print options so they can add
            // their own events last.
            ExtendedPrintOptions.TrackAnalytics_OnPrintOrStore(_analyticsService, PrintOptions);
        }

        /// <summary>
        /// Counts cut objects in all of the region's label contents and returns them as
        /// comma-joined "Key:count" entries. Keys with a zero count are left out, so 2 text and 1
        /// rectangle give the entries Text:2 and Rectangle:1.
        /// </summary>
        private string GetCutObjectCountsForAnalytics()
        {
            var builder = new StringBuilder();
            // Every key is seeded with zero so later increments never hit a missing key.
            // "ImageEntity" counts qualifying containers, not individual images.
            var cutObjectCountDictionary = new Dictionary<string, int> { { "Text", 0 }, { "Barcode", 0 }, { "PolyPolyLine", 0 }, { "Rectangle", 0 }, { "ImageEntity", 0 } };
            foreach (LabelContent labelContent in PrintRegion.LabelContents)
            {
                // The same flat list feeds both the container scan and the per-type count below.
                // Content with no entities is skipped.
                var entityList = labelContent.LabelEntities.GetNonContainerEntities().ToList();
                if (entityList.Any())
                {
                    var allGroupEntities = entityList.OfType<GroupEntity>().ToList();
                    if (allGroupEntities.Any())
                    {
                        foreach (var groupEntity in allGroupEntities)
                        {
                            var entityTypeId = groupEntity.ShapeTypeId;
                            // Only groups with this shape type id are inspected. Their children
                            // decide whether the group is counted as an image container with cuts.
                            if (entityTypeId.ToString().Equals("EF59408D-0228-430D-80D1-301CE9B3AD45", StringComparison.OrdinalIgnoreCase))
                            {
                                bool anyCutObjects = false;
                                bool isImageContainer = false;
                                foreach(var childEntity in groupEntity.EntityList)
                                {
                                    // A child group with the second shape id, or a direct
                                    // ImageEntity child, marks the group as holding an image.
                                    if (childEntity is GroupEntity)
                                    {
                                        entityTypeId = childEntity.ShapeTypeId;
                                        if (entityTypeId.ToString().Equals("006A4243-C44E-47D3-86E4-690ADD99A87E", StringComparison.OrdinalIgnoreCase))
                                        {
                                            isImageContainer = true;
                                        }
                                    }
                                    else if (childEntity is ImageEntity)
                                    {
                                        isImageContainer = true;
                                    }

                                    // Note here that cut objects are considered on an individual basis, even if
                                    // the cut objects are inside a group. It is the image themselves which
                                    // sometimes interfer with this scenario. If they are inside the container
                                    // groups, they are managed as a group and we will consider the container
                                    // as a group. If they are not inside a container, each is managed and
                                    // reported individually.
                                    if (childEntity.CanCut)
                                    {
                                        anyCutObjects = true;
                                    }
                                }

                                // A container with cut objects must have cut objects rather than just containing
                                // a plain image.
                                if (isImageContainer & anyCutObjects)
                                {
                                    cutObjectCountDictionary["ImageEntity"]++;
                                }
                            }
                        }
                    }

                    // Each cut entity in the list is also counted on its own by type. This is
                    // separate from the container count above.
                    foreach (var cutEntity in entityList.Where(x => x.CanCut))
                    {
                        string type;
                        // Each case compares the exact runtime type, so subclasses of these entity
                        // types fall to the default case and are not counted.
                        switch (cutEntity.GetType())
                        {
                            case var _ when cutEntity.GetType() == typeof(RichTextEntity):
                                type = "Text";
                                break;
                            case var _ when cutEntity.GetType() == typeof(BarcodeEntity):
                                type = "Barcode";
                                break;
                            case var _ when cutEntity.GetType() == typeof(PolyPolyLineEntity):
                                type = "PolyPolyLine";
                                break;
                            case var _ when cutEntity.GetType() == typeof(RectangleEntity):
                                type = "Rectangle";
                                break;
                            default:
                                type = null;
                                break;
                        }

                        // Null types from the default case are ignored, and the key check keeps
                        // the increment limited to the seeded keys.
                        if (type != null && cutObjectCountDictionary.ContainsKey(type))
                        {
                            cutObjectCountDictionary[type]++;
                        }
                    }
                }
            }

            foreach (var key in cutObjectCountDictionary.Keys)
            {
                var entityCount = cutObjectCountDictionary[key];
                if (entityCount != 0)
                {
                    builder.Append(string.Format("{0}:{1},", key, entityCount));
                }
            }

            // Each entry ends with a comma, and TrimEnd removes the final one. When every count is
            // zero the result is an empty string.
            return builder.ToString().TrimEnd(',');
        }

        /// <summary>
        /// storeOnPrinter switches every event to its "Store On Printer" name. Counts from both
        /// sides are summed into one objects event, and at most one side's text formatting is
        /// reported.
        /// </summary>
        private void ReportLabelContentDetails(bool storeOnPrinter = false)
        {
            var firstSideLabelContent = PrintRegion.LabelContents.FirstOrDefault();
            // The second side is reached through the region's owner design and is null when the
            // design has no second side.
            var secondSideLabelContent = PrintRegion?.OwnerDesign?.SecondSide?.LabelContents.FirstOrDefault();
            var formattingAndTextReported = false;
            var numTextEntities = 0;
            var numBarcodeEntities = 0;
            var numBitmapEntities = 0;
            var numSVGEntities = 0;

            // Two separate switches let TopAndBottom run both sides, TopOnly only the first and
            // BottomOnly only the second. Any other value leaves all counts at zero, but the
            // objects event is still sent.
            switch (PrintOptions.SideToPrint)
            {
                case SideToPrint.TopOnly:
                case SideToPrint.TopAndBottom:
                    if (firstSideLabelContent != null && firstSideLabelContent.LabelEntities.Any())
                    {
                        // Each group's flattened children are appended while the group itself
                        // stays in the list. That is why the groups matching the shape id can
                        // still be counted as SVG below.
                        var firstSideEntityList = firstSideLabelContent.LabelEntities.GetNonContainerEntities().ToList();

                        //ungroup group entities
                        var firstSideAllGroupEntities = firstSideEntityList.OfType<GroupEntity>().ToList();
                        foreach (var groupEntity in firstSideAllGroupEntities)
                        {
                            firstSideEntityList.AddRange(groupEntity.GetFlattenedEntityList());
                        }
                        numTextEntities = firstSideEntityList.OfType<RichTextEntity>().Count();
                        numBarcodeEntities = firstSideEntityList.OfType<BarcodeEntity>().Count();
                        // Images flagged as preprinted graphics are excluded from the bitmap
                        // count.
                        numBitmapEntities = firstSideEntityList.OfType<ImageEntity>().Where(i => !i.IsPreprintedGraphic()).Count();
                        numSVGEntities = firstSideEntityList.OfType<GroupEntity>().Where(g => g.ShapeTypeId.ToString().Equals("006A4243-C44E-47D3-86E4-690ADD99A87E", StringComparison.OrdinalIgnoreCase)).Count();

                        //reporting first text entity data
                        if (numTextEntities > 0)
                        {
                            // Formatting is taken from the first text entity in list order, which
                            // is a top-level one before any flattened group children.
                            AnalyticsReportHelper.GetRichTextEntityFormattingForAnalytics(firstSideEntityList.OfType<RichTextEntity>().First(), out string paragraphInfo, out string fontInfo);

                            if (storeOnPrinter)
                            {
                                _analyticsService.TrackEvent("Store On Printer First Lbl Paragraph Inf", paragraphInfo);
                                _analyticsService.TrackEvent("Store On Printer First Lbl Font Info", fontInfo);
                            }
                            else
                            {
                                _analyticsService.TrackEvent("First Lbl Paragraph Info", paragraphInfo);
                                _analyticsService.TrackEvent("First Lbl Font Info", fontInfo);
                            }

                            formattingAndTextReported = true;
                        }
                    }
                    break;
            }

            switch (PrintOptions.SideToPrint)
            {
                case SideToPrint.BottomOnly:
                case SideToPrint.TopAndBottom:
                    if (secondSideLabelContent != null && secondSideLabelContent.LabelEntities.Any())
                    {
                        var secondSideEntityList = secondSideLabelContent.LabelEntities.GetNonContainerEntities().ToList();

                        //ungroup group entities
                        var secondSideAllGroupEntities = secondSideEntityList.OfType<GroupEntity>().ToList();
                        foreach (var groupEntity in secondSideAllGroupEntities)
                        {
                            secondSideEntityList.AddRange(groupEntity.GetFlattenedEntityList());
                        }

                        numTextEntities += secondSideEntityList.OfType<RichTextEntity>().Count();
                        numBarcodeEntities += secondSideEntityList.OfType<BarcodeEntity>().Count();
                        numBitmapEntities += secondSideEntityList.OfType<ImageEntity>().Where(i => !i.IsPreprintedGraphic()).Count();
                        numSVGEntities += secondSideEntityList.OfType<GroupEntity>().Where(g => g.ShapeTypeId.ToString().Equals("006A4243-C44E-47D3-86E4-690ADD99A87E", StringComparison.OrdinalIgnoreCase)).Count();

                        //reporting second text entity data if first was not reported
                        if (!formattingAndTextReported && numTextEntities > 0)
                        {
                            AnalyticsReportHelper.GetRichTextEntityFormattingForAnalytics(secondSideEntityList.OfType<RichTextEntity>().First(), out string paragraphInfo, out string fontInfo);
                            if (storeOnPrinter)
                            {
                                _analyticsService.TrackEvent("Store On Printer First Lbl Paragraph Inf", paragraphInfo);
                                _analyticsService.TrackEvent("Store On Printer First Lbl Font Info", fontInfo);
                            }
                            else
                            {
                                _analyticsService.TrackEvent("First Lbl Paragraph Info", paragraphInfo);
                                _analyticsService.TrackEvent("First Lbl Font Info", fontInfo);
                            }

                            formattingAndTextReported = true;
                        }
                    }

                    break;
            }

            // With 2 text, 1 barcode, 0 images and 1 SVG the value is "TB:2,BC:1,I:0,SVG:1".
            var firstLabelObjectString = $"TB:{numTextEntities},BC:{numBarcodeEntities},I:{numBitmapEntities},SVG:{numSVGEntities}";
            if (storeOnPrinter)
            {
                _analyticsService.TrackEvent("Store On Printer First Lbl Objects Qty", firstLabelObjectString);
            }
            else
            {
                _analyticsService.TrackEvent("First Lbl Objects Qty", firstLabelObjectString);
            }
        }

        /// <summary>
        /// Returns an empty string when no source yields a serial. A later source can overwrite an
        /// earlier one only in the fallback step at the end.
        /// </summary>
        private string ReportSerialNumber()
        {
            string serialNumber = string.Empty;
            // A null discovery list skips the first two sources, leaving only the printer-object
            // fallback.
            var printerList = _printerServices.InstalledPrinters?.GetDiscoveredPrinterNamesWithContext();
            if (printerList != null)
            {
                // Find the directly connected printer that matches the serial number on the
                // print control. The selectedprinter is a GDI printer object, and while this
                // might actually have a serial number associated with it, we
                // want the actual piclBidirectional object which can give us this attribute.
                var discoveredPrinter = printerList.FirstOrDefault(x => x.PrinterName == SelectedPrinter.PrinterName)?.Context as PrintersDiscovery.DirectPrinterData;
                if (!string.IsNullOrEmpty(discoveredPrinter?.SerialNumber))
                {
                    serialNumber = discoveredPrinter.SerialNumber;
                }
                else
                {
                    // Look to print performer for it.
                    try
                    {
                        // A NotImplementedException from the bidirectional info is treated as no
                        // serial. Other exceptions are not caught here.
                        serialNumber = BiDiInfo?.SerialNumber;
                    }
                    catch (NotImplementedException)
                    {
                        serialNumber = string.Empty;
                    }
                }
            }

            // Last Resort look deep into the heart of the GDI object and see if we can get a Bidi Bundle.
            // If we get one there, use the serial number from that - it will almost definitely be a
            // direct printer if that happens. This almost certainly shouldn't happen, but has been implemented
            // in the case that it does and for some reason we cannot get a discovered printer object back using
            // the above approach.
            // Update: 550 family of printers, M611. Changed all their serial numbers to use the MAC address instead
            // of what is returned from their own bidi info, this is causing us to lookup higher up in the stack to display
            // the wrong serial number in analytic reporting, though it is correct on the screen. So - try looking for the
            // serial number from the machine on direct print printers if the bidi is not passing it through.
            if (string.IsNullOrEmpty(serialNumber) || PrintEngine.Printing.Common.IsSyranexM511Printer(SelectedPrinter.DriverName))
            {
                var printer = _printerServices.GetPrinterByName(SelectedPrinter.PrinterName);
                // Only printers implementing IUpgradablePrinter supply a value here. For any other
                // printer the earlier result, possibly empty, is kept.
                if (printer is IUpgradablePrinter upPrinter)
                {
                    serialNumber = upPrinter.SerialNumber;
                }
            }

            return serialNumber;
        }

        /// <summary>
        /// Loads application info from the install path and the current UI culture, then builds a
        /// license facade over "license.lf" in the package folder with an empty SKU map. Free
        /// applications return a fixed id without asking the facade for one.
        /// </summary>
        private string ReportLicenseNumber()
        {
            var productEnvironment = BWServiceLocator.Current.GetInstance<ProductEnvironment>();
            var pinfo = ApplicationInfo.Load(productEnvironment.InstallPath, CultureInfo.CurrentUICulture.Name, false);
            var licenseFile = System.IO.Path.Combine(pinfo.PackageFolder, "license.lf");
            var licenseSkuCodes = new Dictionary<string, string>();
            var ale = new ApplicationLicenseFacade(pinfo.Id, licenseFile, licenseSkuCodes);
            if (ale.IsFreeApplication())
            {
                return "00000000";
            }

            return ale.GetLicenseId();
        }

        /// <summary>
        /// Only barcodes that already have CanPrint set are checked. The method can keep such a
        /// barcode printable or switch it off, but it never re-enables one that was off.
        /// </summary>
        private void ValidateBarcodes()
        {
            // The Any check only avoids the loop when there are no barcodes; the loop filters the
            // entities again.
            if (PrintRegion.LabelEntities.Any(x => x is BarcodeEntity))
            {
                foreach (BarcodeEntity barcode in PrintRegion.LabelEntities
                    .Where(x => x is BarcodeEntity && x.CanPrint)
                    .Select(x => x as BarcodeEntity))
                {
                    Exception error = null;
                    try
                    {
                        var template = barcode.Template;
                        var algorithm = barcode.CheckDigitAlgorithm;
                        var type = barcode.BarcodeType;
                        // A barcode of type None is disabled without any encoding attempt.
                        if (type == BarcodeType.None)
                        {
                            barcode.CanPrint = false;
                            continue;
                        }

                        // A null Value passes null on. AdjustData may change the algorithm and
                        // template, but these are local copies used only for this check.
                        var data = barcode.Value == null ? null : BarcodeProperties.AdjustData(type, ref algorithm, barcode.Value, ref template);

                        // The prefix is applied before validation, so IsValid sees the same value
                        // that would be encoded.
                        data = CommonBarcodeRenderer.GetPrefixedBarcodeValueForEncoding(barcode, data);

                        barcode.CanPrint = BarcodeEncoder.IsValid(barcode.BarcodeType, data, ref error);
                    }
                    catch (Exception)
                    {
                        // Any exception while adjusting, prefixing or validating marks that
                        // barcode as not printable, and the loop continues with the next one.
                        barcode.CanPrint = false;
                    }
                }
            }
        }
    }
}
