/*
 * Streams a full-color print job to a printer as one chunked IPP-over-HTTP request, sent to a
 * file, a TCP connection or a WinUSB stream. PrintJobStart opens the transport and writes the
 * request and job header chunks. Each page then gets a page header chunk from PrintPageStart and
 * an RGB band from ProcessAndSendFullColorPage. PrintJobEnd writes the closing chunk, tries to
 * read the printer's reply and releases everything. The IPP client, stream, TCP client and page
 * settings are fields shared across these calls, so they must run in that order on one instance,
 * and each asynchronous client call is awaited synchronously.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Syranex.Printing.Core;
using PrintEngine.Common;
using PrintEngine.Logging;
using PrintEngine.Printing.Direct;
using PrintEngine.PrinterServices;

namespace PrintEngine.Printing
{
    public class FullColorPrintDataGenerator : IPrintDataPrinterLanguageGenerator
    {
        /// <summary>
        /// New for each job and sent as SyranexJobId in the job header.
        /// </summary>
        private string _printJobGuid;
        /// <summary>
        /// Writes the chunked request onto _stream; it is created in GeneratePrintJobHeader and
        /// disposed in PrintJobEnd.
        /// </summary>
        private IppHttpClient _ippHttpClient;
        private Stream _stream;
        /// <summary>
        /// Set only for network printers.
        /// </summary>
        private TcpClient _tcpClient;
        /// <summary>
        /// Set for each page; ProcessAndSendFullColorPage reads its Width.
        /// </summary>
        private PwgPageConfig _pageConfig;

        public bool LandscapeIsRotated;

        #region Custom Page Processing Methods

        public void SetPageProcessingStartLocation(DirectRenderData renderData)
        {
            // Orientation and mirroring choose the raster start corner: landscape gives
            // bottom-right when mirrored, else top-left; portrait gives top-right when mirrored,
            // else bottom-left.
            if (renderData.bLandscape)
            {
                if (renderData.bMirrorPrint)
                {
                    renderData.nPageProcessingStartLoc = (int)PageProcessingStartLocation.BOTTOM_RIGHT;
                }
                else
                {
                    renderData.nPageProcessingStartLoc = (int)PageProcessingStartLocation.TOP_LEFT;
                }
            }
            else
            {
                if (renderData.bMirrorPrint)
                {
                    renderData.nPageProcessingStartLoc = (int)PageProcessingStartLocation.TOP_RIGHT;
                }
                else
                {
                    renderData.nPageProcessingStartLoc = (int)PageProcessingStartLocation.BOTTOM_LEFT;
                }
            }
        }

        #endregion

        #region Print Job Methods

        /// <summary>
        /// A fresh job id is made before the header is written because GeneratePrintJobHeader puts
        /// it into the job settings as SyranexJobId.
        /// </summary>
        public void PrintJobStart(DirectRenderData renderData, bool sendSTX = true)
        {
            // Format "N" gives 32 hex digits without hyphens.
            _printJobGuid = Guid.NewGuid().ToString("N");
            GeneratePrintJobHeader(renderData);
        }

        public void PrintPageStart(DirectRenderData renderData)
        {
            // Without options no page header is written, and _pageConfig keeps its previous value.
            if (renderData.Options == null)
                return;

            // Uncollated copies are set per page as count minus one; e.g. 3 label copies give
            // NumCopies 2. Collated copies are set on the job in GeneratePrintJobHeader instead.
            int numCopiesMinusOne = renderData.Options.Collate ? 0 : (renderData.Options?.LabelCopies - 1) ?? 0;
            // Sizes in dots are truncated, not rounded; e.g. 4.0 in × 300 gives Width 1200.
            _pageConfig = new PwgPageConfig
            {
                Width = (int)(renderData.fPageWidth * renderData.xUPI),
                Height = (int)(renderData.fPageHeight * renderData.yUPI),
                DpiX = renderData.xUPI,
                DpiY = renderData.yUPI,
                NumCopies = numCopiesMinusOne,
                Quality = renderData.Options.SetQualityMode
            };

            // Runs the async write on the thread pool and blocks until it completes, so exceptions
            // reach the caller.
            Task.Run(() => _ippHttpClient.WritePageHeaderChunkAsync(_pageConfig)).GetAwaiter().GetResult();
        }

        public void PrintPageEnd(DirectRenderData renderData, DirectPrintPageData printPageData)
        {
            // The chunked request body is terminated once for the whole job in PrintJobEnd().
        }

        public void PrintJobEnd(DirectRenderData renderData)
        {
            // The finally block releases the client, stream and TCP connection even when writing
            // the closing chunk fails; that failure still propagates.
            try
            {
                // Terminate the chunked body (empty final chunk with trailer/footer + blank line).
                Task.Run(() => _ippHttpClient.WriteChunkedHttpRequestFooterAsync()).GetAwaiter().GetResult();

                // Optional: read IPP response (status-code etc). Skip if not needed.
                if (_stream != null && _stream.CanRead)
                {
                    // A reply is read only from readable streams, so a write-only FileStream used
                    // for print-to-file skips this.
                    try
                    {
                        // The token cancels the read after 30 seconds.
                        using (var readCts = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                        {
                            var response = Task.Run(() => IppHttpResponseReader.ReadAsync(_stream, readCts.Token)).GetAwaiter().GetResult();
                            ProxyLogger.Instance.Info($"IPP Response received. HTTP Status: '{response.HttpStatusLine}', IPP Status: {response.IppStatusDescription} (0x{response.IppStatusCode:X4})");
                        }
                    }
                    catch (Exception readEx)
                    {
                        // Read failures are only logged, so ending the job still completes.
                        ProxyLogger.Instance.Error($"Error reading IPP response from printer: {readEx.Message}");
                    }
                }
            }
            finally
            {
                // File output is flushed before the client and stream are closed.
                if (_stream is FileStream fs)
                    fs.Flush();

                (_ippHttpClient as IDisposable)?.Dispose();
                // The fields are cleared so that the next PrintJobStart builds new ones.
                _ippHttpClient = null;

                _stream?.Close();
                _stream = null;

                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                    _tcpClient = null;
                }
            }
        }

        #endregion

        #region Not Supported Methods

        /// <summary>
        /// Pages are sent whole through ProcessAndSendFullColorPage, so the line-based raster calls
        /// below either do nothing, report no support, or throw.
        /// </summary>
        public bool RequiresSingleLabelPrintJobs() => true;
        public void SendEmptyLines(Stream destStream, int nEmptyLineCount) { }
        public void StartRunLengthLine(Stream destStream, int nByteCount) { }
        public void SendGraphicsLine(Stream destStream, byte[] pData, short nByteCount) { }
        public bool SupportsLineRepeat() => false;
        public void SendLineRepeat(Stream destStream, int nRepeatCount) => throw new InvalidOperationException("not supported");
        public void SetRibbonColor(Stream destStream, bool bOverPrint, int nPromptType, bool bPrintInOrderSent, int nPanelColor) { }
        public void SendMonoBitmap(DirectRenderData renderData, int? color, Stream bitmapImageData) => throw new InvalidOperationException("not supported");
        public bool UseStartGraphicsLine() => false;

        #endregion

        #region Private Methods

        private void GeneratePrintJobHeader(DirectRenderData renderData)
        {
            // With no selected printer nothing is opened, and _ippHttpClient stays null.
            if (renderData?.Options?.SelectedPrinter == null)
                return;

            var numCopies = renderData.Options.LabelCopies;
            var numCopiesMinusOne = 0;
            // Integer division, so 6 pages with 3 copies give 2 impressions. A LabelCopies of 0
            // throws DivideByZeroException here, outside the try block.
            var numImpressions = renderData.printJobPageCount / numCopies;
            string uri = string.Empty;
            PrinterInformation pi = renderData.Options.SelectedPrinter.PrinterInfo;

            // Collated jobs carry copies minus one at job level, while PrintPageStart sets
            // per-page copies to 0 for them.
            if (renderData.Options.Collate)
            {
                numCopiesMinusOne = renderData.Options?.LabelCopies - 1 ?? 0;
            }

            try
            {
                // SETUP THE STREAM AND CLIENT
                if (renderData.Options.PrintToFile)
                {
                    // Print-to-file writes the same HTTP request bytes to a new file, replacing
                    // any existing one.
                    _stream = new FileStream(renderData.Options.PrintFileName, FileMode.Create, FileAccess.Write, FileShare.None);
                    _ippHttpClient = new IppHttpClient(_stream);
                    uri = renderData.Options.SelectedPrinter.Name;
                }
                else if (pi.IsNetworkPrinter)
                {
                    string ipAddress = pi.NetworkHost;
                    // 631 is the standard IPP port.
                    int port = 631;
                    _tcpClient = new TcpClient(ipAddress, port);
                    _stream = _tcpClient.GetStream();
                    _ippHttpClient = new IppHttpClient(_stream, ipAddress, port);
                    uri = $"{ipAddress}:{port.ToString()}";
                }
                else
                {
                    // For USB connections, use WinUSB to send IPP-over-USB traffic directly
                    string usbDeviceName = null, deviceSerialNumber = null, usbPort = null;
                    uint usbVid = 0, usbPid = 0;
                    bool isPiclLitePrinter = false, isBcsUsbPrinter = false;
                    // Of the USB details, only the serial number is used, to choose the matching
                    // WinUSB device.
                    pi.PMInformation.GetUsbPrinterInfo(out usbDeviceName, out deviceSerialNumber, out usbPort, out usbVid, out usbPid, out isPiclLitePrinter, out isBcsUsbPrinter);
                    _stream = new WinUsbStream(deviceSerialNumber);
                    _ippHttpClient = new IppHttpClient(_stream);
                    uri = renderData.Options.SelectedPrinter.Name;
                }

                // WRITE JOB HEADER USING IPP-OVER-HTTP
                Task.Run(() => _ippHttpClient.WriteChunkedHttpRequestHeaderAsync()).GetAwaiter().GetResult();

                // Job name, id, copies, impression count, media name and size, and finishing are
                // sent together in the job header chunk.
                var jobConfig = new IppJobConfig
                {
                    JobName = renderData.Options?.DocumentName,
                    SyranexJobId = _printJobGuid,
                    Copies = numCopiesMinusOne,
                    PrinterUri = "ipp://" + uri + "/ipp/print",
                    Impressions = numImpressions,
                    MediaCatalogNumber = renderData.substrateTapePartName,
                    MediaHeightIn = renderData.fPageHeight,
                    MediaWidthIn = renderData.fPageWidth,
                    Finishings = GetCutMode(renderData.Options.EndOfJobCutOption)
                };

                Task.Run(() => _ippHttpClient.WriteJobHeaderChunkAsync(jobConfig)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                (_ippHttpClient as IDisposable)?.Dispose();
                // On any failure, everything opened so far is released before the error is
                // rethrown.
                _ippHttpClient = null;

                _stream?.Dispose();
                _stream = null;

                if (_tcpClient != null)
                {
                    _tcpClient.Close();
                    _tcpClient = null;
                }

                // The URI in the message is still empty if setup failed before it was assigned.
                throw new IOException("Error connecting to printer at " + uri + " - " + ex.Message, ex);
            }
        }

        private Finishings GetCutMode(EndOfJobCutOption cutOption)
        {
            // CutOnly maps to Cut, NoCut to RollCut, and every other option, FeedAndCut included,
            // to MinorLabelSeparation.
            switch (cutOption)
            {
                case EndOfJobCutOption.CutOnly:
                    return Finishings.Cut;
                case EndOfJobCutOption.NoCut:
                    return Finishings.RollCut;
                default:
                    return Finishings.MinorLabelSeparation;
            }
        }

        public void StartGraphicsLine(Stream destStream, short nByteCount) { }

        public bool ProcessAndSendFullColorPage(DirectRenderData renderData, PrintProcessControlVars ppcv, int nLineCount, System.Drawing.Color backDwgClr, int[] intBmpPixels)
        {
            byte[] bytePrinterPixels = null;
            try
            {
                int intBckClr = backDwgClr.ToArgb();
                int index = 0;
                int j = 1;

                // Three bytes per source pixel; only nLineCount × nRasterLinePixelCount triples
                // are filled, and the rest stay zero.
                bytePrinterPixels = new byte[intBmpPixels.Length * 3];

                int xStartLocLocal = ppcv.xStartLoc;
                int yStartLocLocal = ppcv.yStartLoc;
                // The stride that turns (x,y) into an array index is nLineCount in landscape and
                // the raster line width otherwise.
                int pageWidth = renderData.bLandscape ? nLineCount : renderData.nRasterLinePixelCount;

                for (int lineIdx = 0; lineIdx < nLineCount; lineIdx++)
                {
                    // The index is x + y × stride; j is 1, so it leaves the index unchanged. E.g.
                    // a start of (2,1) with stride 100 gives 102.
                    int localLoc = (xStartLocLocal + (yStartLocLocal * pageWidth)) * j;
                    for (int pixel = 0; pixel < renderData.nRasterLinePixelCount; pixel++)
                    {
                        bool bOutputThisPixel = false;
                        int pbmColor = 0;
                        pbmColor = intBmpPixels[localLoc];

                        // Net effect of the tests below: the pixel's own RGB is written, except
                        // that under reverse print a zero pixel gets the background's RGB when the
                        // background is not zero.
                        if (pbmColor != 0 && pbmColor != intBckClr)
                        {
                            bOutputThisPixel = true;
                        }
                        if (renderData.bReversePrint)
                        {
                            if (pbmColor == intBckClr)
                            {
                                bOutputThisPixel = true;
                            }
                        }
                        else
                        {
                            if (pbmColor != intBckClr)
                            {
                                bOutputThisPixel = true;
                            }
                        }

                        if (bOutputThisPixel)
                        {
                            // Red comes from bits 16–23, green from 8–15 and blue from 0–7, and
                            // alpha is dropped; e.g. 0xFF336699 gives 0x33, 0x66, 0x99.
                            bytePrinterPixels[index] = (byte)((intBmpPixels[localLoc] & (255 << 16)) >> 16);
                            bytePrinterPixels[index + 1] = (byte)((intBmpPixels[localLoc] & (255 << 8)) >> 8);
                            bytePrinterPixels[index + 2] = (byte)(intBmpPixels[localLoc] & 255);
                        }
                        else
                        {
                            bytePrinterPixels[index] = (byte)((intBckClr & (255 << 16)) >> 16);
                            bytePrinterPixels[index + 1] = (byte)((intBckClr & (255 << 8)) >> 8);
                            bytePrinterPixels[index + 2] = (byte)(intBckClr & 255);
                        }
                        index += 3;
                        // Steps to the next pixel using the x and y pixel increments, so one loop
                        // serves every start corner and orientation.
                        localLoc += (ppcv.xNextPixelInc + (ppcv.yNextPixelInc * pageWidth)) * j;
                    }
                    // Moves the line start for the next output line by the line increments.
                    xStartLocLocal += ppcv.xNextLineInc;
                    yStartLocLocal += ppcv.yNextLineInc;
                }

                // The whole page goes out as one band chunk, with the page width and 0 as
                // arguments; PrintPageStart must have set _pageConfig first.
                Task.Run(() => _ippHttpClient.WritePageBandChunkAsync(bytePrinterPixels, _pageConfig.Width, 0)).GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                // Any failure, whether from indexing or from the write, is reported as false
                // instead of being thrown.
                return false;
            }

            return true;
        }

        public PrinterLanguageImageType PrinterLanguageImageTypeSupported()
        {
            return PrinterLanguageImageType.JSON;
        }

        #endregion

        #region Cut Page Start/End
        /// <summary>
        /// Cut data is not produced by this generator, so these three calls do nothing.
        /// </summary>
        public void CutPageStart(DirectRenderData renderData)
        { }

        public void CutPageEnd(DirectRenderData renderData)
        { }

        public void CutPath(DirectRenderData renderData, System.Drawing.Point[] points, int nNumPoints, bool bClosePath)
        { }

        #endregion
        public IPrintDataPrinterLanguageGenerator Clone(bool createNewPrintPageAndLayers = false)
        {
            // Cloning always throws.
            throw new NotSupportedException();
        }
    }
}
