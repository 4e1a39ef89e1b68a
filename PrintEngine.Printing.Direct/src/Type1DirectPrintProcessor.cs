/*
 * Builds direct-print jobs from print options and label regions and sends them to a printer, or
 * keeps the pages so callers can query layout, label positions and job size. GenerateThePrintJob
 * prepares the shared fields m_options, m_region, m_internalOptions, m_renderData and m_paginator,
 * applies printer and part adjustments, and fills a page list through CreateThePrintPages.
 * CheckForPrintJobOptions then runs over that list. The pages are either streamed, printed, or
 * handed to the PICL Lite path, and CleanupAfterPrintJobGeneration restores the caller's part
 * adjustments and clears the shared fields. IsPrinting is set around each print so a second job
 * cannot start while one is running. The query methods read m_DirectPrintPageDataList, so they
 * only return data after a CreateThePrintJob overload has filled it.
 */
#region Using Directives

using Syranex.Printing.Core;
using ME.MonitoringEngineShared.Commands;
using static ME.MonitoringEngineShared.PropertyKeys;
using PrintEngine.Common;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.Logging;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing.Direct.Streaming;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.DirectPrint;
using PrintEngine.PrinterServices.PICL;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.Renderers;
using PrintEngine.Serialization;
using PrintEngine.UDF;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Region = PrintEngine.UDF.Region;
using Color = System.Windows.Media.Color;
using Point = System.Windows.Point;

#endregion Using Directives

namespace PrintEngine.Printing.Direct
{
    public partial class Type1DirectPrintProcessor : IPrintProcessor
    {
        /// <summary>
        /// Read only when a flow-control value from the printer cannot be parsed; if it is null at
        /// that point, the failure is only logged.
        /// </summary>
        private StreamPrintJobBlock m_streamPrintJobBlock = null;
        private DirectPaginator m_paginator = null;
        /// <summary>
        /// Region of the job being generated, set by GenerateThePrintJob and set back to null by
        /// CleanupAfterPrintJobGeneration.
        /// </summary>
        private Region m_region = null;
        /// <summary>
        /// Options of the job being generated. The supply-saver paths swap in the combined job
        /// options before printing, and cleanup clears the field.
        /// </summary>
        private PrintOptions m_options = null;
        /// <summary>
        /// Per-job margins and page size, attached to m_options.Tag during generation and detached
        /// again in cleanup.
        /// </summary>
        private DirectInternalPrintData m_internalOptions = null;
        /// <summary>
        /// The options instance with its default part adjustments as they were before
        /// AdjustForPrinter could change them. Cleanup writes these values back once and then
        /// resets the tuple, so a second cleanup does nothing.
        /// </summary>
        private (PrintOptions options, double horizontal, double vertical) m_orgPartAdjustment;
        /// <summary>
        /// Created fresh by GenerateThePrintJob. When Direct2D is in use, its Direct2D context is
        /// closed after each print attempt, whether it succeeded or failed.
        /// </summary>
        private DirectRenderData m_renderData = null;
        /// <summary>
        /// Bidirectional printer state, all cleared together by FlushTheBidiData.
        /// </summary>
        private IBidirectionalInformation m_bidiInfo = null;
        private bool m_bidiInfo_jobPrintingComplete = false;
        private byte m_bidiInfo_RibbonPanelIndex;
        private Collection<Color> m_bidiInfo_RibbonColors;
        //Direct print internal storage
        private List<DirectPrintPageData> m_DirectPrintPageDataList = null;
        /// <summary>
        /// Flattened label positions across all pages, built lazily by
        /// GetLabelLocationFromThePrintJob and set to null whenever a new job is created, so it is
        /// never reused across jobs.
        /// </summary>
        private List<PointF> m_DirectPrintPageLabelLocationPts = null;
        /// <summary>
        /// Records which mode the cached points were built with. A call that asks for the other
        /// mode rebuilds the cache.
        /// </summary>
        private bool m_bUseAccumulativeLength = true;
        public static event RibbonNotInstalledEventHandler RibbonNotInstalled;
        public bool bUserNotifiedAboutNonInstalledRibbonColors = false;
        private const int MinLabelsPerThreadThreshold = 300;
        private const int MinLabelsInJobThreshold = 1500;
        private const int MinLabelsInJobThresholdForJ7300 = 2;
        private const int LabelQtyPerThreadForJ7300 = 1;
        /// <summary>
        /// Separates the part name from its default Y number in the part-adjustment log line.
        /// </summary>
        private const string YNumberDelimiter = " : ";
        private const string CatalogIdNumberDelimiter = " | ";
        public static event JobPrintCompleteStatusEventHandler JobPrintCompleteStatus;
        public static event M511BatchPrintCompleteEventHandler M511BatchPrintComplete;
        private const string DefaultPrintMode = "Default";
        private const int spotColorOverlapPixelCount = 3;
        public bool m_flowControlFlagStatus = false;
        private bool FlowControlFlagStatus
        {
            set
            {
                m_flowControlFlagStatus = value;
            }
            get
            {
                return m_flowControlFlagStatus;
            }
        }
        private int m_flowControlIndex = 0;

        private IppHttpClient _ippHttpClient = null;

        public event PrintStatusEventHandler PrintStatusChanged;
        public event PrintCompletedEventHandler PrintCompleted;

        public Guid ProcessorTypeId
        {
            get { return m_typeId; }
        }

        /// <summary>
        /// Set while a job is printing. The print entry points throw InvalidOperationException when
        /// it is already true.
        /// </summary>
        public bool IsPrinting
        {
            private set;
            get;
        }
        /// <summary>
        /// Polled by WaitForPiclLitePrintJobCompleteNotification, which sets it back to false once
        /// it sees it true.
        /// </summary>
        public bool IsPrintJobComplete
        {
            get;
            set;
        }
        public bool IsBatchJobComplete
        {
            get;
            set;
        }
        public List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError> PrinterCommunicationErrors
        {
            private set;
            get;
        }

        /// <summary>
        /// The setter ignores its value and the getter returns null.
        /// </summary>
        public PartsDatabase partsDB
        {
            set { }
            get { return null; }
        }

        public PrintProcessorType PrintProcessorType
        {
            get { return PrintProcessorType.DirectPrint; }
        }

        public bool PrinterLowMemoryThresholdExceeded
        {
            set;
            get;
        }

        /// <summary>
        /// This method prints a serialized BSS file (application/x-bradysvglabeling) to a printer port.
        /// This method is meant to be called internally by <cref type="JobHandler" /> to print the BSS files
        /// that are currently in the background queue.
        /// </summary>
        /// <param name="options">Common print options.</param>
        /// <param name="velmenixFileStream">The serialized <see href="SyranexSVG.Entity" /> Entity object.</param>
        public void PrintToPrinterAsVELMENIXFile(PrintOptions options, Stream velmenixFileStream)
        {
            // The check runs before IsPrinting is set, so a rejected call leaves the flag as it
            // was.
            if (velmenixFileStream == null || this.IsPrinting)
            {
                throw new InvalidOperationException();
            }

            // The finally block below clears the flag even if writing to the port throws.
            this.IsPrinting = true;

            try
            {
                // Frames the payload as the VELMENIXFileHeaderGUID bytes, then a four-byte length
                // in machine byte order from BitConverter, then the file contents. Convert.ToInt32
                // throws OverflowException for a stream longer than int.MaxValue bytes.
                using (MemoryStream mStream = new MemoryStream())
                {
                    mStream.Write(VELMENIXFileHeaderGUID, 0, VELMENIXFileHeaderGUID.Length);
                    byte[] bytelength = BitConverter.GetBytes(Convert.ToInt32(velmenixFileStream.Length));
                    mStream.Write(bytelength, 0, bytelength.Length);

                    velmenixFileStream.CopyTo(mStream);

                    // A new render data object is made for this write. SetupPrinterControls runs
                    // after Options is assigned, and the write then takes its chunk size and sync
                    // mode from m_nWritePortMaxBytecount and bDoSyncWrites.
                    this.m_renderData = new DirectRenderData();

                    this.m_renderData.Options = options;
                    this.m_options = options;

                    this.SetupPrinterControls();

                    this.WriteToPrinter(options, mStream, this.m_renderData.m_nWritePortMaxBytecount,
                                                this.m_renderData.bDoSyncWrites, false, 0);
                }
            }
            finally
            {
                this.IsPrinting = false;
            }
        }

        public void MapPiclPropertiesToPrintProcessor(DeviceRecord[] deviceRecords)
        {
            // A null deviceRecords array yields null through the null-conditional operator, so the
            // method returns without changing anything.
            var flowControlRecord = deviceRecords?.FirstOrDefault(d => JobHandlerPrintPortFlowControlPropertyKey.Matches(d.Component, d.GUID));

            if (flowControlRecord == null) //if the record is null
            {
                return;
            }

            bool flowControlStatus;

            //if cannot parse the value of flow control record, ignore the record
            if (!bool.TryParse(flowControlRecord.Value, out flowControlStatus))
            {
                ProxyLogger.Instance.Info($"I7500: printer flow control flag (from Bidi) cannot be parsed to bool type, value: {flowControlRecord.Value}");

                if (m_streamPrintJobBlock != null)
                {
                    m_streamPrintJobBlock.FlowControlFlagStatus = false;
                    ProxyLogger.Instance.Info($"I7500: printer flow control flag (from Bidi) cannot be set, defaulting flow control flag value to false");
                }
                else
                {
                    ProxyLogger.Instance.Info($"I7500: printer flow control flag (from Bidi) cannot be set, StreamPrintJobBlock is null");
                }
            }
            else
            {
                // A parsed value goes through SetI7500PrinterFlowControl instead of being written
                // to the block directly.
                SetI7500PrinterFlowControl(flowControlStatus);
            }
        }

        /// <summary>
        /// This method creates a new thread to start printing the job.  This prevents
        /// this dll from locking up the GUI while the job is being printed.
        /// this method requires the a print related event handler to be subscribed to the related event
        /// </summary>
        /// <param name="options">print options</param>
        /// <param name="region">region information</param>
        public async void PrintAsync(PrintOptions options, Region region)
        {
            if (region == null || this.IsPrinting)
            {
                throw new InvalidOperationException();
            }

            this.IsPrinting = true;
            this.PrinterCommunicationErrors = new List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError>();
            // The notification flag and the bidi cache are reset so that data from an earlier job
            // does not carry over into this one.
            this.bUserNotifiedAboutNonInstalledRibbonColors = false; //Flags set back to false when the print job is initiated
            this.FlushTheBidiData();

            PrintJobErrors errorState = PrintJobErrors.None;
            List<DirectPrintPageData> DirectPrintPageDataList = null;
            // Generation leaves m_renderData in place. The i7500 thread parameters and the
            // streaming path below still need it, and cleanup clears it only after printing.
            this.GenerateThePrintJob(options, region, ref DirectPrintPageDataList, ref errorState);
            this.CheckForPrintJobOptions(ref DirectPrintPageDataList, ref errorState);

            bool usePriratorMethod = false;

            if (DirectPrintPageDataList.Count != 0)
            {
                try
                {
                    // Streaming printers go to StreamTheJob unless the job prints to file. The
                    // i7500 stream runs on the thread pool with its options, region and render
                    // data bundled into PrintJobThreadParms. Every other printer goes to
                    // PrintTheJob.
                    if (Common.IsStreamingPrinter(options.SelectedPrinter) && !options.PrintToFile && !usePriratorMethod)
                    {
                        if (Common.IsBradyi7500Printer(options.SelectedPrinter))
                        {
                            var printOptionsList = new List<PrintOptions>() { options };
                            var regionList = new List<Region>() { region };

                            var parms = new PrintJobThreadParms(printOptionsList, regionList, m_renderData, DirectPrintPageDataList, true);
                            // Because of ConfigureAwait(false), the cleanup and the PrintCompleted
                            // event that follow may run on a thread-pool thread, so handlers
                            // cannot assume they are on the UI thread.
                            await Task.Run(() => StreamTheJob(parms)).ConfigureAwait(false);
                        }
                        else
                        {
                            StreamTheJob(DirectPrintPageDataList);
                        }
                    }
                    else
                    {
                        PrintTheJob(DirectPrintPageDataList);
                    }
                }
                catch (WriteToPrinterFailedException ex)
                {
                    ProxyLogger.Instance.Error("Write to printer failed exception.", ex);
                }
                catch (Exception ex)
                {
                    ProxyLogger.Instance.Error("Printing the job failed.", ex);
                }
                finally
                {
                    // The Direct2D context is closed whether the stream or print succeeds or
                    // throws. Exceptions are caught and logged, so the reset below still runs.
                    if ((m_renderData?.IsDirect2dBeingUsed) == true)
                    {
                        m_renderData.direct2dRenderContext.Close();
                    }
                }
            }
            this.CleanupAfterPrintJobGeneration();
            this.IsPrinting = false;
            this.PrintCompleted?.Invoke(this, false);
        }

        /// <summary>
        /// Builds the pages into m_DirectPrintPageDataList without printing and without touching
        /// IsPrinting. GetPrintPageLayoutList, GetLabelLocationFromThePrintJob and GetPrintJobSize
        /// then read that list.
        /// </summary>
        public PrintJobErrors CreateThePrintJob(PrintOptions options, Region region, IBidirectionalInformation bidiInfo)
        {
            if (region == null || this.IsPrinting)
            {
                throw new InvalidOperationException();
            }
            if (m_DirectPrintPageDataList != null)
            {
                m_DirectPrintPageDataList = null;
            }
            // Dropping the cached label points forces GetLabelLocationFromThePrintJob to rebuild
            // them from the new pages.
            if (m_DirectPrintPageLabelLocationPts != null)
            {
                m_DirectPrintPageLabelLocationPts = null;
            }
            SetToNewBidiInfo(bidiInfo);
            PrintJobErrors errorState = PrintJobErrors.None;
            this.GenerateThePrintJob(options, region, ref m_DirectPrintPageDataList, ref errorState);
            this.CheckForPrintJobOptions(ref m_DirectPrintPageDataList, ref errorState);
            // Cleanup restores the part adjustments and clears the shared fields, but the
            // generated page list is kept.
            this.CleanupAfterPrintJobGeneration();
            return errorState;
        }

        /// <summary>
        /// Resets the error list and the notification flag, then generates and prints each sub-job
        /// through the private overload.
        /// </summary>
        public PrintJobErrors Print(List<PrintOptions> printOptionsList, List<Region> regionList, IBidirectionalInformation bidiInfo, PrintOptions combinedJobPrintOptions)
        {
            this.PrinterCommunicationErrors = new List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError>();
            this.bUserNotifiedAboutNonInstalledRibbonColors = false; //Flags set back to false when the print job is initiated.

            return this.CreateThePrintJob(printOptionsList, regionList, bidiInfo, combinedJobPrintOptions, true);
        }

        /// <summary>
        /// Create-only variant: with bPrint false, every sub-job's pages are collected in
        /// m_DirectPrintPageDataList for the query methods.
        /// </summary>
        public PrintJobErrors CreateThePrintJob(List<PrintOptions> printOptionsList, List<Region> regionList, IBidirectionalInformation bidiInfo, PrintOptions combinedJobPrintOptions)
        {
            return this.CreateThePrintJob(printOptionsList, regionList, bidiInfo, combinedJobPrintOptions, bPrint: false);
        }

        /// <summary>
        /// Flattens the stored pages into page, stack and label layouts. Each DirectPageContent can
        /// expand into several LabelContents, and each one becomes a PrintPageLabel that shares
        /// that label's origin offset, size and unprintable margins. For example, one stack holding
        /// two labels with three contents each gives six PrintPageLabel entries in that stack. A
        /// null page list gives an empty result.
        /// </summary>
        public List<PrintPageLayout> GetPrintPageLayoutList()
        {
            List<PrintPageLayout> printPageLayoutList = new List<PrintPageLayout>();

            if (this.m_DirectPrintPageDataList != null)
            {
                for (int nCurPage = 0; nCurPage < this.m_DirectPrintPageDataList.Count; nCurPage++)
                {
                    DirectPrintPageData curDirectPrintPageData = this.m_DirectPrintPageDataList[nCurPage];
                    PrintPageLayout pageLayout = new PrintPageLayout();
                    pageLayout.printPageStackDataList = new List<PrintPageStackData>();
                    pageLayout.pageWidth = curDirectPrintPageData.m_OverallPageWidth;
                    pageLayout.pageHeight = curDirectPrintPageData.m_OverallPageHeight;
                    pageLayout.pageOrientation = curDirectPrintPageData.m_PageOrientation;

                    for (int nCurStack = 0; nCurStack < curDirectPrintPageData.m_DirectPrintPageStackDataList.Count; nCurStack++)
                    {
                        DirectPrintPageStackData curDirectPrintPageStkData = curDirectPrintPageData.m_DirectPrintPageStackDataList[nCurStack];
                        PrintPageStackData pageStackData = new PrintPageStackData();
                        pageStackData.printPageLabelList = new List<PrintPageLabel>();

                        for (int nCurLabel = 0; nCurLabel < curDirectPrintPageStkData.m_DirectPageContextList.Count; nCurLabel++)
                        {
                            DirectPageContent curPageContent = curDirectPrintPageStkData.m_DirectPageContextList[nCurLabel];
                            List<LabelContent> labelContents = new List<LabelContent>();
                            List<PointF> labelLocations = new List<PointF>();
                            // Both values are filled by GetLabelContents through its ref
                            // parameters.
                            double fLabelWidth = 0.0;
                            double fLabelHeight = 0.0;
                            // m_PageLocation, m_labelOriginOffset, m_UnprintableLeft and
                            // m_UnprintableTop are parallel lists indexed by the label index,
                            // alongside m_DirectPageContextList.
                            curPageContent.GetLabelContents(ref labelContents, ref labelLocations, curDirectPrintPageStkData.m_PageLocation[nCurLabel], ref fLabelWidth, ref fLabelHeight);

                            for (int nCurContent = 0; nCurContent < labelContents.Count; nCurContent++)
                            {
                                PrintPageLabel pageLabel = new PrintPageLabel();
                                pageLabel.labelContent = labelContents[nCurContent];
                                pageLabel.labelLocation = labelLocations[nCurContent];
                                pageLabel.labelOriginOffset = curDirectPrintPageStkData.m_labelOriginOffset[nCurLabel];
                                pageLabel.labelWidth = fLabelWidth;
                                pageLabel.labelHeight = fLabelHeight;
                                pageLabel.fLabelUnprintableLeft = curDirectPrintPageStkData.m_UnprintableLeft[nCurLabel];
                                pageLabel.fLabelUnprintableTop = curDirectPrintPageStkData.m_UnprintableTop[nCurLabel];
                                pageStackData.printPageLabelList.Add(pageLabel);
                            }
                        }
                        pageLayout.printPageStackDataList.Add(pageStackData);
                    }
                    printPageLayoutList.Add(pageLayout);
                }
            }
            return printPageLayoutList;
        }

        /// <summary>
        /// With bPrint true, IsPrinting is set and each sub-job is printed as soon as it is
        /// generated. In the non-supply-saver path, the pages are then not kept in
        /// m_DirectPrintPageDataList. With bPrint false, the pages are accumulated for later
        /// queries. The supply-saver path always keeps the combined pages.
        /// </summary>
        private PrintJobErrors CreateThePrintJob(List<PrintOptions> printOptionsList, List<Region> regionList, IBidirectionalInformation bidiInfo, PrintOptions combinedJobPrintOptions, bool bPrint)
        {
            this.PrinterCommunicationErrors = new List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError>();
            if (this.IsPrinting)
            {
                throw new InvalidOperationException("In Type1DirectPrintProcessor.CreateThePrintJob(), print job is already in progress");
            }

            // Options and regions are paired by index, so both lists must be non-empty and the
            // same length. Two options with one region throw here, before IsPrinting is set.
            if (printOptionsList.Count == 0 || regionList.Count == 0 || printOptionsList.Count != regionList.Count)
            {
                throw new InvalidOperationException("In Type1DirectPrintProcessor.CreateThePrintJob(), input arrays are not correct for operation");
            }

            if (bPrint)
            {
                this.IsPrinting = true;
            }
            if (m_DirectPrintPageDataList != null)
            {
                m_DirectPrintPageDataList = null;
            }
            if (m_DirectPrintPageLabelLocationPts != null)
            {
                m_DirectPrintPageLabelLocationPts = null;
            }
            this.SetToNewBidiInfo(bidiInfo);
            PrintJobErrors errorState = PrintJobErrors.None;
            // A new list ensures the stored pages hold only this call's sub-jobs.
            this.m_DirectPrintPageDataList = new List<DirectPrintPageData>();

            bool usePriratorMethod = false;
            // Supply saver generates all portrait sub-jobs first, then all landscape ones, each
            // set appended in input order. For example, regions ordered landscape, portrait,
            // landscape give the portrait pages followed by both landscape sets.
            if (combinedJobPrintOptions.SupplySaver)
            {
                List<DirectPrintPageData> SubDirectPrintPageDataList = new List<DirectPrintPageData>();
                this.GenerateSupplySaverPrintPages(printOptionsList, regionList, combinedJobPrintOptions, bPrint, PageOrientation.Portrait, ref SubDirectPrintPageDataList, ref errorState);
                this.m_DirectPrintPageDataList.AddRange(SubDirectPrintPageDataList);

                SubDirectPrintPageDataList = null;
                SubDirectPrintPageDataList = new List<DirectPrintPageData>();
                this.GenerateSupplySaverPrintPages(printOptionsList, regionList, combinedJobPrintOptions, bPrint, PageOrientation.Landscape, ref SubDirectPrintPageDataList, ref errorState);
                this.m_DirectPrintPageDataList.AddRange(SubDirectPrintPageDataList);
                SubDirectPrintPageDataList = null;

                // These assignments repeat the ones in GenerateSupplySaverPrintPages. They rely on
                // m_renderData and m_internalOptions still holding the last generated sub-job's
                // data, which is why CleanupAfterPrintJobGeneration runs only after printing.
                if (bPrint && m_DirectPrintPageDataList.Count != 0)
                {
                    this.m_options = combinedJobPrintOptions;
                    this.m_options.Tag = this.m_internalOptions;
                    this.m_renderData.Options = this.m_options;
                    this.m_renderData.bTiling = m_options.Tiling;
                    this.m_renderData.bTwoSidedPrintJob = m_options.SideToPrint == SideToPrint.Duplex;
                    this.m_renderData.bSupplySaver = m_options.SupplySaver;
                    try
                    {
                        if (Common.IsStreamingPrinter(combinedJobPrintOptions.SelectedPrinter) && !combinedJobPrintOptions.PrintToFile && !usePriratorMethod)
                        {
                            this.StreamTheJob(this.m_DirectPrintPageDataList);
                        }
                        else
                        {
                            this.PrintTheJob(this.m_DirectPrintPageDataList);
                        }
                    }
                    catch
                    {
                        this.IsPrinting = false;
                        throw;
                    }
                    finally
                    {
                        if (this.m_renderData.IsDirect2dBeingUsed)
                        {
                            this.m_renderData.direct2dRenderContext.Close();
                        }
                    }
                }
                this.CleanupAfterPrintJobGeneration();
            }
            else
            {
                // Each sub-job is generated on its own. Calling cleanup first restores the
                // previous sub-job's part info and adjustments. It does nothing harmful on the
                // first pass because every step is null-guarded.
                for (int i = 0; i < printOptionsList.Count; i++)
                {
                    this.CleanupAfterPrintJobGeneration();
                    List<DirectPrintPageData> SubDirectPrintPageDataList = null;
                    this.GenerateThePrintJob(printOptionsList[i], regionList[i], ref SubDirectPrintPageDataList, ref errorState);
                    this.CheckForPrintJobOptions(ref SubDirectPrintPageDataList, ref errorState);
                    if (bPrint)
                    {
                        if (SubDirectPrintPageDataList.Count != 0)
                        {
                            try
                            {
                                // The M511 path is chosen from the first sub-job's printer, while
                                // the streaming choice uses the combined options' printer. Wait
                                // blocks this thread until the PICL Lite task ends, and any
                                // exception from the task arrives wrapped in an
                                // AggregateException.
                                if (Common.IsSyranexM511Printer(printOptionsList[0].SelectedPrinter))
                                {
                                    PrintJobThreadParms parms = new PrintJobThreadParms(printOptionsList, regionList, m_renderData, SubDirectPrintPageDataList, bPrint);
                                    Task.Run(() =>
                                    {
                                        PiclLitePrintTheJob(parms);
                                    }).Wait();
                                }
                                else if (Common.IsStreamingPrinter(combinedJobPrintOptions.SelectedPrinter) && !combinedJobPrintOptions.PrintToFile && !usePriratorMethod)
                                {
                                    this.StreamTheJob(SubDirectPrintPageDataList);
                                }
                                else
                                {
                                    this.PrintTheJob(SubDirectPrintPageDataList);
                                }
                            }
                            catch
                            {
                                this.IsPrinting = false;
                                throw;
                            }
                            finally
                            {
                                if (this.m_renderData.IsDirect2dBeingUsed)
                                {
                                    this.m_renderData.direct2dRenderContext.Close();
                                }
                            }
                        }
                    }
                    else
                    {
                        // In create-only mode the sub-job pages are kept so the query methods can
                        // read them.
                        this.m_DirectPrintPageDataList.AddRange(SubDirectPrintPageDataList);
                    }

                }

                this.CleanupAfterPrintJobGeneration();
            }

            // Only the print path set IsPrinting, so only that path clears it.
            if (bPrint)
            {
                this.IsPrinting = false;
            }
            return errorState;
        }

        /// <summary>
        /// Sleeps one second, then polls IsPrintJobComplete every 50 ms. It returns, and consumes
        /// the flag, as soon as the flag is true; otherwise it throws TimeoutException. With the
        /// default of 2, it gives up after about two minutes plus the first second.
        /// </summary>
        private void WaitForPiclLitePrintJobCompleteNotification(int timeoutMin = 2)
        {
            Thread.Sleep(1000); // wait 1 second

            DateTime startDateTime = DateTime.Now;
            DateTime tempDateTime;

            TimeSpan diffResult;

            do
            {
                if (IsPrintJobComplete)
                {
                    IsPrintJobComplete = false;
                    return;
                }

                Thread.Sleep(50);

                tempDateTime = DateTime.Now;
                diffResult = tempDateTime.Subtract(startDateTime);

            } while (diffResult.TotalMinutes <= timeoutMin);

            throw new TimeoutException($"While waiting for PICL Lite print job to complete, job did not complete before timeout (sec): {timeoutMin}");
        }

        /// <summary>
        /// Clears the ribbon panel index, the ribbon colors, the completion flag and the bidi
        /// reference. PrintAsync calls it at the start of each job.
        /// </summary>
        public void FlushTheBidiData()
        {
            this.m_bidiInfo_RibbonPanelIndex = 0;
            this.m_bidiInfo_RibbonColors = null;
            this.m_bidiInfo_jobPrintingComplete = false;
            this.m_bidiInfo = null;
        }

        /// <summary>
        /// For each sub-job whose region has the requested orientation, it overrides the
        /// supply-saver settings, the print adjustments, mirror and rotation, generates the pages,
        /// and then restores every saved value. The sub-job pages skip CheckForPrintJobOptions; the
        /// combined list is checked once at the end, using the combined options.
        /// </summary>
        private void GenerateSupplySaverPrintPages(List<PrintOptions> printOptionsList, List<Region> regionList, PrintOptions combinedJobPrintOptions,
                                                   bool bPrint, PageOrientation pageOrientationToPrint, ref List<DirectPrintPageData> DirectPrintPageDataList, ref PrintJobErrors errorState)
        {
            PrintOptions options = null;
            bool bOrgSupplySaver = false;
            SupplySaverPageFillSearchType eOrgFillSearchType = default(SupplySaverPageFillSearchType);
            EndOfJobCutOption eOrgEndOfJobCutOption = EndOfJobCutOption.None;
            double fHorzAdjustment = 0.0;
            double fVertAdjustment = 0.0;
            double fDeflt3rdPartyAdj = 0.0;
            double fDeflt3rdPartyAdjVert = 0.0;
            double fDeflt3rdPartyAdjRot = 0.0;
            bool bOrgMirrorPrint = false;
            bool bOrgRotate180 = false;

            //Run through all of the print options given. For each portait or landscape option, add the drawing elements
            //to the page data list.
            for (int i = 0; i < printOptionsList.Count; i++)
            {
                //Determine if the job's region's current page orientation matches the page orientation we are doing.
                if (pageOrientationToPrint == regionList[i].PageProperties.PageOrientation)
                {
                    // Restores the previous matching sub-job's region and adjustments before
                    // shared fields are reused for this one.
                    this.CleanupAfterPrintJobGeneration();
                    options = printOptionsList[i];

                    //Save the current sub job's options for these supply saver properties.
                    bOrgSupplySaver = options.SupplySaver;
                    eOrgFillSearchType = options.SupplySaverPageFillSearchType;
                    eOrgEndOfJobCutOption = options.EndOfJobCutOption;
                    fHorzAdjustment = options.PrintAdjustmentHorizontal;
                    fVertAdjustment = options.PrintAdjustmentVertical;
                    // The default part adjustments are saved as well because AdjustForI7500 can
                    // add to them during generation.
                    fDeflt3rdPartyAdj = options.DefaultPrinterPartAdjustmentHorizontal;
                    fDeflt3rdPartyAdjVert = options.DefaultPrinterPartAdjustmentVertical;
                    fDeflt3rdPartyAdjRot = options.DefaultPrinterPartAdjustmentRotation;
                    bOrgMirrorPrint = options.MirrorPrint;
                    bOrgRotate180 = options.Rotate180;

                    //Change the job's options to be configured specifically for supply saver this method call.	
                    options.SupplySaver = true;
                    options.SupplySaverPageFillSearchType = default(SupplySaverPageFillSearchType);
                    options.EndOfJobCutOption = EndOfJobCutOption.None;
                    options.PrintAdjustmentHorizontal = 0.0;
                    options.PrintAdjustmentVertical = 0.0;
                    options.MirrorPrint = combinedJobPrintOptions.MirrorPrint;
                    options.Rotate180 = combinedJobPrintOptions.Rotate180;

                    List<DirectPrintPageData> SubDirectPrintPageDataList = null;
                    this.GenerateThePrintJob(options, regionList[i], ref SubDirectPrintPageDataList, ref errorState);

                    //Change the job's options to be their original values.
                    options.SupplySaver = bOrgSupplySaver;
                    options.SupplySaverPageFillSearchType = eOrgFillSearchType;
                    options.EndOfJobCutOption = eOrgEndOfJobCutOption;
                    options.PrintAdjustmentHorizontal = fHorzAdjustment;
                    options.PrintAdjustmentVertical = fVertAdjustment;
                    options.DefaultPrinterPartAdjustmentHorizontal = fDeflt3rdPartyAdj;
                    options.DefaultPrinterPartAdjustmentVertical = fDeflt3rdPartyAdjVert;
                    options.DefaultPrinterPartAdjustmentRotation = fDeflt3rdPartyAdjRot;
                    options.MirrorPrint = bOrgMirrorPrint;
                    options.Rotate180 = bOrgRotate180;

                    //Add this sub-job's set of elements to the combined page data list.
                    DirectPrintPageDataList.AddRange(SubDirectPrintPageDataList);
                }
            }//for (int i = 0; i < printOptionsList.Count; i++)

            // The shared fields switch to the combined options, with the internal data and render
            // data from the last matching sub-job, before the combined list is checked.
            if (DirectPrintPageDataList.Count != 0)
            {
                this.m_options = combinedJobPrintOptions;
                this.m_options.Tag = this.m_internalOptions;
                this.m_renderData.Options = this.m_options;
                this.m_renderData.bTiling = m_options.Tiling;
                this.m_renderData.bSupplySaver = m_options.SupplySaver;
                this.m_renderData.bTwoSidedPrintJob = m_options.SideToPrint == SideToPrint.Duplex;

                this.CheckForPrintJobOptions(ref DirectPrintPageDataList, ref errorState);
            }
        }

        /// <summary>
        /// Steps: refresh the region from part info for the printer's driver, sort by Z order, and
        /// count labels when printing all of them. It then sets the shared fields, applies printer
        /// and part adjustments, records the margins and size, builds the paginator and render
        /// data, and creates the pages into the ref list.
        /// </summary>
        private void GenerateThePrintJob
        (PrintOptions options, Region region,
         ref List<DirectPrintPageData> DirectPrintPageDataList, ref PrintJobErrors errorState)
        {
            options.LabelPartInfo.UpdateRegionFromPartInfo(region, options.SelectedPrinter.PrinterInfo.DriverName, false);
            region.SortByZOrder();

            // TotalLabelCount is overwritten only for LabelsToPrint.All; other modes keep the
            // count the caller supplied.
            if (options.LabelsToPrint == LabelsToPrint.All)
            {
                options.TotalLabelCount = region.LabelContents.GetPrintableLabelQty();
            }
            m_internalOptions = new DirectInternalPrintData();

            this.m_region = region;
            this.m_options = options;
            this.m_options.Tag = this.m_internalOptions;

            int iNextPage = 0;
            // Only the first label content's override length, divided by 10000, replaces the
            // region height. If that label is missing or has no override, the height is left
            // unchanged.
            LabelContent labelContent = m_region.LabelContents.Find(iNextPage);

            if (labelContent != null)
            {
                if (labelContent.OverrideLabelLength != null)
                {
                    m_region.Height = (double)labelContent.OverrideLabelLength.Value / 10000;
                }
            }

            // The order matters. Printer adjustments run first because the i7500 step can add to
            // the default part adjustment, and AdjustforDefaultPrinterPartAdjustment then applies
            // it. The caller's values are put back by CleanupAfterPrintJobGeneration, after the job
            // has been rendered with them.
            this.m_orgPartAdjustment = (options, options.DefaultPrinterPartAdjustmentHorizontal, options.DefaultPrinterPartAdjustmentVertical);
            this.AdjustForPrinter();
            this.AdjustforDefaultPrinterPartAdjustment();

            // Recorded after the adjustments, so these values include any i7500 growth, margin
            // zeroing and part-adjustment growth.
            this.m_internalOptions.LeftMargin = m_region.PageProperties.LeftMargin;
            this.m_internalOptions.TopMargin = m_region.PageProperties.TopMargin;
            this.m_internalOptions.PageWidth = m_region.Width;
            this.m_internalOptions.PageHeight = m_region.Height;

            this.m_paginator = new DirectPaginator(region, options);

            this.m_renderData = new DirectRenderData();
            this.m_renderData.Options = this.m_options;
            this.m_renderData.ShouldUseInternetPrintingProtocol = PrinterSpecificInfoDataBase.Instance.ShouldUseInternetPrintingProtocol(this.m_options.SelectedPrinter.PrinterInfo.DriverName);
            // SetupPrinterControls runs after Options and the IPP flag are set. The render flags
            // below are assigned after it.
            this.SetupPrinterControls();

            this.m_renderData.bReversePrint = false;
            this.m_renderData.fCumulativeCutPageLen = 0.0;
            this.m_renderData.ShouldUseSoftwareIPP = PrinterSpecificInfoDataBase.Instance.ShouldUseSoftwareIPP(this.m_options.SelectedPrinter.PrinterInfo.DriverName);
            this.m_renderData.groupEntityRotationAnchor = new Point(0.0, 0.0);
            this.m_renderData.groupEntityRotationAngle = 0.0;
            this.m_renderData.bTiling = m_options.Tiling;
            this.m_renderData.bTwoSidedPrintJob = m_options.SideToPrint == SideToPrint.Duplex;
            this.m_renderData.bSupplySaver = m_options.SupplySaver;
            this.CreateThePrintPages(ref DirectPrintPageDataList, ref errorState);
        }

        /// <summary>
        /// Logs the adjustment when it is non-zero. It then always grows the region and the
        /// sub-label size by the absolute adjustments, so a shift in either direction still fits.
        /// For example, a horizontal adjustment of -0.05 turns a width of 2.0 into 2.05. Rotation
        /// is added and reduced modulo 360, so 270 plus 180 gives 90. The C# remainder keeps the
        /// sign, so -90 stays -90.
        /// </summary>
        private void AdjustforDefaultPrinterPartAdjustment()
        {
            if (m_options.DefaultPrinterPartAdjustmentHorizontal != 0 ||
                m_options.DefaultPrinterPartAdjustmentVertical != 0)
            {
                ProxyLogger.Instance.Info("Adding part adjustment");
                ProxyLogger.Instance.Info("Part: " + m_options.LabelPartInfo.Name + YNumberDelimiter + m_options.LabelPartInfo.DefaultYNumber);
                ProxyLogger.Instance.Info(string.Format("Horz: {0}", m_options.DefaultPrinterPartAdjustmentHorizontal));
                ProxyLogger.Instance.Info(string.Format("Vert: {0}", m_options.DefaultPrinterPartAdjustmentVertical));
            }
            m_region.Width += Math.Abs(m_options.DefaultPrinterPartAdjustmentHorizontal);
            m_region.Height += Math.Abs(m_options.DefaultPrinterPartAdjustmentVertical);
            m_region.PageProperties.SubLabelWidth += Math.Abs(m_options.DefaultPrinterPartAdjustmentHorizontal);
            m_region.PageProperties.SubLabelHeight += Math.Abs(m_options.DefaultPrinterPartAdjustmentVertical);
            m_options.LabelPartInfo.Rotation += m_options.DefaultPrinterPartAdjustmentRotation;
            m_options.LabelPartInfo.Rotation %= 360;
            // For slit-sleeve parts, the horizontal gap shrinks by the same amount the width grew.
            if (m_options.LabelPartInfo.IsSlitSleeve)
            {
                m_region.PageProperties.HorizontalGap -= Math.Abs(m_options.DefaultPrinterPartAdjustmentHorizontal);
            }
        }

        /// <summary>
        /// Can be called repeatedly, or before any job, because each step checks for null. It
        /// refreshes the region from part info without a thumbnail, writes the saved default part
        /// adjustments back to the options they were taken from, and clears the Tag and every
        /// shared field.
        /// </summary>
        private void CleanupAfterPrintJobGeneration()
        {
            if (this.m_options?.LabelPartInfo != null && this.m_region != null)
            {
                this.m_options.LabelPartInfo.UpdateRegionFromPartInfo(this.m_region, createThumbnail: false);
            }
            if (this.m_orgPartAdjustment.options != null)
            {
                this.m_orgPartAdjustment.options.DefaultPrinterPartAdjustmentHorizontal = this.m_orgPartAdjustment.horizontal;
                this.m_orgPartAdjustment.options.DefaultPrinterPartAdjustmentVertical = this.m_orgPartAdjustment.vertical;
                this.m_orgPartAdjustment = default;
            }

            this.m_renderData = null;
            this.m_internalOptions = null;
            if (this.m_options != null)
            {
                this.m_options.Tag = null;
            }
            this.m_paginator = null;
            this.m_region = null;
            this.m_options = null;
        }

        /// <summary>
        /// Builds a flat list of label positions in page, stack and label order, caches it, and
        /// returns the entry at nLabelIndex. An index at or past the end returns false and leaves
        /// xLoc and yLoc unchanged; no stored pages also returns false.
        /// </summary>
        public bool GetLabelLocationFromThePrintJob(int nLabelIndex, bool bUseAccumulativeLength, ref float xLoc, ref float yLoc)
        {
            bool bReturnValue = false;

            if (this.m_DirectPrintPageDataList != null)
            {
                // The cache is rebuilt when it is null or when the requested mode differs from the
                // mode it was built with.
                if (m_DirectPrintPageLabelLocationPts == null || (bUseAccumulativeLength != m_bUseAccumulativeLength))
                {
                    this.m_bUseAccumulativeLength = bUseAccumulativeLength;

                    double fAccumalativeLength = 0.0;
                    this.m_DirectPrintPageLabelLocationPts = new List<PointF>();
                    for (int nCurPage = 0; nCurPage < this.m_DirectPrintPageDataList.Count; nCurPage++)
                    {
                        DirectPrintPageData curDirectPrintPageData = this.m_DirectPrintPageDataList[nCurPage];
                        for (int nCurStack = 0; nCurStack < curDirectPrintPageData.m_DirectPrintPageStackDataList.Count; nCurStack++)
                        {
                            DirectPrintPageStackData curDirectPrintPageStkData = curDirectPrintPageData.m_DirectPrintPageStackDataList[nCurStack];
                            for (int nCurLabel = 0; nCurLabel < curDirectPrintPageStkData.m_DirectPageContextList.Count; nCurLabel++)
                            {
                                PointF tempLoc = curDirectPrintPageStkData.m_PageLocation[nCurLabel];
                                // In accumulative mode, Y is shifted by the heights of all earlier
                                // pages plus the page index times that label's unprintable top.
                                // For example, with pages 4.0 high, an unprintable top of 0.1 and
                                // a label at Y 0.5 on page index 2, Y becomes 0.5 + 0.2 + 8.0 =
                                // 8.7.
                                if (bUseAccumulativeLength)
                                {
                                    tempLoc.Y += (float)(nCurPage * curDirectPrintPageStkData.m_UnprintableTop[nCurLabel]);
                                    tempLoc.Y += (float)fAccumalativeLength;
                                }

                                this.m_DirectPrintPageLabelLocationPts.Add(tempLoc);
                            }
                        }
                        fAccumalativeLength += curDirectPrintPageData.m_OverallPageHeight;
                    }
                }

                if (this.m_DirectPrintPageLabelLocationPts != null)
                {
                    if (nLabelIndex < this.m_DirectPrintPageLabelLocationPts.Count)
                    {
                        xLoc = this.m_DirectPrintPageLabelLocationPts[nLabelIndex].X;
                        yLoc = this.m_DirectPrintPageLabelLocationPts[nLabelIndex].Y;
                        bReturnValue = true;
                    }
                }
            }
            return bReturnValue;
        }

        /// <summary>
        /// The length is the sum of the page heights plus, for each page, the unprintable top of
        /// its first stack's first label. For example, three pages 4.0 high with 0.1 each give
        /// 12.3.
        /// </summary>
        public void GetPrintJobSize(ref double fPrintJobWidth, ref double fPrintJobLength)
        {
            fPrintJobWidth = 0.0;
            fPrintJobLength = 0.0;
            if (this.m_DirectPrintPageDataList != null && this.m_DirectPrintPageDataList.Count != 0)
            {
                // The width is taken from the first page. An empty list leaves both sizes at zero.
                fPrintJobWidth = this.m_DirectPrintPageDataList[0].m_OverallPageWidth;
                for (int i = 0; i < this.m_DirectPrintPageDataList.Count; i++)
                {
                    fPrintJobLength += this.m_DirectPrintPageDataList[i].m_OverallPageHeight;
                    // Every page is expected to hold at least one stack with at least one label.
                    DirectPrintPageStackData curStackData = this.m_DirectPrintPageDataList[i].m_DirectPrintPageStackDataList[0];
                    fPrintJobLength += curStackData.m_UnprintableTop[0];
                }
            }
        }

        /// <summary>
        /// Runs the i7500 shift, then margin zeroing, then the 180-degree rotation adjustment. An
        /// exception, including a failed cast of PMInformation, is logged and swallowed. Any later
        /// steps are then skipped, and generation continues with the adjustments applied so far.
        /// </summary>
        private void AdjustForPrinter()
        {
            try
            {
                IPrinter printer = m_options.SelectedPrinter;
                PrintTimeSettings settings = ((DirectPrintMethodInformation)printer.PrinterInfo.PMInformation).PrintTimeSettings;
                if (Common.IsBradyi7500Printer(printer))
                {
                    this.AdjustForI7500();
                }
                if (settings.PtaSetMarginsToZero)
                {
                    this.SetMarginsToZero();
                }
                if (m_options.Rotate180)
                {
                    this.AdjustForRotation();
                }
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }
        }

        /// <summary>
        /// Smart-substrate parts get no shifts; only non-continuous parts with a maximum zone
        /// rotation of 270 are turned an extra 180 degrees. Other parts shift by the top margin
        /// vertically and by the web width left over horizontally. For example, in part units, a
        /// web of 4.0 with three labels 1.0 wide, left margins of 0.25 and gaps of 0.1 leaves 4 - 3
        /// - 0.5 - 0.2 = 0.3, which PartDimensionInInches then converts.
        /// </summary>
        private void AdjustForI7500()
        {
            LabelPartInfo labelPartInfo = m_options.LabelPartInfo;
            if (labelPartInfo == null)
            {
                return;
            }
            if (this.m_options.IsSubstrateSmart)
            {
                if (!labelPartInfo.IsContinuous && labelPartInfo.MaxZoneRotation == 270)
                {
                    labelPartInfo.Rotation += 180.0;
                    labelPartInfo.Rotation %= 360.0;
                    ProxyLogger.Instance.Info("Max zone rotation for " + labelPartInfo.Name + " is 270. Rotating it 180.");
                }
                return;
            }

            double yAdjustment = labelPartInfo.MarginTop.PartDimensionInInches();
            double xAdjustment = (labelPartInfo.WebWidth - labelPartInfo.Width * labelPartInfo.ColumnsPerSheet - labelPartInfo.MarginLeft * 2 - (labelPartInfo.GapHorizontal *
                                    (labelPartInfo.ColumnsPerSheet - 1))).PartDimensionInInches();

            // XOR: the shifts are negated when exactly one of the part rotation being 180 or
            // Rotate180 holds. If both hold, they cancel out. Mirror printing negates only the
            // horizontal shift.
            bool orientationIsFlipped = labelPartInfo.Rotation == 180 ^ this.m_options.Rotate180;
            if (orientationIsFlipped)
            {
                xAdjustment *= -1;
                yAdjustment *= -1;
            }
            if (this.m_options.MirrorPrint)
            {
                xAdjustment *= -1;
            }
            // A positive shift grows the region. A zero or negative shift is subtracted from the
            // default part adjustment, which raises it by the shift's size, and
            // AdjustforDefaultPrinterPartAdjustment later grows the region by that amount.
            if (yAdjustment > 0)
            {
                m_region.Height += yAdjustment;
                m_region.PageProperties.SubLabelHeight += yAdjustment;
            }
            else
            {
                m_options.DefaultPrinterPartAdjustmentVertical -= yAdjustment;
            }
            if (xAdjustment > 0)
            {
                m_region.Width += xAdjustment;
                m_region.PageProperties.SubLabelWidth += xAdjustment;
            }
            else
            {
                m_options.DefaultPrinterPartAdjustmentHorizontal -= xAdjustment;
            }
            PrintEngine.Logging.ProxyLogger.Instance.Info($"i7500-specific shifts for {labelPartInfo.Name}: Vertical: {yAdjustment}, Horizontal: {xAdjustment}.");
        }

        /// <summary>
        /// Takes the left and top margins out of the region's size before zeroing them. For
        /// example, a width of 4.0 with a 0.25 left margin becomes 3.75 with a margin of 0.
        /// </summary>
        private void SetMarginsToZero()
        {
            m_region.Width -= m_region.PageProperties.LeftMargin;
            m_region.Height -= m_region.PageProperties.TopMargin;
            m_region.PageProperties.LeftMargin = 0.0;
            m_region.PageProperties.TopMargin = 0.0;
        }
    }
}
