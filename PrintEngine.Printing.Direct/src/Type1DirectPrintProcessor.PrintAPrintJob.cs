/*
 * Turns a prepared list of direct-print pages into printer-language output and delivers it to the
 * selected printer or to a file, in one of two ways. SetupPrinterControls fills the shared
 * m_renderData from the printer's direct-print method information and bidirectional data: which
 * print and cut language generators to create, resolution, write-chunk size and colour mode. Both
 * job paths read the generators it sets. PrintTheJob renders every page into one MemoryStream and
 * then sends it through WriteToPrinter or copies it to a file, while StreamTheJob pushes each
 * page, with its own cloned render data, into a dataflow block that processes and sends pages as
 * they arrive. Both paths first resolve the substrate part name and adjust the end-of-job cut
 * option, and the bidirectional information is cached in fields on first successful read for the
 * capability queries.
 */
using PrintEngine.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using Syranex.Printing.Core;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.DirectPrint;
using PrintEngine.UDF;
using System.Linq;
using PrintEngine.Common;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Printing.Direct.Streaming;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Threading;
using PrintEngine.PrinterServices.PICL;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace PrintEngine.Printing.Direct
{
    public partial class Type1DirectPrintProcessor : IPrintProcessor
    {
        #region #### Statics, Types and Sub-Classes ####

        #region #### ReEngineering ####
        /// <summary>
        /// Adds the space left around the variable-data zone to the print adjustments. The zone's
        /// width plus twice its X offset, converted by PartDimensionInInches, is taken from the
        /// printable width; e.g. a printable width of 4.0 and a zone plus margins of 3.5 add 0.5 to
        /// PrintAdjustmentHorizontal. Height uses OriginalHeight when it is set, else the printable
        /// length.
        /// </summary>
        private void AdjustForRotation()
        {
            LabelPartInfo partInfo = m_options.LabelPartInfo;
            var mainZone = partInfo.Zones.FirstOrDefault(z => z.ZoneType == ZoneType.VariableData);
            if (mainZone == null)
            {
                // Without a variable-data zone the adjustments are left untouched.
                return;
            }

            //Compute the adjustment
            double adjustmentWidth = partInfo.LabelPagePrintableWidth;
            double adjustmentHeight = partInfo.OriginalHeight.HasValue
                    ? partInfo.OriginalHeight.Value.PartDimensionInInches()
                    : partInfo.LabelPagePrintableLength;

            var horzZoneAdjustment = adjustmentWidth - (mainZone.Width + mainZone.OffsetX * 2).PartDimensionInInches();
            var vertZoneAdjustment = adjustmentHeight - (mainZone.Height + mainZone.OffsetY * 2).PartDimensionInInches();

            // Added to the existing values rather than replacing them, so any adjustment already
            // set is kept and a second call shifts the page again.
            m_options.PrintAdjustmentHorizontal += horzZoneAdjustment;
            m_options.PrintAdjustmentVertical += vertZoneAdjustment;
            ProxyLogger.Instance.Info($"Adding rotation adjustment. Horz: {m_options.PrintAdjustmentHorizontal}, Vert: {m_options.PrintAdjustmentVertical}");
        }

        /// <summary>
        /// Reads the printer's bidirectional information once and caches it with its ribbon panel
        /// index, ribbon colours and job-complete value. While m_bidiInfo is null every call asks
        /// again, so a printer that reported no bidi data is re-queried on the next call; once set,
        /// later calls do nothing. If a getter throws, the error is only logged and m_bidiInfo
        /// stays set, so the remaining cached fields keep their older values and are not read
        /// again.
        /// </summary>
        private void GetBidiInfo()
        {
            if (m_bidiInfo == null)
            {
                IPrinter printer = m_options.SelectedPrinter;
                try
                {
                    if (printer.BidirectionalInfo != null)
                    {
                        m_bidiInfo = printer.BidirectionalInfo;
                        m_bidiInfo_RibbonPanelIndex = m_bidiInfo.GetRibbonPanelIndex();
                        m_bidiInfo_RibbonColors = m_bidiInfo.GetRibbonPanelColors();
                        m_bidiInfo_jobPrintingComplete = m_bidiInfo.GetPrintJobComplete();
                    }
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }
        }

        /// <summary>
        /// Replaces the cached bidi information with a supplied object after FlushTheBidiData runs,
        /// refreshing ribbon panel index and colours but not the job-complete value. A null
        /// argument only flushes. Errors from the getters are logged, not thrown.
        /// </summary>
        private void SetToNewBidiInfo(IBidirectionalInformation bidiInfo)
        {
            FlushTheBidiData();

            try
            {
                if (bidiInfo != null)
                {
                    m_bidiInfo = bidiInfo;
                    m_bidiInfo_RibbonPanelIndex = m_bidiInfo.GetRibbonPanelIndex();
                    m_bidiInfo_RibbonColors = m_bidiInfo.GetRibbonPanelColors();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Returns the tape's printable width from bidi data; 0 comes back both when the printer
        /// supplies no bidi data and when it reports zero.
        /// </summary>
        private double GetTapePrintWidthFromBidiData()
        {
            double tapePrintWidth = 0;

            GetBidiInfo();

            if (m_bidiInfo != null)
            {
                tapePrintWidth = m_bidiInfo.GetTapePrintableWidth();
            }

            return tapePrintWidth;
        }

        /// <summary>
        /// Returns false when the printer gives no bidi information; otherwise the bidi data alone
        /// decides.
        /// </summary>
        private bool DoesPrinterHaveXYCutter()
        {
            bool xyCutter = false;

            IPrinter printer = m_options.SelectedPrinter;

            GetBidiInfo();

            if (m_bidiInfo != null)
            {
                xyCutter = m_bidiInfo.CanPrinterDoXYCutting();
            }

            return xyCutter;
        }

        /// <summary>
        /// XY cutting is reported only when the printer has the cutter and the installed tape is
        /// also XY cuttable; the tape is asked only after the cutter check passes. Missing bidi
        /// data gives false.
        /// </summary>
        private bool DetermineXYCuttingSupport()
        {
            bool xyCutter = false;

            xyCutter = DoesPrinterHaveXYCutter();

            if (xyCutter)
            {
                xyCutter = false;
                GetBidiInfo();
                if (m_bidiInfo != null)
                {
                    xyCutter = m_bidiInfo.IsInstalledTapeXYCuttable();
                }
            }

            return xyCutter;
        }

        /// <summary>
        /// Fills m_renderData and adjusts m_options from the printer's DirectPrintMethodInformation
        /// before a job is rendered; the cast below throws if PMInformation is another type. In
        /// order it sets the empty-page policy and write mode, creates the language generators by
        /// reflection, picks the device resolution, copies the port chunk size, flow-control wait
        /// and minimum page length, and then lowers or forces the colour type to match the
        /// printer's ribbons.
        /// </summary>
        private void SetupPrinterControls()
        {
            IPrinter printer = m_options.SelectedPrinter;

            m_renderData.bPrintEmptyPages = true;

            // Continuous parts do not print empty pages; all other parts do.
            if (m_options.LabelPartInfo.IsContinuous)
            {
                m_renderData.bPrintEmptyPages = false;
            }

            if (!printer.PrinterInfo.IsNetworkPrinter)
            {
                m_renderData.bDoSyncWrites = true;
            }
            else
            {
                m_renderData.bDoSyncWrites = true;
            }

            // Loads bidi data now because the resolution override below reads m_bidiInfo.
            GetBidiInfo();

            var directPrintMethodInformation = (DirectPrintMethodInformation)printer.PrinterInfo.PMInformation;

            var printerSettings = directPrintMethodInformation.PrintTimeSettings;
            var pageSizeExtent = directPrintMethodInformation.PageSizeExtents;

            string typeName = printerSettings.PrintDataPrinterLanguageGeneratorType;
            // Cleared first so a failed lookup leaves no generator from an earlier job;
            // PrintTheJob then reports failure and StreamTheJob does nothing.
            m_renderData.PdplGenerator = null;

            if (!string.IsNullOrEmpty(typeName))
            {
                try
                {
                    // For IPP jobs the configured type name only has to be non-empty; the
                    // full-colour generator is created instead of that type.
                    if (m_renderData.ShouldUseInternetPrintingProtocol == true)
                    {
                        // Inkjet printer
                        m_renderData.PdplGenerator = new FullColorPrintDataGenerator();
                    }
                    else
                    {
                        // Type.GetType returns null for an unknown name, which makes
                        // CreateInstance throw; the catch logs it and the generator stays null. A
                        // type that does not implement the interface gives null through the as
                        // cast.
                        Type type = System.Type.GetType(typeName);
                        m_renderData.PdplGenerator = Activator.CreateInstance(type) as IPrintDataPrinterLanguageGenerator;
                    }
                }
                catch (System.Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }

            if (m_renderData.PdplGenerator != null)
            {
                // For these driver names the print generator is set to not send one page at a
                // time.
                if (directPrintMethodInformation.DriverName == "M511" || directPrintMethodInformation.DriverName.Contains("A6500"))
                {
                    ((VglRlePrintDataGenerator5)m_renderData.PdplGenerator).SendOnePageAtATime = false;
                }
            }

            typeName = printerSettings.CutDataPrinterLanguageGeneratorType;
            // Same reflection rules as the print generator; a failure leaves no cut generator.
            m_renderData.CdplGenerator = null;

            if (!string.IsNullOrEmpty(typeName))
            {
                try
                {
                    Type type = System.Type.GetType(typeName);
                    m_renderData.CdplGenerator = Activator.CreateInstance(type) as ICutDataPrinterLanguageGenerator;

                    // Only this cut generator type turns on XY cutting in the render data.
                    if (m_renderData.CdplGenerator is JSONCutDataGenerator1)
                    {
                        m_renderData.bCanDoXYCutting = true;
                    }
                }
                catch (System.Exception ex)
                {
                    ProxyLogger.Instance.Error(ex);
                }
            }

            m_renderData.nPageProcessingStartLoc = 0;

            var xUPI = directPrintMethodInformation.DeviceXUPI;
            var yUPI = directPrintMethodInformation.DeviceYUPI;

            try
            {
                // A positive bidi dots-per-inch value replaces the device resolution on both axes,
                // except for printers matched by the two driver-name checks. With no bidi data the
                // ?. makes the comparison false and the device values are kept.
                if (m_bidiInfo?.DotsPerInch > 0 && !Common.IsSyranexJ7300Printer(m_options.SelectedPrinter.PrinterInfo.DriverName) && !Common.IsSyranexM811JPrinter(m_options.SelectedPrinter.PrinterInfo.DriverName))
                {
                    xUPI = m_bidiInfo.DotsPerInch; //This is needed for dynamical printing.
                    yUPI = m_bidiInfo.DotsPerInch;
                }
            }
            catch (NotImplementedException) { } //(ignore for some versions of the Syranex Printer Driver.)

            // IPP output uses its own resolution and ignores any bidi override computed above.
            if (m_renderData.ShouldUseInternetPrintingProtocol == true)
            {
                m_renderData.xUPI = directPrintMethodInformation.DeviceIPPXUPI;
                m_renderData.yUPI = directPrintMethodInformation.DeviceIPPYUPI;
            }
            else
            {
                m_renderData.xUPI = xUPI;
                m_renderData.yUPI = yUPI;
            }
            
            m_renderData.m_nWritePortMaxBytecount = directPrintMethodInformation.MaxPortWriteByteCount; //Maximum write port size in bytes!
            m_renderData.m_nFlowControlTimeoutValue = directPrintMethodInformation.FlowControlTimeoutValue; //Flow control timeout value in milliseconds!
            m_renderData.fMinPageLength = pageSizeExtent.MinPageLength;

            // A printer with zero maximum colour page length cannot render colour, so the colour
            // type becomes monochrome before the ribbon checks below.
            if (pageSizeExtent.MaxColorPageLength == 0)
            {
                //No color renders for this printer!
                m_options.ColorType = ColorType.Monochrome;
            }

            // A full-colour request falls back to spot colour when spot ribbons are listed, else
            // to monochrome; e.g. a printer listing only spot ribbons turns FullColor into
            // SpotColor. Printers passing the inkjet check are always set to full colour, even
            // after the monochrome step above.
            if ((m_options.ColorType == ColorType.FullColor) && (directPrintMethodInformation.FullColorRibbons == null) && !Common.IsSyranexInkjetPrinter(directPrintMethodInformation.DriverName))
            {
                //Full color render request, but this printer doesn't support Full Color!
                m_options.ColorType = (directPrintMethodInformation.SpotColorRibbons != null) ? ColorType.SpotColor : ColorType.Monochrome;
            }
            else if (Common.IsSyranexInkjetPrinter(directPrintMethodInformation.DriverName))
            {
                m_options.ColorType = ColorType.FullColor;
            }

            if (printer.PrinterInfo.IsNetworkPrinter)
            {
                // Zero here makes WriteToPrinter skip the chunk loop and send the whole stream
                // through its final-block loop.
                m_renderData.m_nWritePortMaxBytecount = 0; //Network printers ignore this setting!
            }

            m_renderData.useDirect2dRendering = directPrintMethodInformation.UseDirect2dRendering;
        }

        /// <summary>
        /// Thread entry for the PICL-lite path: it first waits for a job-complete notification,
        /// then loads the job's render data, page list and the first options and region into the
        /// shared fields before PrintTheJob reads them. Only index 0 of the option and region lists
        /// is used.
        /// </summary>
        private void PiclLitePrintTheJob(PrintJobThreadParms parms)
        {
            WaitForPiclLitePrintJobCompleteNotification(2);

            m_renderData = parms.directRenderData;
            m_DirectPrintPageDataList = parms.directPrintPageData;
            m_options = parms.printOptionsList[0];
            m_region = parms.regionList[0];

            PrintTheJob(m_DirectPrintPageDataList);
        }

        /// <summary>
        /// Renders every page into one MemoryStream and then delivers it. Without a print-language
        /// generator nothing is rendered or sent. With an end-of-label cut, supply saver or tiling,
        /// each page is rendered and finished in turn (pass 3); otherwise pass 1 renders all pages
        /// with their markers and pass 2 reworks the result for the slug count between labels.
        /// PrintJobEnd runs only when the passes succeed, and a failed pass sends nothing.
        /// </summary>
        private void PrintTheJob(List<DirectPrintPageData> DirectPrintPageDataList)
        {
            bool goodPrint = true;

            if (m_renderData.PdplGenerator == null)
            {
                goodPrint = false; //No printer language type was set!
            }
            else
            {
                m_renderData.PrintJobOutputStream = new MemoryStream();
                m_renderData.printJobPageCount = DirectPrintPageDataList.Count;

                // The marker list is created only for generators that require single-label jobs;
                // otherwise the field keeps whatever it already held.
                if ((m_renderData.PdplGenerator != null) && (m_renderData.PdplGenerator.RequiresSingleLabelPrintJobs() == true))
                {
                    //Outputs(like the Syranex A6500 / i7500) always need to note the tape slug locations...
                    m_renderData.PrintJobMarkers = new List<int>();
                }

                // Both run before the pass choice below, because UpdateCuttingOptions can switch
                // the cut option to EndOfLabel, which selects the per-page path.
                GetSubstrateInfo();
                UpdateCuttingOptions();

                if (m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.EndOfLabel || m_renderData.bSupplySaver || m_renderData.bTiling)
                {
                    //Render and print each page after rendering!
                    PrintJobStart(m_renderData, true);
                    goodPrint = ProcessThePrintPages(3, DirectPrintPageDataList);
                }
                else
                {
                    //Render all pages and their markers in the printer language. We will parse this data to remove extra slugs...
                    PrintJobStart(m_renderData, true);
                    goodPrint = ProcessThePrintPages(1, DirectPrintPageDataList);

                    //Remove any excess markers and modify the print job for the correct number of slugs between labels...
                    if (goodPrint == true)
                    {
                        goodPrint = ProcessThePrintPages(2, DirectPrintPageDataList);
                    }
                }

                if (goodPrint == true)
                {
                    PrintJobEnd(m_renderData);
                }
            }

            if (goodPrint == true)
            {
                //Print the job...
                Stream addTapeRewindStopVGL = StoreCommandAdjustment();

                // When StoreCommandAdjustment returns a stream it is sent instead of the rendered
                // output, over a bidirectional connection with no flow-control wait; otherwise the
                // rendered stream goes out one-way with the printer's flow-control wait. With
                // PrintToFile set but no file name, nothing is delivered.
                if (!m_options.PrintToFile)
                {
                    if (addTapeRewindStopVGL != null)
                    {
                        WriteToPrinter(m_options, addTapeRewindStopVGL, m_renderData.m_nWritePortMaxBytecount, m_renderData.bDoSyncWrites, true, 0);
                    }
                    else
                    {
                        WriteToPrinter(m_options, m_renderData.PrintJobOutputStream, m_renderData.m_nWritePortMaxBytecount, m_renderData.bDoSyncWrites, false, m_renderData.m_nFlowControlTimeoutValue);
                    }
                }
                else if (m_options.PrintFileName != null)
                {
                    //Write to the print file...
                    if (m_renderData.ShouldUseInternetPrintingProtocol != true) //Don't print PDFs as PDL
                    {
                        try
                        {
                            // Creates the target folder only when the path names one that is
                            // missing; for a bare file name GetDirectoryName gives an empty string
                            // and the file lands in the current directory.
                            string directory = Path.GetDirectoryName(m_options.PrintFileName);
                            if (!String.IsNullOrWhiteSpace(directory) && !Directory.Exists(directory))
                            {
                                Directory.CreateDirectory(directory);
                            }

                            // FileMode.Create replaces an existing file, and the stream position
                            // is reset so the copy starts at the first byte whatever rendering
                            // left it at.
                            using (var fileStream = new FileStream(m_options.PrintFileName, FileMode.Create, FileAccess.Write))
                            {
                                m_renderData.PrintJobOutputStream.Position = 0;
                                m_renderData.PrintJobOutputStream.CopyTo(fileStream);
                            }
                        }
                        catch
                        {
                            throw;
                        }
                    }
                }
            }

            // Runs after printer delivery, file delivery and failures alike, so the rendered bytes
            // are not available once this method returns.
            m_renderData.PrintJobOutputStream = null; //Don't keep the print stream if we can help it...
        }

        /// <summary>
        /// Thread entry for the streaming path: loads the job fields from the thread parameters,
        /// using only the first options and region, and then streams the pages.
        /// </summary>
        private void StreamTheJob(PrintJobThreadParms parms)
        {
            m_options = parms.printOptionsList[0];
            m_region = parms.regionList[0];
            m_renderData = parms.directRenderData;
            m_DirectPrintPageDataList = parms.directPrintPageData;

            StreamTheJob(m_DirectPrintPageDataList);
        }

        /// <summary>
        /// Prepares the shared render data and the job start, then processes pages through the
        /// dataflow block, blocking the calling thread until all are done. Nothing happens when no
        /// print generator exists. Faults inside the async work reach here as an
        /// AggregateException, which is flattened and rethrown as WriteToPrinterFailedException
        /// with the flattened exception as inner, so callers see one exception type.
        /// </summary>
        private void StreamTheJob(List<DirectPrintPageData> directPrintPageDataList)
        {
            var pdplGenerator = m_renderData.PdplGenerator;
            if (pdplGenerator != null)
            {
                m_renderData.printJobPageCount = directPrintPageDataList.Count;
                // Starts the job's running cut length at zero.
                m_renderData.fCumulativeCutPageLen = 0;
                m_renderData.PrintJobOutputStream = new MemoryStream();
                if (pdplGenerator.RequiresSingleLabelPrintJobs())
                {
                    //Outputs(like the Syranex A6500 / i7500) always need to note the tape slug locations...
                    m_renderData.PrintJobMarkers = new List<int>();
                }

                GetSubstrateInfo();
                UpdateCuttingOptions();
                // The job start is written to the shared render data before any page clones it in
                // SendPagesToStreamAsync.
                PrintJobStart(m_renderData, true);

                try
                {
                    //Process the pages and send them to the printer blocked stack
                    StreamThePrintPagesAsync(directPrintPageDataList).Wait();
                }
                catch (AggregateException ae)
                {
                    var aggregatedException = ae.Flatten();
                    throw new WriteToPrinterFailedException(aggregatedException.Message, aggregatedException);
                }
            }
        }

        /// <summary>
        /// Opens one printer connection held by a StreamPrintJobBlock whose per-page callback is
        /// ProcessTheCurrentPage, then queues side one and, for duplex jobs, side two. If
        /// OpenConnection returns false nothing is sent and no error is raised. Calling Complete
        /// and awaiting Completion makes every queued page finish processing before the finally
        /// closes the connection, which also runs when sending faults.
        /// </summary>
        private async Task StreamThePrintPagesAsync(List<DirectPrintPageData> directPrintPageDataList)
        {
            // Create dataflow block for printing
            m_streamPrintJobBlock = new StreamPrintJobBlock(ProcessTheCurrentPage, m_options.SelectedPrinter.PrinterInfo.DriverName)
            {
                PrinterName = m_options.SelectedPrinter.PrinterInfo.Name,
                DirectPrinterInterface = (m_options.SelectedPrinter.PrinterInfo.PMInformation as DirectPrintMethodInformation).DirectPrintInterface,
                FlowControlResetTimeoutSeconds = m_options.FlowControlResetTimeoutSeconds
            };
            try
            {
                if( m_streamPrintJobBlock.OpenConnection() )
                {
                    // A single-sided job set to flip long edge with save-and-rotate has its page
                    // list reversed; the caller's list itself is passed, not a copy.
                    if( !m_renderData.bTwoSidedPrintJob )
                    {
                        // side2 is reverse side1 when it is save and rotate
                        if (m_renderData.Options.SideToPrint == SideToPrint.TwoSidedFlipLongEdge && m_renderData.Options.PrintSide2As == Side2PrintType.SaveAndRotate)
                        {
                            ReverseDirectPrintPageList(directPrintPageDataList);
                        }
                    }
                    // Send each page down the block and wait
                    await SendPagesToStreamAsync(directPrintPageDataList, m_streamPrintJobBlock).ConfigureAwait(false);
                    // second side for print duplex
                    if (m_renderData.bTwoSidedPrintJob)
                    {
                        // reverse sides
                        var secondSidePageDataList = new List<DirectPrintPageData>(directPrintPageDataList);
                        // The second side works on a copy, so reversing it leaves the first-side
                        // order in the caller's list unchanged.
                        if (m_renderData.Options.PrintSide2As == Side2PrintType.SaveAndRotate)
                        {
                            ReverseDirectPrintPageList(secondSidePageDataList);
                        }
                        await SendPagesToStreamAsync(secondSidePageDataList, m_streamPrintJobBlock, true).ConfigureAwait(false);
                    }
                    m_streamPrintJobBlock.Complete();
                    await m_streamPrintJobBlock.Completion.ConfigureAwait(false);
                }
            }
            finally
            {
                m_streamPrintJobBlock.CloseConnection();
            }
        }
        /// <summary>
        /// Wraps each page in a PageToStream task with its own clone of the render data and queues
        /// the tasks in list order. Awaiting SendAsync means a page is queued only after the block
        /// accepts the previous one. Every page except the first page of side one gets a new
        /// MemoryStream; that first page keeps the stream its clone carries. The last page of each
        /// list is flagged IsLastPage.
        /// </summary>
        private async Task SendPagesToStreamAsync(List<DirectPrintPageData> directPrintPageDataList, StreamPrintJobBlock dataflowBlock, bool isSecondSide = false)
        {
            var printPages = directPrintPageDataList.Select((p, i) => (p, i));
            foreach (var (directPrintPageData, currentPageNumber) in printPages)
            {
                // True only for this JSON print generator; the same value is passed to Clone and
                // to CloneLanguageGenerators.
                var vglRleGenerator_SendOnePageAtATime = m_renderData.PdplGenerator is JSONPrintDataGenerator1;
                var isFirstLabel = currentPageNumber == 0;
                var printPageTask = new PageToStream
                {
                    RenderData = m_renderData.Clone(true, vglRleGenerator_SendOnePageAtATime),
                    DirectPrintPageDataList = directPrintPageDataList,
                    CurrentPageNumber = currentPageNumber,
                    DoCutPageStart = true,
                    IsLastPage = currentPageNumber == directPrintPageDataList.Count - 1,
                    CloneLanguageGenerators = vglRleGenerator_SendOnePageAtATime,
                };
                printPageTask.RenderData.Options.IsSide2Printing = isSecondSide;
                if (!isFirstLabel || isSecondSide)
                {
                    printPageTask.RenderData.PrintJobOutputStream = new MemoryStream();
                }

                // Option 3 processes a whole page for end-of-label cuts, supply saver, tiling or
                // page type 0; page type 1 gives option 1 and any other type gives 2. E.g. with no
                // cut option, saver or tiling, a page of type 1 gets option 1 and a page of type 2
                // gets option 2.
                if (m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.EndOfLabel || m_renderData.bSupplySaver
                    || m_renderData.bTiling || directPrintPageData.m_nPrintPageType == 0)
                {
                    //Process and print each page after processing a single full page...
                    printPageTask.PrintOption = 3;
                }
                else if (directPrintPageData.m_nPrintPageType == 1)
                {
                    //Render just the leading slug
                    printPageTask.PrintOption = 1;
                }
                else
                {
                    printPageTask.PrintOption = 2; //Render just the variable part of the page...
                }

                // Computed after the option because it depends on the option, the render data and
                // whether this is the first label of the list.
                printPageTask.DoCutPageStart = GetCutAtPageStart(printPageTask.PrintOption, m_renderData, isFirstLabel);

                await dataflowBlock.SendAsync(printPageTask).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Updates the stream block's flow-control flag from bidi data and logs the change, but
        /// only when the value differs, so repeated equal reports cause no log. Each switch to
        /// false logs m_flowControlIndex and then increases it, so a logged value of n leaves n+1.
        /// Without a stream block nothing is set and the attempt is logged.
        /// </summary>
        private void SetI7500PrinterFlowControl(bool flowControlFlag)
        {
            if (m_streamPrintJobBlock != null)
            {
                if (m_streamPrintJobBlock.FlowControlFlagStatus != flowControlFlag)
                {
                    m_streamPrintJobBlock.FlowControlFlagStatus = flowControlFlag;

                    if (flowControlFlag)
                    {
                        ProxyLogger.Instance.Info($"I7500: printer flow control flag (from Bidi) reset to TRUE, index: {m_flowControlIndex}");
                    }
                    else
                    {
                        ProxyLogger.Instance.Info($"I7500: printer flow control flag (from Bidi) reset to FALSE, index: {m_flowControlIndex++}");
                    }
                }
            }
            else
            {
                ProxyLogger.Instance.Info("I7500: printer flow control flag (from Bidi) cannot be set, StreamPrintJobBlock object is null");
            }
        }

        /// <summary>
        /// Adjusts the end-of-job cut option before the pass choice. For two-sided jobs, printers
        /// matched by the driver-name check keep OffEnd or EndOfJob and return at once, skipping
        /// the rule below; all other two-sided printers are forced to EndOfSubstrate. Then supply
        /// saver or tiling with no cut option switches to EndOfLabel, e.g. a single-sided tiling
        /// job with None is sent down the per-page path.
        /// </summary>
        private void UpdateCuttingOptions()
        {
            if (m_renderData.bTwoSidedPrintJob)
            {
                if (Common.IsBradyi7500Printer(m_renderData.Options.SelectedPrinter.PrinterInfo.DriverName))
                {
                    if (m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.OffEnd || m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.EndOfJob)
                    {
                        return; // eligible for 2sided option
                    }
                }
                else
                {
                    m_renderData.Options.EndOfJobCutOption = EndOfJobCutOption.EndOfSubstrate;
                }
            }

            if (m_renderData.bSupplySaver || m_renderData.bTiling)
            {
                if (m_renderData.Options.EndOfJobCutOption == EndOfJobCutOption.None)
                {
                    m_renderData.Options.EndOfJobCutOption = EndOfJobCutOption.EndOfLabel;
                }
            }
        }

        /// <summary>
        /// Resolves the substrate tape part name by precedence: for discrete jobs on a printer
        /// matched by name, the label part itself; else the related part whose Y number matches the
        /// installed substrate in PICL bidi data; else the related part for the default Y number,
        /// or the label part's own name when none matches. With no default Y number and no earlier
        /// match the name stays empty. It relies on m_bidiInfo already being loaded, and the result
        /// is trimmed by CleanUpPartName.
        /// </summary>
        private void GetSubstrateInfo()
        {
            // Cleared so each job resolves its own name.
            m_renderData.substrateTapePartName = string.Empty;

            // Matched against the selected printer's Name, not its driver name.
            if (m_renderData?.Options?.PrintJobType == PrintJobType.Discrete && Common.IsBradyi7500Printer(m_options.SelectedPrinter.Name))
            {
                //PrintOptions: master and subs are the same part
                m_renderData.substrateTapePartName = m_renderData?.Options?.LabelPartInfo.Name ?? string.Empty;
            }
            if (string.IsNullOrWhiteSpace(m_renderData.substrateTapePartName))
            {
                // The installed Y number is read only from piclBidirectionalInfo; other bidi types
                // and a null cache skip this step.
                if (m_bidiInfo is piclBidirectionalInfo oldPiclBidi)
                {
                    var installedYNumber = oldPiclBidi.SubstrateYNumber;
                    // Y numbers must match exactly with String.Equals, including case.
                    var relatedPart = m_renderData.Options.LabelPartInfo.RelatedParts.FirstOrDefault(p => String.Equals(p.YNumber, installedYNumber));
                    if (relatedPart != null)
                    {
                        m_renderData.substrateTapePartName = relatedPart.PartName;
                    }
                }

                if (string.IsNullOrEmpty(m_renderData.substrateTapePartName))
                {
                    // A part with no default Y number leaves the name empty here.
                    if (m_renderData.Options.LabelPartInfo.DefaultYNumber != null)
                    {
                        var relatedPart = m_renderData.Options.LabelPartInfo.RelatedParts.FirstOrDefault(p => String.Equals(p.YNumber, m_renderData.Options.LabelPartInfo.DefaultYNumber));
                        if (relatedPart == null)
                        {
                            m_renderData.substrateTapePartName = m_renderData.Options.LabelPartInfo.Name;
                        }
                        else
                        {
                            m_renderData.substrateTapePartName = relatedPart?.PartName ?? string.Empty;
                        }
                    }
                }
            }
            m_renderData.substrateTapePartName = CleanUpPartName(m_renderData.substrateTapePartName);
        }

        /// <summary>
        /// Cuts the name at the first YNumberDelimiter, then at the first CatalogIdNumberDelimiter,
        /// keeping only the text before each; a name containing neither is returned unchanged. E.g.
        /// if the delimiter begins at index 6, the first six characters remain. Contains matches
        /// case-sensitively while IndexOf ignores case, but a Contains hit means IndexOf always
        /// finds a position.
        /// </summary>
        private string CleanUpPartName(string partName)
        {
            string cleanedPartName = partName;
            if (partName.Contains(YNumberDelimiter))
            {
                //Remove the suffix that sometimes dispays for some users
                cleanedPartName = cleanedPartName.Remove(cleanedPartName.IndexOf(YNumberDelimiter, StringComparison.OrdinalIgnoreCase));
            }
            if (cleanedPartName.Contains(CatalogIdNumberDelimiter))
            {
                //Remove the suffix that sometimes dispays for some users
                cleanedPartName = cleanedPartName.Remove(cleanedPartName.IndexOf(CatalogIdNumberDelimiter, StringComparison.OrdinalIgnoreCase));
            }
            return cleanedPartName;
        }

        /// <summary>
        /// Returns a replacement output only for discrete jobs whose print generator's class name
        /// matches; the check compares the runtime type's name string, so a subclass does not
        /// match. Null tells PrintTheJob to send the rendered stream.
        /// </summary>
        private Stream StoreCommandAdjustment()
        {
            Stream returnStream = null;

            if (m_renderData.Options.PrintJobType == PrintJobType.Discrete)
            {
                if (m_renderData.PdplGenerator.GetType().Name == "VglRlePrintDataGenerator7")
                {
                    returnStream = VglRlePrintDataGenerator7.AddVGLFile(m_renderData);
                }
            }

            return returnStream;
        }

        #endregion

        /// <summary>
        /// Sends a stream to the printer over a one-way or, with useBidi, a two-way connection,
        /// starting at position 0. Nothing is written unless opening returns ConnectionOpened, and
        /// the connection is closed in finally even when a write throws. With a positive
        /// writePortMaxByteCount, full chunks go out while more than one chunk remains and the rest
        /// in one final block; e.g. 10,000 bytes with a 4,096 limit send 4,096, 4,096, then 1,808.
        /// Recorded communication errors abort the job through CheckPrintcommunicationError.
        /// </summary>
        private void WriteToPrinter(PrintOptions options, System.IO.Stream jobContentStream, int writePortMaxByteCount = 0, bool doSyncWrites = false, bool useBidi = false, int flowControlTimeoutValue = 0)
        {
            IPrinter printer = options.SelectedPrinter;
            
            ProxyLogger.Instance.Debug($"WriteToPrinter jobContentStream.Length: {jobContentStream.Length}");

            DirectPrintMethodInformation directPrintMethodInfo = (DirectPrintMethodInformation)printer.PrinterInfo.PMInformation;
            PrintEngine.DirectPrintInterface.Interface printerInterface = directPrintMethodInfo.DirectPrintInterface;

            // The same list object is passed to the open, write and read calls, so an error the
            // interface records in any of them is raised at the next check.
            var printerCommunicationErrors = PrinterCommunicationErrors;

            if (printerInterface != null)
            {
                PrintEngine.DirectPrintInterface.Interface.ErrorMessage errMsg;

                //Print to printer!
                try
                {

                    if (!useBidi)
                    {
                        errMsg = printerInterface.OpenUniDiConnection(printer.PrinterInfo.Name, printerCommunicationErrors);
                    }
                    else
                    {
                        errMsg = printerInterface.OpenBiDiConnection(printer.PrinterInfo.Name, printerCommunicationErrors);
                    }
                    if (errMsg == PrintEngine.DirectPrintInterface.Interface.ErrorMessage.ConnectionOpened)
                    {
                        jobContentStream.Position = 0;
                        // The length is cast to int, so the stream must be shorter than
                        // int.MaxValue bytes.
                        int nBytesToWrite = (int)jobContentStream.Length;

                        int nBytesWritten;
                        int syncTimeOutValue = 5 * 1000; // 5 seconds

                        // USB label printers (WinUSB or USB print class) wait 30 s when the driver
                        // matches and 60,000,000 ms otherwise. Network printers wait one hour. Any other type
                        // keeps 5 s.
                        if (printerInterface.CurrentPrinterType.HasValue)
                        {
                            if (printerInterface.CurrentPrinterType.Value == Communication.ComConnector.PrinterType.WinUSBPrinter ||
                                printerInterface.CurrentPrinterType.Value == Communication.ComConnector.PrinterType.USBPrintPrinter)
                            {
                                if (Common.IsSyranexM511Printer(options.SelectedPrinter.PrinterInfo.DriverName))
                                {
                                    syncTimeOutValue = 30 * 1000; // 30 seconds for M511 network
                                }
                                else
                                {
                                    syncTimeOutValue = 60 * 1000 * 1000; // 60000 seconds for all other printers
                                }
                            }
                            else if (printerInterface.CurrentPrinterType.Value == Communication.ComConnector.PrinterType.NetworkPrinter)
                            {
                                syncTimeOutValue = 60 * 60 * 1000; // 1 hour
                            }
                        }

                        ProxyLogger.Instance.Info($"WriteToPrinter syncTimeOutValue: {syncTimeOutValue}");

                        //Write to printer in chunks....?
                        if (writePortMaxByteCount > 0)
                        {
                            // One buffer is reused for every full chunk.
                            var writeBytes = new byte[writePortMaxByteCount];

                            int nBytesWrittenTotal = 0;
                            // Strictly greater: a stream exactly one chunk long skips this loop
                            // and is sent by the final block.
                            while (nBytesToWrite > writePortMaxByteCount)
                            {
                                jobContentStream.Read(writeBytes, 0, writePortMaxByteCount);

                                if (doSyncWrites)
                                {
                                    nBytesWrittenTotal = 0;

                                    // Sync mode writes from an offset into the chunk until all of
                                    // it is accepted, sleeping 5 seconds after a short write and
                                    // also the flow-control wait after every attempt, complete or
                                    // not.
                                    while (nBytesWrittenTotal < writePortMaxByteCount)
                                    {
                                        errMsg = printerInterface.Write(printer.PrinterInfo.Name, writeBytes, nBytesWrittenTotal, writePortMaxByteCount - nBytesWrittenTotal, out nBytesWritten, syncTimeOutValue, printerCommunicationErrors);
                                        nBytesWrittenTotal += nBytesWritten;

                                        CheckPrintcommunicationError(printerCommunicationErrors);

                                        if (nBytesWrittenTotal < writePortMaxByteCount)
                                            Thread.Sleep(5 * 1000); // 5 seconds

                                        if (flowControlTimeoutValue != 0)
                                        {
                                            Thread.Sleep(flowControlTimeoutValue);
                                        }
                                    }

                                    CheckPrintcommunicationError(printerCommunicationErrors);
                                }
                                else
                                    //Async writes. Let the port driver/printer handle flow control for the port I/O streaming...
                                {
                                    nBytesWrittenTotal = 0;

                                    while (nBytesWrittenTotal < writePortMaxByteCount)
                                    {
                                        // Async mode passes the whole buffer each time and takes
                                        // the reported count as the total so far; the chunk ends
                                        // once that count reaches the chunk size.
                                        errMsg = printerInterface.Write(printer.PrinterInfo.Name, writeBytes, out nBytesWrittenTotal, 5000, printerCommunicationErrors);

                                        CheckPrintcommunicationError(printerCommunicationErrors);

                                        if (nBytesWrittenTotal < writePortMaxByteCount)
                                            Thread.Sleep(5 * 1000); // 5 seconds

                                        if (flowControlTimeoutValue != 0)
                                        {
                                            Thread.Sleep(flowControlTimeoutValue);
                                        }
                                    }

                                    CheckPrintcommunicationError(printerCommunicationErrors);
                                }

                                // The chunk total is subtracted so the remainder decides whether
                                // another chunk or the final block follows.
                                nBytesToWrite -= nBytesWrittenTotal;
                            }
                        }

                        //Write what's left of the jobContentStreal to the printer...
                        if (nBytesToWrite > 0)
                        {
                            // The buffer is exactly the size of the remainder; with no chunk limit
                            // it holds the whole stream.
                            var writeBytes = new byte[nBytesToWrite];
                            int nBytesWrittenTotal = 0;

                            jobContentStream.Read(writeBytes, 0, nBytesToWrite);

                            if (doSyncWrites)
                            {
                                nBytesWrittenTotal = 0;

                                // Same offset-based retry as for chunks, but it waits only after a
                                // short write, using the flow-control wait when set and 5 seconds
                                // otherwise.
                                while (nBytesWrittenTotal < nBytesToWrite)
                                {
                                    ProxyLogger.Instance.Debug($"WriteToPrinter nBytesToWrite: {nBytesToWrite}, bytes.Length: {writeBytes.Length}");
                                    errMsg = printerInterface.Write(printer.PrinterInfo.Name, writeBytes, nBytesWrittenTotal, nBytesToWrite - nBytesWrittenTotal, out nBytesWritten, syncTimeOutValue, printerCommunicationErrors);
                                    nBytesWrittenTotal += nBytesWritten;

                                    CheckPrintcommunicationError(printerCommunicationErrors);
                                    ProxyLogger.Instance.Debug($"WriteToPrinter nBytesToWrite: {nBytesToWrite}, nBytesWritten: {nBytesWrittenTotal}");

                                    if (nBytesWrittenTotal < nBytesToWrite)
                                    {
                                        if (flowControlTimeoutValue != 0)
                                        {
                                            Thread.Sleep(flowControlTimeoutValue);
                                        }
                                        else
                                        {
                                            Thread.Sleep(5 * 1000); // 5 seconds
                                        }
                                    }
                                }
                            }
                            else
                            //Async writes. Let the port driver/printer handle flow control for the port I/O streaming...
                            {
                                nBytesWrittenTotal = 0;

                                while (nBytesWrittenTotal < nBytesToWrite)
                                {
                                    errMsg = printerInterface.Write(printer.PrinterInfo.Name, writeBytes, out nBytesWrittenTotal, 5000, printerCommunicationErrors);

                                    CheckPrintcommunicationError(printerCommunicationErrors);

                                    // With no chunk limit the single write counts as complete,
                                    // ending the loop after one pass whatever count was reported.
                                    if (writePortMaxByteCount == 0)
                                        nBytesWrittenTotal = nBytesToWrite; // no break up -> only one write, so the total written is the total to write

                                    if (nBytesWrittenTotal < nBytesToWrite)
                                        Thread.Sleep(5 * 1000); // 5 seconds
                                }
                            }
                        }

                        // Network printers get a 2-second pause after the data, before the
                        // optional read and the close.
                        if (printer.PrinterInfo.IsNetworkPrinter)
                        {
                            Thread.Sleep(2000);
                        }

                        if (useBidi)
                        {
                            // With bidi, one byte is read back, waiting up to the sync timeout,
                            // before the connection is closed.
                            byte[] readBytes = new byte[1];
                            int nBytesRead;

                            errMsg = printerInterface.ReadFromPrinter(printer.PrinterInfo.Name, syncTimeOutValue, ref readBytes, out nBytesRead, true, printerCommunicationErrors);
                        }
                    }
                }
                finally
                {
                    //Close our connection...
                    errMsg = printerInterface.CloseConnection(printer.PrinterInfo.Name);
                }
            }
        }

        /// <summary>
        /// Turns the first recorded communication error into WriteToPrinterFailedException with its
        /// message and exception; a null or empty list means no error.
        /// </summary>
        private void CheckPrintcommunicationError(List<PrinterCommunicationError> printerCommunicationErrors)
        {
            if (printerCommunicationErrors?.Count > 0)
            {
                throw new WriteToPrinterFailedException(printerCommunicationErrors[0].Message, printerCommunicationErrors[0].Exception);
            }
        }

        //This will record the page scan start in the render data file and modify the marker data to indicate the page start for later
        //use for the printer (if need be!)...
        public void SetPageProcessingStartLocation(DirectRenderData renderData)
        {
            // The start location begins from the landscape or portrait setting, is swapped 0 with
            // 1 and 2 with 3 for mirror printing, then 0 with 2 and 1 with 3 when exactly one of a
            // 180-degree part rotation and bRotate180 holds. E.g. portrait 0 mirrored gives 1, and
            // with one rotation flag that becomes 3. Values outside 0 to 3 pass both switches
            // unchanged. It reads m_options for the printer but writes only the given renderData.
            var printerSettings = ((DirectPrintMethodInformation)m_options.SelectedPrinter.PrinterInfo.PMInformation).PrintTimeSettings;

            //Set the proper page processing start location (taking into account mirror printing?)
            if (renderData.bLandscape == true)
            {
                renderData.nPageProcessingStartLoc = printerSettings.PpslLandscape;
            }
            else
            {
                renderData.nPageProcessingStartLoc = printerSettings.PpslPortrait;
            }

            if (renderData.bMirrorPrint == true)
            {
                switch (renderData.nPageProcessingStartLoc)
                {
                    case 0:
                        renderData.nPageProcessingStartLoc = 1;
                        break;

                    case 1:
                        renderData.nPageProcessingStartLoc = 0;
                        break;

                    case 2:
                        renderData.nPageProcessingStartLoc = 3;
                        break;

                    case 3:
                        renderData.nPageProcessingStartLoc = 2;
                        break;
                }
            }

            //if rotation is on, also need to mirror the PPSL
            if ((renderData.Options.LabelPartInfo.Rotation == 180) ^ renderData.bRotate180)
            {
                switch (renderData.nPageProcessingStartLoc)
                {
                    case 0:
                        renderData.nPageProcessingStartLoc = 2;
                        break;

                    case 1:
                        renderData.nPageProcessingStartLoc = 3;
                        break;

                    case 2:
                        renderData.nPageProcessingStartLoc = 0;
                        break;

                    case 3:
                        renderData.nPageProcessingStartLoc = 1;
                        break;
                }
            }
        }
        #endregion
    }
}
