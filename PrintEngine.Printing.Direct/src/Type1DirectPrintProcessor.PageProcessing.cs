/*
 * Builds one print-data entry per paginator page, checks each entry against the installed supply,
 * optionally tiles oversized pages or applies supply saver, and then streams label drawing and cut
 * data for every entry into the print job. ProcessThePrintPages drives the output: it either walks
 * the list one page at a time or splits it into sections rendered in parallel on clones of
 * m_renderData, and for two-sided jobs it repeats the pass for side 2. In the parallel path the
 * first section writes straight into the job's output stream, while every later section writes
 * into its own MemoryStream that is appended in page order afterwards. A cut-page-start flag is
 * passed by ref through every page call, so a cut page is opened once, shared by following pages,
 * and closed by CutPageEnd when the job finishes. CheckIfLabelsFitOnInstalledSupply sets the size
 * error flags that CheckForPrintJobOptions later reads to decide between tiling and supply saver.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using PrintEngine.Common;
using PrintEngine.PrinterServices;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using PrintEngine.Logging;
using PrintEngine.Printing.Direct.Streaming;
using PrintEngine.Serialization;
using System.Threading.Tasks;
using Syranex.Printing.Core;
using PrintEngine.PrinterServices.DirectPrint;

namespace PrintEngine.Printing.Direct
{
    public partial class Type1DirectPrintProcessor : IPrintProcessor
    {
        #region Job Processing Core Section
        /// <summary>
        /// Call this to get the printer ready to receive data
        /// </summary>
        private bool ProcessThePrintPages(int nPrintOption, List<DirectPrintPageData> DirectPrintPageDataList)
        {
            // atPageStart is the cut-page-start flag: true means no cut page is open, so the next
            // cut pass calls CutPageStart; ProcessTheCurrentPage clears it when it opens one and
            // sets it again when it closes one.
            bool doProcessing = true;
            bool atPageStart = true;
            m_renderData.fCumulativeCutPageLen = 0.0;
            // For single-pass jobs that are double-sided with side 2 upside down, the page order
            // and each page's label sets are reversed before printing; two-sided jobs instead
            // reverse between the side 1 and side 2 passes.
            if (!m_renderData.bTwoSidedPrintJob)
            {
                if (m_renderData.Options.SideToPrint == SideToPrint.DoubleSided && m_renderData.Options.PrintSide2As == Side2PrintType.UpsideDown)
                {
                    ReverseDirectPrintPageList(DirectPrintPageDataList);
                }
            }
            
            // Parallel rendering starts at labelLowerBoundParallelMinPageThreshold pages, with
            // about labelLowerBoundThreadSplitThreshold pages per section; software IPP lowers
            // these to 2 and 1, so any job of two or more pages goes parallel unless the generator
            // requires single-label jobs.
            int labelLowerBoundThreadSplitThreshold = MinLabelsPerThreadThreshold; ;
            int labelLowerBoundParallelMinPageThreshold = MinLabelsInJobThreshold;

            if (m_renderData.ShouldUseSoftwareIPP == true)
            {
                labelLowerBoundThreadSplitThreshold = 1;
                labelLowerBoundParallelMinPageThreshold = 2;
            }

            // When this file exists, its first line replaces the minimum page count for parallel
            // rendering and its second line replaces the labels-per-thread value; int.TryParse
            // writes 0 into the target when a line does not parse.
            if (File.Exists(@"c:\temp\parallelsettings.txt"))
            {
                var settings = File.ReadAllLines(@"c:\temp\parallelsettings.txt");
                int.TryParse(settings[0], out labelLowerBoundParallelMinPageThreshold);
				int.TryParse(settings[1], out labelLowerBoundThreadSplitThreshold);
            }

			int currentPageNumber = 0;
            // With IPP and collation only the first Count / LabelCopies entries are walked, e.g.
            // 12 entries with 3 copies gives 4 pages; without collation the loop below steps by
            // LabelCopies, visiting indexes 0, 3, 6 and 9 of the same 12 entries.
            int limit = DirectPrintPageDataList.Count;
            if (m_renderData.ShouldUseInternetPrintingProtocol == true)
            {
                if (m_renderData.Options.Collate == true)
                {
                    limit = DirectPrintPageDataList.Count / m_renderData.Options.LabelCopies;
                }
            }

            // The parallel branch renders the whole list and does not use limit.
            if (DirectPrintPageDataList.Count >= labelLowerBoundParallelMinPageThreshold && !m_renderData.PdplGenerator.RequiresSingleLabelPrintJobs())
            {
                //use threads and disable CutPageStart
                doProcessing = ProcessPagesInParallel(DirectPrintPageDataList, labelLowerBoundThreadSplitThreshold, nPrintOption, ref atPageStart);
            }

            else
                for ( ; currentPageNumber < limit && doProcessing == true; )
                {
                    // For two driver names the print job is ended and started again before every
                    // page after the first; the two names pass different values to PrintJobStart.
                    if (currentPageNumber > 0)
                    {
                        if (m_renderData.Options.SelectedPrinter.PrinterInfo.DriverName == "M211")
                        {
                            //restart the print job for every page on the M211 series
                            PrintJobEnd(m_renderData);
                            PrintJobStart(m_renderData, true);
                        }
                        else if (m_renderData.Options.SelectedPrinter.PrinterInfo.DriverName == "M511")
                        {
                            PrintJobEnd(m_renderData);
                            PrintJobStart(m_renderData, false);
                        }
                    }
                    // In the sequential path the page number and the list index are the same
                    // value.
                    doProcessing = ProcessTheCurrentPage(m_renderData, nPrintOption, DirectPrintPageDataList, currentPageNumber, currentPageNumber, ref atPageStart);

                    if (m_renderData.ShouldUseInternetPrintingProtocol == true)
                    {
                        if (m_renderData.Options.Collate == true)
                        {
                            currentPageNumber++;
                        }

                        else
                            currentPageNumber += m_renderData.Options.LabelCopies;
                    }
                    else
                        currentPageNumber++;
                }

            // The side 2 pass restarts numbering at 0, reverses the list for upside-down printing,
            // and sets IsSide2Printing so ProcessTheCurrentPage numbers side 2 pages after all
            // side 1 pages.
            if (m_renderData.bTwoSidedPrintJob)
            {
                currentPageNumber = 0;
                if (m_renderData.Options.PrintSide2As == Side2PrintType.UpsideDown)
                {
                    ReverseDirectPrintPageList(DirectPrintPageDataList);
                }

                m_renderData.Options.IsSide2Printing = true;

                if (DirectPrintPageDataList.Count >= labelLowerBoundParallelMinPageThreshold && !m_renderData.PdplGenerator.RequiresSingleLabelPrintJobs())
                {
                    //use threads and disable CutPageStart
                    doProcessing = ProcessPagesInParallel(DirectPrintPageDataList, labelLowerBoundThreadSplitThreshold, nPrintOption, ref atPageStart, 
                        isPrintSecondSide: true);
                }

                else
                    for (; currentPageNumber < DirectPrintPageDataList.Count && doProcessing == true;)
                    {
                        doProcessing = ProcessTheCurrentPage(m_renderData, nPrintOption, DirectPrintPageDataList, currentPageNumber, currentPageNumber, ref atPageStart);
                        currentPageNumber++;
                    }
            }

            // A cleared flag means the last cut page is still open, so it is closed here once for
            // the whole job and the cumulative cut length is reset.
            if (doProcessing && !atPageStart)
            {
                CutPageEnd(m_renderData);
                m_renderData.fCumulativeCutPageLen = 0;
            }

            return doProcessing;
        }

        private bool ProcessPagesInParallel(List<DirectPrintPageData> directPrintPageDataList, int desiredLabelsPerThread, int printOption, ref bool bDoCutPageStart, bool isPrintSecondSide = false)
        {
            // Worked example with 10 pages and 3 labels per thread on an 8-core machine: totalWork
            // is ceil(10/3) = 4, tasksToRun is min(8, 4) = 4, and labelsPerThread is ceil(10/4) =
            // 3, giving sections starting at 0, 3, 6 and 9 with 3, 3, 3 and 1 pages.
            int totalWork = (int)Math.Ceiling((double)directPrintPageDataList.Count / (double)desiredLabelsPerThread);

            int tasksToRun = Math.Min(Environment.ProcessorCount, totalWork);

            int labelsPerThread = (int)Math.Ceiling((double)directPrintPageDataList.Count / (double)tasksToRun);

            // Sections are keyed by the index of their first page in the full list; the key later
            // sets the output order and identifies the first and last sections.
            Dictionary<int, List<DirectPrintPageData>> sourcePrintPagesSections = new Dictionary<int, List<DirectPrintPageData>>();

            //divide the pages into sections
            int sourcePrintPageIndex = 0;
            int firstStartingIndex = -1;
            int lastStartingIndex = -1;
            // Each pass copies the next labelsPerThread pages, or fewer for the final section,
            // into its own list.
            for (int taskCount = 0; taskCount < tasksToRun; taskCount++)
            {
                int currentLabelsPerThread = labelsPerThread;
                //set starting index of the page
                int currentStartingIndex = taskCount * labelsPerThread;

                //do not go out of bound when creating last section
                if ((sourcePrintPageIndex + labelsPerThread) > directPrintPageDataList.Count)
                {
                    currentLabelsPerThread = directPrintPageDataList.Count - sourcePrintPageIndex;
                }

                // Rounding up can use the pages up before tasksToRun sections are built: 5 pages
                // over 4 tasks gives labelsPerThread 2 and sections at 0, 2 and 4 with 2, 2 and 1
                // pages, after which the remaining count is 0 and the loop stops at three
                // sections.
                if (currentLabelsPerThread == 0) break;

                DirectPrintPageData[] pagesToCopy = new DirectPrintPageData[currentLabelsPerThread];
                // Pages are copied into a new list, so inside a section the list index runs from 0
                // and differs from the page's position in the full job.
                directPrintPageDataList.CopyTo(currentStartingIndex, pagesToCopy, 0, currentLabelsPerThread);
                List<DirectPrintPageData> pagesToPrint = pagesToCopy.ToList();

                if (sourcePrintPagesSections.Count == 0)
                {
                    firstStartingIndex = currentStartingIndex;
                }

                sourcePrintPagesSections.Add(currentStartingIndex, pagesToPrint);

                sourcePrintPageIndex += currentLabelsPerThread;

                // The most recently built section is recorded as the last one. Its final
                // cut-start state is the one handed back to the caller.
                lastStartingIndex = currentStartingIndex;
            }

            // Workers add their finished streams under m_lockObj because this Dictionary is shared
            // by all worker threads.
            Dictionary<int, MemoryStream> sourceMemoryStreamSections = new Dictionary<int, MemoryStream>();

            ParallelOptions options = new ParallelOptions();
            options.MaxDegreeOfParallelism = tasksToRun;
            // The caller's cut flag is kept unless the last section succeeds, in which case that
            // section's final flag replaces it.
            bool tempCutPageStart = bDoCutPageStart;
            ParallelLoopResult loopResult = Parallel.ForEach(sourcePrintPagesSections, options, (keyValuePair, parallelLoopState) =>
            {

                // Once any section calls Stop, iterations that have not started yet return at once
                // without rendering.
                if (parallelLoopState.ShouldExitCurrentIteration)
                {
                    return;
                }

                try
                {
                    DirectRenderData cloneRenderData = null;
                    bool isFirstSection = keyValuePair.Key == firstStartingIndex;
                    // Each section chooses its own starting cut flag, because sections do not see
                    // the flag left by the section before them.
                    bool doCutAtPageStart = GetCutAtPageStart(printOption, m_renderData, isFirstSection);

                    // The first section writes into the job's output stream through its clone, so
                    // its entry is skipped when streams are copied below; every other section
                    // returns a MemoryStream that holds its whole output.
                    Stream ms = ProcessSection(keyValuePair, printOption, isFirstSection, ref doCutAtPageStart, out var ProcessedSectionSuccess,
                        out cloneRenderData, isPrintSecondSide) as MemoryStream;
                    // Only later sections drop their clone's stream reference; ms still holds the
                    // stream so it can be copied into the job output afterwards.
                    if (!isFirstSection)
                    {
                        cloneRenderData.PrintJobOutputStream = null;
                    }

                    // A failed section adds no stream and stops the loop, which makes
                    // loopResult.IsCompleted false and the method return false.
                    if (ProcessedSectionSuccess)
                    {
                        lock (m_lockObj)
                        {
                            sourceMemoryStreamSections.Add(keyValuePair.Key, ms as MemoryStream);
                            if(keyValuePair.Key == lastStartingIndex)
                            {
                                tempCutPageStart = doCutAtPageStart;
                            }
                        }
                    }
                    else
                    {
                        parallelLoopState.Stop();
                    }
                }
                catch (Exception e)
                {
                    // Any exception in a section is logged at Info level and stops the loop, so
                    // the method returns false instead of throwing.
                    ProxyLogger.Instance.Info("Error processing print section: " + e.Message);
                    parallelLoopState.Stop();
                }
                
            });

            // Sorting by starting index writes sections in page order no matter which thread
            // finished first; sections that failed have no entry and are left out.
            SortedDictionary<int, MemoryStream> sortedMemoryStreamSections =
                new SortedDictionary<int, MemoryStream>(sourceMemoryStreamSections);

            foreach (KeyValuePair<int, MemoryStream> keyValuePair in sortedMemoryStreamSections)
            {
                if (keyValuePair.Key != firstStartingIndex)
                {
                    // Each section stream is rewound before copying because writing left its
                    // position at the end, and it is disposed once it has been appended.
                    keyValuePair.Value.Position = 0;
                    keyValuePair.Value.CopyTo(m_renderData.PrintJobOutputStream);
                    keyValuePair.Value.Dispose();
                }
            }

            // Runs a full collection, waits for pending finalizers, then collects again, so
            // section streams and clones released above are finalized before returning.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            bDoCutPageStart = tempCutPageStart;
            return loopResult.IsCompleted;
        }

        /// <summary>
        /// Renders one section on its own clone of m_renderData, made with the JSON flag when the
        /// generator is JSONPrintDataGenerator1. Later sections get a fresh MemoryStream while the
        /// first keeps the job's stream. Pages are rendered in order, and on the first failing page
        /// the partial stream is returned with isSuccess false. The finally block releases the
        /// clone's Direct2D context, its generators for JSON printing and its print band, whether
        /// the section succeeded, failed or threw.
        /// </summary>
        private Stream ProcessSection(KeyValuePair<int,List<DirectPrintPageData>> pageDataInfo, int nPrintOption, bool isFirstSection,
            ref bool doCutAtPageStart, out bool isSuccess, out DirectRenderData clonedRenderData, bool printSecondSide = false)
        {
            clonedRenderData = null;
            bool isJSONPrinting = false;
            try
            {
                List<DirectPrintPageData> pageData = pageDataInfo.Value;
                int startIndex = pageDataInfo.Key;
                isSuccess = true;

                isJSONPrinting = this.m_renderData.PdplGenerator is JSONPrintDataGenerator1;

                //clone render data for that thread and create data for current thread
                clonedRenderData = m_renderData.Clone(true, isJSONPrinting);

                if (!isFirstSection)
                {
                    clonedRenderData.PrintJobOutputStream = new MemoryStream();
                }

                for (int i = 0; i < pageData.Count; i++)
                {
                    // currPageNumber is the page's position in the full job and drives page
                    // numbering and the collection interval, while i indexes into the section's
                    // own list.
                    int currPageNumber = i + startIndex;

                    isSuccess = ProcessTheCurrentPage(clonedRenderData, nPrintOption, pageData, currPageNumber, i, ref doCutAtPageStart);

                    if (!isSuccess)
                    {
                        return clonedRenderData.PrintJobOutputStream;
                    }
                }

                return clonedRenderData.PrintJobOutputStream;
            }
            finally
            {
                if (clonedRenderData != null) 
                {
                    // Close the 2D rendering context
                    if (clonedRenderData.IsDirect2dBeingUsed == true)
                    {
                        clonedRenderData.direct2dRenderContext?.Close();
                        clonedRenderData.direct2dRenderContext = null;
                    }

                    if (isJSONPrinting)
                    {
                        clonedRenderData.PdplGenerator = null;
                        clonedRenderData.CdplGenerator = null;
                    }

                    clonedRenderData.rtb_PrintBand = null;
                }
            }
        }

        /// <summary>
        /// Returns the starting cut-page-start flag for a section. The first section, and any job
        /// without a cut generator, start with true. Otherwise it reads nPrintPageType from the
        /// render data passed in, which in the parallel path is the shared m_renderData and not the
        /// section's clone, and returns false for regular-label, cut and cut-only both-type jobs,
        /// and for process-all jobs not using NonEndOfPage.
        /// </summary>
        private bool GetCutAtPageStart(int nPrintOption, DirectRenderData renderData, bool isFirstSection)
        {
            if (isFirstSection == true)
            {
                //always need to run for the first section
                return true;
            }

            if (renderData?.CdplGenerator == null)
            {
                //No cut data language supported, so no need to run to that logic
                return true;
            }

            if (renderData.nPrintPageType == (int)PrintPageType.REGULAR_LABEL 
                || renderData.nPrintPageType == (int)PrintPageType.CUT 
                || (renderData.nPrintPageType == (int)PrintPageType.BOTH_LABEL_AND_CUT 
                && nPrintOption == 2) // only cut
                // nPrintOption == 2 is ProcessCutOnly, and nPrintOption == 3 is ProcessAll
                || (nPrintOption == 3 && renderData.Options.EndOfJobCutOption != EndOfJobCutOption.NonEndOfPage))
            {
                //no need to process the function as it will cut and startpage and pageend is already done on all printable sections
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Reverses the page order and, in place, the label set of every page content entry;
        /// calling it twice restores the original order.
        /// </summary>
        private void ReverseDirectPrintPageList(List<DirectPrintPageData> directPrintPageDataList)
        {
            directPrintPageDataList.Reverse();
            foreach (DirectPrintPageData pageData in directPrintPageDataList)
            {
                foreach (DirectPrintPageStackData directPrintPageStackData in pageData.m_DirectPrintPageStackDataList)
                {
                    foreach (DirectPageContent pageContent in directPrintPageStackData.m_DirectPageContextList)
                    {
                        pageContent.LabelSet.Reverse();
                    }
                }
            }
        }

        /// <summary>
        /// Adapts a PageToStream request to the main overload, using its page number as both page
        /// number and list index, and copies the updated cut flag back into the request.
        /// </summary>
        private bool ProcessTheCurrentPage(PageToStream page)
        {
            bool doCutPageStart = page.DoCutPageStart;
            bool success = this.ProcessTheCurrentPage(page.RenderData, page.PrintOption, page.DirectPrintPageDataList,
                page.CurrentPageNumber, page.CurrentPageNumber, ref doCutPageStart);

            page.DoCutPageStart = doCutPageStart;

            return success;
        }

        /// <summary>
        /// Renders one page entry into renderData: it sets page size, page number, orientation and
        /// an effective page type, runs the label pass when nPrintOption asks for labels, then the
        /// cut pass when it asks for cuts and a cut generator exists. currentPageNumber is the
        /// page's position in the whole job and pageNumberIndex indexes directPrintPageDataList,
        /// which differ only inside parallel sections. The result is the label pass's result, or
        /// true when no label pass ran.
        /// </summary>
        private bool ProcessTheCurrentPage(DirectRenderData renderData
            , int nPrintOption
            , List<DirectPrintPageData> directPrintPageDataList
            , int currentPageNumber
            , int pageNumberIndex
            , ref bool bDoCutPageStart)
        {

            bool bSucceeded = true;

            // Every 256th page, e.g. pages 256 and 512, triggers a forced collection and finalizer
            // wait; page 0 is excluded.
            if (currentPageNumber > 0 && currentPageNumber % 256 == 0)
            { 
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            DirectPrintPageData pageData = directPrintPageDataList[pageNumberIndex];

            renderData.fPageWidth = pageData.m_OverallPageWidth;
            renderData.fPageHeight = pageData.m_OverallPageHeight;

            if (renderData.ShouldUseInternetPrintingProtocol==true)
            {
                if (renderData.Options.Collate==true)
                {
                    renderData.currentPagePrinting = pageNumberIndex+1;
                }
                else
                {
                    renderData.currentPagePrinting = currentPageNumber + 1;
                }
            }

            // Side 2 numbering continues after side 1: with 5 entries, side 2 index 0 becomes page
            // 6.
            if (renderData.Options.IsSide2Printing)
            {
                renderData.currentPagePrinting = currentPageNumber + directPrintPageDataList.Count + 1;
            }
            else
            {
                renderData.currentPagePrinting = currentPageNumber + 1;
            }

            // Only Landscape and Portrait change bLandscape; any other orientation keeps the value
            // from the previous page.
            if (pageData.m_PageOrientation == PageOrientation.Landscape)
            {
                renderData.bLandscape = true;
            }
            else if (pageData.m_PageOrientation == PageOrientation.Portrait)
            {
                renderData.bLandscape = false;
            }

            SetPageProcessingStartLocation(renderData);

            renderData.nPrintPageType = pageData.m_nPrintPageType;
            
            // Non-continuous regular labels are treated as die-cut when Common identifies the
            // selected printer's driver as one of two models; this check reads m_options, not
            // renderData.Options.
            if (renderData.nPrintPageType == (int)PrintPageType.REGULAR_LABEL && !renderData.Options.LabelPartInfo.IsContinuous)
            {
                if (Common.IsSyranexJ7300Printer(m_options.SelectedPrinter.PrinterInfo.DriverName) 
                    || Common.IsSyranexM811JPrinter(m_options.SelectedPrinter.PrinterInfo.DriverName))
                {
                    renderData.nPrintPageType = (int)PrintPageType.DIE_CUT_LABEL;
                }
            }

            // RFID pages on JSON printers are handled like die-cut label pages so that the page end is sent
            if (renderData.nPrintPageType == (int)PrintPageType.REGULAR_LABEL && renderData.PdplGenerator.PrinterLanguageImageTypeSupported() == PrinterLanguageImageType.JSON && HasRfidOperations(pageData.m_rfidData))
            {
                renderData.nPrintPageType = (int)PrintPageType.DIE_CUT_LABEL;
            }

            // Label pass: bCutting is cleared and draw mode set before PrintPageStart, and
            // PrintThePage's result becomes the method's result.
            if (renderData.nPrintPageType == (int)PrintPageType.REGULAR_LABEL ||renderData.nPrintPageType == (int)PrintPageType.DIE_CUT_LABEL || renderData.nPrintPageType == (int)PrintPageType.BOTH_LABEL_AND_CUT)
            {
                if (nPrintOption == (int)PrintPageOption.ProcessLabelsOnly || nPrintOption == (int)PrintPageOption.ProcessAll)
                {
                    renderData.bCutting = false;

                    renderData.Options.DrawMode = DrawMode.DRAW_LABEL;

                    PrintPageStart(renderData);
                    bSucceeded = PrintThePage(pageData, renderData);

                    // Pages that received supply-saver cut vectors get no page end here. For JSON
                    // generators a page end is sent here only for die-cut pages; JSON regular
                    // labels get theirs after the cut pass when the cut option is NonEndOfPage.
                    if (pageData.m_bSupplySaverAddedCutVectors == false)
                    {
                        if (renderData.PdplGenerator.PrinterLanguageImageTypeSupported() != PrinterLanguageImageType.JSON ||
                            renderData.nPrintPageType == (int)PrintPageType.DIE_CUT_LABEL)
                        {
                            PrintPageEnd(renderData, pageData);
                        }
                    }
                }
            }

            // Cut pass: it runs for regular, cut and both-type pages on cut-only or process-all
            // jobs, and for supply-saver pages on any option except labels-only; without a
            // CdplGenerator nothing is cut.
            if (renderData.nPrintPageType == (int)PrintPageType.REGULAR_LABEL || renderData.nPrintPageType == (int)PrintPageType.CUT || renderData.nPrintPageType == (int)PrintPageType.BOTH_LABEL_AND_CUT || pageData.m_bSupplySaverAddedCutVectors)
            {
                if (nPrintOption == (int)PrintPageOption.ProcessCutOnly || nPrintOption == (int)PrintPageOption.ProcessAll
                    || (pageData.m_bSupplySaverAddedCutVectors && nPrintOption != (int)PrintPageOption.ProcessLabelsOnly))
                {
                    if (renderData.CdplGenerator != null)
                    {
                        renderData.bCutting = true;

                        //To reuse the labels rendering logic, cut/dashed lines are rendered as a label
                        renderData.nPrintPageType = (int)PrintPageType.CUT;

                        renderData.Options.DrawMode = DrawMode.DRAW_CUT_DATA;

                        // A cut page is opened only when none is open, then the flag is cleared so
                        // following pages add their cuts to the same cut page.
                        if (bDoCutPageStart == true)
                        {
                            CutPageStart(renderData);
                            bDoCutPageStart = false;
                        }

                        CutThePage(pageData, renderData);

                        // With NonEndOfPage every page closes its own cut page with the page
                        // height as cut length, then resets the length and sets the flag so the
                        // next page opens a new cut page.
                        if (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.NonEndOfPage)
                        {
                            renderData.fCumulativeCutPageLen = renderData.fPageHeight;

                            CutPageEnd(renderData);

                            if (renderData.PdplGenerator.PrinterLanguageImageTypeSupported() == PrinterLanguageImageType.JSON)
                            {
                                PrintPageEnd(renderData, pageData);
                            }

                            renderData.fCumulativeCutPageLen = 0;
                            bDoCutPageStart = true;
                        }
                    }
                }
            }

            if (bSucceeded)
            {
                // For XTravel and YTravel, page heights add up over the job, e.g. three pages of
                // height 2.0 give 6.0, and the total is cleared after the final CutPageEnd in
                // ProcessThePrintPages.
                if (renderData.Options.EndOfJobCutOption == EndOfJobCutOption.XTravel || renderData.Options.EndOfJobCutOption == EndOfJobCutOption.YTravel)
                {
                    renderData.fCumulativeCutPageLen += renderData.fPageHeight;
                }
            }

            return bSucceeded;
        }

        /// <summary>
        /// Returns true when the page's RFID data asks for any operation: non-blank EPC or user
        /// data, any password that parses as hexadecimal, or any lock field naming one of the four
        /// lock actions; null data returns false. BuildPrintPages uses it to keep regular pages
        /// that carry RFID work.
        /// </summary>
        private static bool HasRfidOperations(PrintEngine.UDF.RFIDLabelDataDTO rfidData)
        {
            if (rfidData == null)
            {
                return false;
            }

            return !string.IsNullOrWhiteSpace(rfidData.EpcData)
                || !string.IsNullOrWhiteSpace(rfidData.UserData)
                || HasRfidPasswordOperation(rfidData.AccessPassword)
                || HasRfidPasswordOperation(rfidData.PreviousPassword)
                || HasRfidPasswordOperation(rfidData.KillPassword)
                || HasRfidSecurityOperation(rfidData.EPCLockType)
                || HasRfidSecurityOperation(rfidData.UserMemoryLockType)
                || HasRfidSecurityOperation(rfidData.ReservedMemoryLockType);
        }

        private static bool HasRfidPasswordOperation(string password)
        {
            if (string.IsNullOrWhiteSpace(password))
            {
                return false;
            }

            // A password counts only if the whole string parses as a 32-bit hexadecimal value:
            // "1A2B3C4D" counts, while "G1", a "0x" prefix or more than eight digits fail and do
            // not count.
            return uint.TryParse(password, System.Globalization.NumberStyles.HexNumber, null, out _);
        }

        private static bool HasRfidSecurityOperation(string securityType)
        {
            if (string.IsNullOrWhiteSpace(securityType))
            {
                return false;
            }

            // Parsing ignores case, so "templock" counts; a value that names any other
            // RfidSecurityType member parses but still returns false.
            if (!Enum.TryParse(securityType, true, out RfidSecurityType lockAction))
            {
                return false;
            }

            return lockAction == RfidSecurityType.PermanentLock
                || lockAction == RfidSecurityType.PermanentUnlock
                || lockAction == RfidSecurityType.TempLock
                || lockAction == RfidSecurityType.TempUnlock;
        }

        /// <summary>
        /// Scans paginator pages in order and stops at the first cut or both-type page.
        /// </summary>
        private bool DoesPrintJobContainXYCutObjects()
        {
            bool bDoesPrintJobContainXYCutObjects = false;
            int i = 0;

            while (i < m_paginator.PageCount && bDoesPrintJobContainXYCutObjects == false)
            {
                DirectPageContent page = m_paginator.GetPage(i++);

                if (page.PrintPageType == (int)PrintPageType.CUT || page.PrintPageType == (int)PrintPageType.BOTH_LABEL_AND_CUT)
                {
                    bDoesPrintJobContainXYCutObjects = true;
                }
            }

            return bDoesPrintJobContainXYCutObjects;
        }

        /// <summary>
        /// Uses the fore color of the first label entity whose color differs from the region back
        /// color, or black when every entity matches the background or there are none.
        /// </summary>
        private System.Windows.Media.Color GetDrawingColorOfDashedLines()
        {
            System.Windows.Media.Color dashedLinePrintColor = System.Windows.Media.Colors.Black;

            bool bFoundColor = false;
            for (int i = 0; !bFoundColor && i < m_region.LabelEntities.Count; i++)
            {
                if (m_region.LabelEntities[i].ForeColor != m_region.BackColor)
                {
                    dashedLinePrintColor = m_region.LabelEntities[i].ForeColor;
                    bFoundColor = true;
                }
            }

            return dashedLinePrintColor;
        }

        /// <summary>
        /// Sets WidthTooLarge or HeightTooLarge on errorState for any stack entry wider than the
        /// tape print width plus the absolute horizontal adjustment, or taller than the maximum
        /// page height, e.g. 2.0 plus an adjustment of -0.125 gives 2.125, rounded away from zero
        /// to 2.13. Missing printer info sets PrinterDriverNotExists and returns. Flags are only
        /// added, never cleared, and scanning stops once both size flags are set.
        /// </summary>
        private void CheckIfLabelsFitOnInstalledSupply(List<DirectPrintPageData> SrcDirectPrintPageDataList, ref PrintJobErrors errorState)
        {
            GetBidiInfo();

            if (null == m_bidiInfo)
            {
                errorState |= PrintJobErrors.PrinterDriverNotExists; // to reuse message PrinterNotFoundOnSystem;
                return;
            }
            double fMaxPrintPageWidth = GetTapePrintWidthFromBidiData();
            fMaxPrintPageWidth += Math.Abs(m_options.DefaultPrinterPartAdjustmentHorizontal);
            fMaxPrintPageWidth = Math.Round(fMaxPrintPageWidth, 2, MidpointRounding.AwayFromZero);

            double fMaxPrintPageHeight = GetMaximumPrintPageHeight();

            for (int i = 0; i < SrcDirectPrintPageDataList.Count; i++)
            {
                for (int j = 0; j < SrcDirectPrintPageDataList[i].m_DirectPrintPageStackDataList.Count; j++)
                {
                    DirectPrintPageStackData pageStackData = SrcDirectPrintPageDataList[i].m_DirectPrintPageStackDataList[j];
                    for (int k = 0; k < pageStackData.m_DirectPageContextList.Count; k++)
                    {
                        double totalPageWidth = pageStackData.m_PageWidth[k];

                        if (totalPageWidth > fMaxPrintPageWidth)
                        {
                            errorState |= PrintJobErrors.WidthTooLarge;
                        }

                        double totalPageHeight = pageStackData.m_PageHeight[k];

                        if (totalPageHeight > fMaxPrintPageHeight)
                        {
                            errorState |= PrintJobErrors.HeightTooLarge;
                        }
                    }

                    if (errorState.HasFlag(PrintJobErrors.WidthTooLarge) && errorState.HasFlag(PrintJobErrors.HeightTooLarge))
                    {
                        // just bail out and do the tiling or supply saver
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the caller's list with freshly built pages, then adds any size error flags to
        /// errorState.
        /// </summary>
        private void CreateThePrintPages(
              ref List<DirectPrintPageData> DirectPrintPageDataList
            , ref PrintJobErrors errorState
            )
        {
            // Build the list
            DirectPrintPageDataList = BuildPrintPages();

            // check if the pages fit on the installed supply
            CheckIfLabelsFitOnInstalledSupply(DirectPrintPageDataList, ref errorState);
        }

        /// <summary>
        /// Tiling runs only when enabled and a size flag is set, and supply saver runs only when
        /// errorState is zero, so a job with size errors never reaches supply saver. The final
        /// tweak runs unless supply saver replaced the list, and also runs in that case when
        /// IsPrinting is true.
        /// </summary>
        private void CheckForPrintJobOptions(ref List<DirectPrintPageData> DirectPrintPageDataList, ref PrintJobErrors errorState)
        {
            if (m_renderData.bTiling == true)
            {
                if ((errorState & PrintJobErrors.WidthTooLarge) != 0 || (errorState & PrintJobErrors.HeightTooLarge) != 0)
                {
                    DoTiling(DirectPrintPageDataList, ref errorState);
                    m_renderData.dashedLinesDwgColor = GetDrawingColorOfDashedLines();
                }
            }

            bool bPrintJobReplaced = false;
            if (m_renderData.bSupplySaver && errorState == 0)
            {
                List<DirectPrintPageData> SrcDirectPrintPageDataListCopy = DoSupplySaver(DirectPrintPageDataList);
                if (SrcDirectPrintPageDataListCopy.Count > 0)
                {
                    // Replace the print job
                    DirectPrintPageDataList = null;
                    DirectPrintPageDataList = SrcDirectPrintPageDataListCopy;

                    // set new dash line color
                    m_renderData.dashedLinesDwgColor = GetDrawingColorOfDashedLines();

                    bPrintJobReplaced = true;
                }
            }

            if (!bPrintJobReplaced || IsPrinting)
            {
                DoFinalPrintPagesTweak(ref DirectPrintPageDataList);
            }
        }

        /// <summary>
        /// Splits entries too wide or tall for the supply into tiles inserted right after the
        /// original. With width 10 and maximum 4, the original becomes 4 wide, then clones 4 wide
        /// at X offset -4 and 2 wide at X offset -8 follow. The height pass then runs over the
        /// widened list, so an entry too large both ways becomes a grid. Only the first stack entry
        /// of each page is examined, and any exception is logged and swallowed, leaving the list
        /// partly tiled.
        /// </summary>
        private void DoTiling(List<DirectPrintPageData> SrcDirectPrintPageDataList, ref PrintJobErrors errorState)
        {
            try {
	            GetBidiInfo();
	
	            if (null == m_bidiInfo)
	            {
	                errorState |= PrintJobErrors.PrinterDriverNotExists; // to reuse message PrinterNotFoundOnSystem;
	                return;
	            }
	
	            double fMaxPrintPageWidth = GetTapePrintWidthFromBidiData();
	            fMaxPrintPageWidth = Math.Round(fMaxPrintPageWidth, 2, MidpointRounding.AwayFromZero);
	
	            double fMaxPrintPageHeight = GetMaximumPrintPageHeight();
	
	            LabelHilightOption labelHilightOption = LabelHilightOption.None;
	
	            // With an XY cutter, tiles are marked for cutting out when XY cutting is supported
	            // and for dashed lines otherwise; without one they get no highlight.
	            if (DoesPrinterHaveXYCutter())
	            {
	                if (DetermineXYCuttingSupport())
	                {
	                    labelHilightOption = LabelHilightOption.Cutout;
	                }
	                else
	                {
	                    labelHilightOption = LabelHilightOption.DrawDashedLines;
	                }
	            }

                int i = 0;
	            for (; i < SrcDirectPrintPageDataList.Count; i++)
	            {
	                // The original's width is narrowed before cloning, so each clone starts from
	                // the narrowed entry and only its own width and offset are changed afterwards.
	                double totalPageWidth = SrcDirectPrintPageDataList[i].m_DirectPrintPageStackDataList[0].m_PageWidth[0];
	
	                if (totalPageWidth > fMaxPrintPageWidth)
	                {
	                    // 1st set the width to what it should be
	                    SrcDirectPrintPageDataList[i].m_DirectPrintPageStackDataList[0].m_PageWidth[0] = fMaxPrintPageWidth;
	                    SrcDirectPrintPageDataList[i].m_OverallPageWidth = fMaxPrintPageWidth;
	
	                    // mark the hilight option
	                    SrcDirectPrintPageDataList[i].m_DirectPrintPageStackDataList[0].m_labelHilightOption[0] = labelHilightOption;
	
	                    if (labelHilightOption == LabelHilightOption.Cutout)
	                    {
	                        SrcDirectPrintPageDataList[i].m_bSupplySaverAddedCutVectors = true;
	                    }
	
	                    // then make a copy of the object
	                    double remainingWidth = fMaxPrintPageWidth; // first one's been done ...
	                    while (remainingWidth < totalPageWidth)
	                    {
	                        DirectPrintPageData objectHolder = SrcDirectPrintPageDataList[i].Clone();
	
	                        double newWidth = totalPageWidth - remainingWidth;
	                        if (newWidth > fMaxPrintPageWidth)
	                        {
	                            newWidth = fMaxPrintPageWidth;
	                        }
	
	                        objectHolder.m_DirectPrintPageStackDataList[0].m_PageWidth[0] = newWidth;
	
	                        // offset it back along the X Axis for the rest
	                        System.Drawing.PointF offset = objectHolder.m_DirectPrintPageStackDataList[0].m_labelOriginOffset[0];
	                        offset.X = -(float)remainingWidth;
	                        objectHolder.m_DirectPrintPageStackDataList[0].m_labelOriginOffset[0] = offset;
	
	                        // mark the hilight option
	                        objectHolder.m_DirectPrintPageStackDataList[0].m_labelHilightOption[0] = labelHilightOption;
	                        
	                        // and add it to the list
	                        i++;
	                        // i is advanced before each insert so the outer loop moves past the
	                        // new tiles instead of tiling them again.
	                        SrcDirectPrintPageDataList.Insert(i, objectHolder);
	
	                        remainingWidth += fMaxPrintPageWidth;
	                    }
	                }
	            }

                i = 0;
	            for (; i < SrcDirectPrintPageDataList.Count; i++)
	            {
	                double totalPageHeight = SrcDirectPrintPageDataList[i].m_DirectPrintPageStackDataList[0].m_PageHeight[0];
	
	                if (totalPageHeight > fMaxPrintPageHeight)
	                {
	                    // 1st set the height to what it should be
	                    SrcDirectPrintPageDataList[i].m_DirectPrintPageStackDataList[0].m_PageHeight[0] = fMaxPrintPageHeight;
	                    SrcDirectPrintPageDataList[i].m_OverallPageHeight = fMaxPrintPageHeight;
	
	                    // mark the hilight option
	                    SrcDirectPrintPageDataList[i].m_DirectPrintPageStackDataList[0].m_labelHilightOption[0] = labelHilightOption;
	
	                    if (labelHilightOption == LabelHilightOption.Cutout)
	                    {
	                        SrcDirectPrintPageDataList[i].m_bSupplySaverAddedCutVectors = true;
	                    }
	
	                    // then make a copy of the object
	                    double remainingHeight = fMaxPrintPageHeight; // first one's been done ...
	                    while (remainingHeight < totalPageHeight)
	                    {
	                        DirectPrintPageData objectHolder = SrcDirectPrintPageDataList[i].Clone();
	
	                        double newHeight = totalPageHeight - remainingHeight;
	                        if (newHeight > fMaxPrintPageHeight)
	                        {
	                            newHeight = fMaxPrintPageHeight;
	                        }
	
	                        objectHolder.m_DirectPrintPageStackDataList[0].m_PageHeight[0] = newHeight;
	
	                        // offset it back along the Y Axis for the rest
	                        System.Drawing.PointF offset = objectHolder.m_DirectPrintPageStackDataList[0].m_labelOriginOffset[0];
	                        offset.Y = -(float)remainingHeight;
	                        objectHolder.m_DirectPrintPageStackDataList[0].m_labelOriginOffset[0] = offset;
	
	                        // mark the hilight option
	                        objectHolder.m_DirectPrintPageStackDataList[0].m_labelHilightOption[0] = labelHilightOption;
	                        
	                        // and add it to the list
	                        i++;
	                        SrcDirectPrintPageDataList.Insert(i, objectHolder);
	
	                        remainingHeight += fMaxPrintPageHeight;
	                    }
	                }
	            }

            } catch (Exception ex) { ProxyLogger.Instance.Info("Error with tiling: " + ex.Message); }
        }

        /// <summary>
        /// Builds one print-data entry per paginator page, each with a single stack whose parallel
        /// lists (content, location, offset, size, unprintable margins, highlight) all hold exactly
        /// one element at index 0, the index that tiling and the size check read. Regular-label
        /// pages are kept only when bPrintEmptyPages is set or they carry RFID operations.
        /// Unprintable margins are divided by 10000, e.g. 1250 becomes 0.125, and orientation comes
        /// from the region's page properties.
        /// </summary>
        private List<DirectPrintPageData> BuildPrintPages()
        {
            List<DirectPrintPageData> printPageDataList = new List<DirectPrintPageData>();

            int currentPage = 0;
            DirectPageContent directPageContent;

            System.Drawing.PointF pageLocation = new System.Drawing.PointF(0, 0);
            System.Drawing.PointF labelOriginOffset = new System.Drawing.PointF(0, 0);
            double pageWidth, pageHeight;
            int pageCount = m_paginator.PageCount;

            while (currentPage < pageCount)
            {
                directPageContent = m_paginator.GetPage(currentPage++);
                if (directPageContent.PrintPageType != (int)PrintPageType.REGULAR_LABEL
                    || m_renderData.bPrintEmptyPages == true
                    || HasRfidOperations(directPageContent.GetPageRfidValues()))
                {
                    DirectPrintPageData pageDataList = new DirectPrintPageData();

                    pageDataList.m_DirectPrintPageStackDataList = new List<DirectPrintPageStackData>();

                    DirectPrintPageStackData pageData = new DirectPrintPageStackData();

                    pageData.m_DirectPageContextList = new List<DirectPageContent>();
                    pageData.m_PageLocation = new List<System.Drawing.PointF>();
                    pageData.m_labelOriginOffset = new List<System.Drawing.PointF>();
                    pageData.m_PageWidth = new List<double>();
                    pageData.m_PageHeight = new List<double>();
                    pageData.m_UnprintableLeft = new List<double>();
                    pageData.m_UnprintableTop = new List<double>();
                    pageData.m_labelHilightOption = new List<LabelHilightOption>();

                    directPageContent.GetPageSize(out pageWidth, out pageHeight);

                    pageData.m_DirectPageContextList.Add(directPageContent);
                    pageData.m_PageLocation.Add(pageLocation);
                    pageData.m_labelOriginOffset.Add(labelOriginOffset);
                    pageData.m_PageWidth.Add(pageWidth);
                    pageData.m_PageHeight.Add(pageHeight);
                    pageData.m_UnprintableLeft.Add(m_options.LabelPartInfo.UnPrintableLeft / 10000f);
                    pageData.m_UnprintableTop.Add(m_options.LabelPartInfo.UnPrintableTop / 10000f);
                    pageData.m_labelHilightOption.Add(LabelHilightOption.None);

                    pageDataList.m_DirectPrintPageStackDataList.Add(pageData);

                    pageDataList.m_OverallPageWidth = pageWidth;
                    pageDataList.m_OverallPageHeight = pageHeight;
                    pageDataList.m_nPrintPageType = directPageContent.PrintPageType;
                    pageDataList.m_bSupplySaverAddedCutVectors = false;
                    pageDataList.m_PageOrientation = m_region.PageProperties.PageOrientation;
                    pageDataList.m_rfidData = directPageContent.GetPageRfidValues();

                    printPageDataList.Add(pageDataList);
                }
            }

            return printPageDataList;
        }
        #endregion
    }
}
