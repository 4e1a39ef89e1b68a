using PrintEngine.Logging;
using PrintEngine.Printing.Direct;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace PrintEngine.Printing.Direct.Streaming
{
    /// <summary>
    /// Represents a data flow block that is used to render and print a
    /// single page while streaming.
    /// </summary>
    internal class StreamPrintJobBlock : ITargetBlock<PageToStream>
    {
        /// <summary>
        /// Not read or written by any member of this class.
        /// </summary>
        private int m_flowControlIndex;
        // This block performs the complete processing of a page.
        private readonly IPropagatorBlock<PageToStream, PageToStream> _renderPageBlock;

        // This block sends the rendered page to the printer.
        private readonly ITargetBlock<PageToStream> _sendToPrinterBlock;

        // for performance testing, does not actually send to printer
        private readonly Func<PageToStream, bool> _processTheCurrentPage;

        /// <summary>
        /// Timeout handed to every non-sync write; it is also the default sync timeout for printer
        /// types without a case below.
        /// </summary>
        private readonly int _overrideTimeOut = (int)_oneThousandMinutes;
        private int _flowControlResetTimeOutSeconds = 10;
        private int _syncTimeOutValue;
        /// <summary>
        /// 1000 minutes is 60,000,000 ms, which fits in an int, so the casts below do not overflow.
        /// </summary>
        static readonly double _oneThousandMinutes = TimeSpan.FromMinutes(1000).TotalMilliseconds;

        private DirectPrintInterface.Interface _directPrinterInterface;
        public DirectPrintInterface.Interface DirectPrinterInterface
        {
            get
            {
                return _directPrinterInterface;
            }
            set
            {
                _directPrinterInterface = value;
                // Setting this property also fixes the sync-write timeout, so assign it before any
                // page is sent; assigning null throws here.
                // The timeout depends on the printer model, which the driver name carries.
                switch (new[] { "i7200", "i5300", "i7500" }.FirstOrDefault(model => DriverName?.IndexOf(model, StringComparison.OrdinalIgnoreCase) >= 0))
                {
                    case "i7200":
                        // i7200 printers may take 17 minutes to print
                        // However, I don't expect them to take any where close to that amount of time.
                        _syncTimeOutValue = (int)_oneThousandMinutes;
                        break;

                    case "i5300":
                        // i5300 printers may take 13 minutes to print
                        // However, I don't expect them to take any where close to that amount of time.
                        _syncTimeOutValue = (int)_oneThousandMinutes;
                        break;

                    case "i7500":
                        // One hour is 3,600,000 ms.
                        _syncTimeOutValue = (int)TimeSpan.FromHours(1).TotalMilliseconds;
                        break;

                    default:
                        _syncTimeOutValue = _overrideTimeOut;
                        break;
                }
            }
        }
        public string PrinterName { get; set; }
        public string DriverName { get; set; }

        private bool _flowControlFlagStatus;
        public bool FlowControlFlagStatus
        {
            get { return _flowControlFlagStatus; }
            set
            {
                // The check only skips a redundant store; reads elsewhere poll this flag without
                // locking, so a change shows up on the next 250 ms poll.
                if (_flowControlFlagStatus != value)
                {
                    _flowControlFlagStatus = value;
                }
            }
        }

        public StreamPrintJobBlock(Func<PageToStream, bool> processTheCurrentPage, string driverName)
        {
            DriverName = driverName;

            #region Initialize blocks.

            // Pages render in parallel, but the TransformBlock still emits them in input order, so
            // the printer receives pages in sequence.
            int maxDegreeOfParallelism = Environment.ProcessorCount; //one for each core

            // DriverName comes with the constructor, because the block's options are fixed here.
            if (Common.IsBradyi7500Printer(DriverName))
            {
                maxDegreeOfParallelism = 1;
            }

            var renderPageBlockOptions = new ExecutionDataflowBlockOptions
            {
                MaxDegreeOfParallelism = maxDegreeOfParallelism
            };
            // RenderPage rethrows on failure, which faults this block; the link below then carries
            // that fault on to the send block and so to Completion.
            _renderPageBlock = new TransformBlock<PageToStream, PageToStream>(
                async page => await RenderPage(page),
                renderPageBlockOptions);

            // Default options give a degree of parallelism of one, so pages are written to the
            // port one at a time and in order.
            _sendToPrinterBlock = new ActionBlock<PageToStream>(
                async page => await SendToPrinter(page));

            _processTheCurrentPage = processTheCurrentPage;
            #endregion

            #region Chain the blocks together.

            //connect render the print block to the writer
            var propagateCompletion = new DataflowLinkOptions { PropagateCompletion = true };
            // With PropagateCompletion, calling Complete on the render block also completes the
            // send block once the queued pages have been written.
            _renderPageBlock.LinkTo(_sendToPrinterBlock, propagateCompletion);
            #endregion
        }

        #region Intercessory methods.

        /// <summary>
        /// Opens the connection.
        /// </summary>
        /// <returns></returns>
        public bool OpenConnection(List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError> printerCommunicationErrors = null)
        {
            // A null error list is replaced with a fresh one, so the interface always gets a list
            // to fill.
            DirectPrintInterface.Interface.ErrorMessage errorMessage = DirectPrinterInterface.OpenUniDiConnection(PrinterName, printerCommunicationErrors ?? new List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError>());
            return (errorMessage == DirectPrintInterface.Interface.ErrorMessage.ConnectionOpened);
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void CloseConnection()
        {
            DirectPrinterInterface.CloseConnection(PrinterName);
        }

        #endregion

        #region Data flow worker methods.

        private async Task<PageToStream> RenderPage(PageToStream page)
        {
            try
            {
                // On the i7500 this waits for the flow-control flag to clear before rendering; it
                // returns at once for other drivers.
                await WaitForI7500ProcessTimeout().ConfigureAwait(false);

                ProxyLogger.Instance.Info($"Rendering page {page.CurrentPageNumber}...");
                // A false result from the callback is treated like a render failure and faults the
                // pipeline.
                if (_processTheCurrentPage(page))
                {
                    // End-of-job commands are appended only to the last page's stream, so the job
                    // stays open until that page is sent.
                    if (page.IsLastPage)
                    {
                        // When the cut is started per page, no closing CutPageEnd is written here.
                        if (!page.DoCutPageStart)
                        {
                            page.RenderData.CdplGenerator.CutPageEnd(page.RenderData);
                            page.RenderData.fCumulativeCutPageLen = 0.0;
                        }
                        page.RenderData.PdplGenerator.PrintJobEnd(page.RenderData);
                        if (page.RenderData.PdplGenerator.RequiresSingleLabelPrintJobs())
                        {
                            // The stream position after PrintJobEnd marks the end of this job; the
                            // cast to int limits it to 2 GB.
                            page.RenderData.PrintJobMarkers.Add((int)page.RenderData.PrintJobOutputStream.Position);
                        }
                    }
                    ProxyLogger.Instance.Info($"Rendered page {page.CurrentPageNumber}.");

                    return page;
                }
                else
                {
                    throw new Exception($"Error rendering page {page.CurrentPageNumber}.");
                }
            }
            catch (System.Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
                throw new Exception($"Error rendering page {page.CurrentPageNumber}.", ex);
            }
            finally
            {
                // Runs after both success and failure, releasing render resources before the page
                // moves on to sending.
                if (page.RenderData != null)
                {
                    if (page.RenderData.IsDirect2dBeingUsed)
                    {
                        page.RenderData.direct2dRenderContext?.Close();
                        page.RenderData.direct2dRenderContext = null;
                    }

                    // Generators are set to null only when they were cloned for this page, so any
                    // shared generators stay intact.
                    if (page.CloneLanguageGenerators)
                    {
                        page.RenderData.PdplGenerator = null;
                        page.RenderData.CdplGenerator = null;
                    }
                    page.RenderData.rtb_PrintBand = null;
                }
            }
        }

        private async Task SendToPrinter(PageToStream page)
        {
            try
            {
                ProxyLogger.Instance.Info($"Sending page {page.CurrentPageNumber} to printer.");
                // Rewinds to the start, since rendering left the position at the end of the
                // stream.
                page.RenderData.PrintJobOutputStream.Position = 0;
                int bytesToWrite = (int)page.RenderData.PrintJobOutputStream.Length;
                int flowControlTimeoutValue = page.RenderData.m_nFlowControlTimeoutValue;

                // For the i7500 this adds a throttle delay that scales with the page size before
                // the first write.
                await WaitForI7500ProcessTimeout(bytesToWrite).ConfigureAwait(false);

                int writePortMaxByteCount = page.RenderData.m_nWritePortMaxBytecount;
                if (writePortMaxByteCount > 0)
                {
                    byte[] bytes = new byte[writePortMaxByteCount];
                    // The loop runs only while more than one full chunk remains; the last chunk,
                    // even if it is exactly full size, is sent by the block below. For example,
                    // with 10,000 bytes and a chunk size of 4,096, two chunks go out here and
                    // 1,808 bytes go out below.
                    while (bytesToWrite > writePortMaxByteCount)
                    {
                        page.RenderData.PrintJobOutputStream.Read(bytes, 0, writePortMaxByteCount);
                        int bytesWritten = 0;
                        if (page.RenderData.bDoSyncWrites)
                        {
                            bytesWritten = await SyncWriteAsync(bytes, flowControlTimeoutValue, writePortMaxByteCount, bytesWritten).ConfigureAwait(false);
                        }
                        else
                        {
                            bytesWritten = await WriteAsync(bytes, flowControlTimeoutValue, writePortMaxByteCount, bytesWritten).ConfigureAwait(false);
                        }
                        // A short write still advances the read position by a full chunk, so
                        // bytesToWrite must be reduced only by what was actually written.
                        bytesToWrite -= bytesWritten;
                    }
                }

                // Also covers a chunk size of zero or less, in which case the whole stream goes
                // out in one write.
                if (bytesToWrite > 0)
                {
                    byte[] bytes = new byte[bytesToWrite];
                    page.RenderData.PrintJobOutputStream.Read(bytes, 0, bytesToWrite);
                    int bytesWritten = 0;
                    if (page.RenderData.bDoSyncWrites)
                    {
                        await SyncWriteAsync(bytes, flowControlTimeoutValue, bytesToWrite, bytesWritten).ConfigureAwait(false);
                    }
                    else
                    {
                        await WriteAsync(bytes, flowControlTimeoutValue, writePortMaxByteCount, bytesWritten, bytesToWrite).ConfigureAwait(false);
                    }
                }

                ProxyLogger.Instance.Info($"Sent page {page.CurrentPageNumber} to printer.");
            }
            finally
            {
                // The stream is disposed even if a write throws, so a page cannot be sent twice.
                page.RenderData.PrintJobOutputStream?.Dispose();
            }
        }

        private async Task WaitForI7500ProcessTimeout(int bytesToWrite = 0)
        {
            if (!Common.IsBradyi7500Printer(DriverName))
            {
                return;
            }

            DateTime waitStart = DateTime.Now;
            // Polls every 250 ms. After FlowControlResetTimeoutSeconds it stops waiting and
            // proceeds anyway, logging the timeout instead of failing.
            while (FlowControlFlagStatus)
            {
                await Task.Delay(250).ConfigureAwait(false);

                //Timeout
                DateTime curTime = DateTime.Now;
                TimeSpan timeDiff = curTime.Subtract(waitStart);
                if (timeDiff.TotalSeconds > FlowControlResetTimeoutSeconds)
                {
                    ProxyLogger.Instance.Info($"I7500: while waiting for printer flow control status to reset (false), reset did not complete before timeout (sec): {FlowControlResetTimeoutSeconds}");
                    break;
                }
            }

            //Don't wait if this function is invoked to make sure the printer is not busy to fire the RestartReset to i7500 printer after print
            if (bytesToWrite > 0)
            {
                await WaitForThrottleControlTimeout(bytesToWrite).ConfigureAwait(false);
            }
        }

        private async Task WaitForThrottleControlTimeout(int bytesToWrite)
        {
            // 10 * 1024 * 5 = 51,200 bytes, counted as one second of printing.
            const int bytesForOneSecPrint = 10 * 1024 * 5;//Time frame as 1 Sec, each text line is 1024 bytes, text line printing ~= 5line/second
            // Integer division rounds down before scaling. For example, 120,000 bytes gives 2, so
            // a 2,000 ms delay; anything under 51,200 bytes gives no delay.
            int delayMilliseconds = (int)((bytesToWrite / bytesForOneSecPrint) * 1000.0);//Delay in ms

            if (delayMilliseconds > 0)
            {
                await Task.Delay(delayMilliseconds).ConfigureAwait(false);
                ProxyLogger.Instance.Info($"Printer throttle control set, delay: {delayMilliseconds}ms");
            }
        }


        private async Task<int> WriteAsync(byte[] bytes, int flowControlTimeoutValue, int writePortMaxByteCount, int bytesWritten, int bytesToWrite = 0)
        {
            List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError> printerCommunicationErrors = new List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError>();

            // The target is the caller's byte count when one is given; otherwise it is a full
            // chunk.
            bytesToWrite = bytesToWrite > 0 ? bytesToWrite : writePortMaxByteCount;

            while (bytesWritten < bytesToWrite)
            {

                // This overload takes no offset, so each pass hands only the bytes not yet
                // written to the printer.
                int writtenThisPass;
                DirectPrinterInterface.Write(PrinterName, bytesWritten == 0 ? bytes : bytes.Skip(bytesWritten).ToArray(), out writtenThisPass, _overrideTimeOut, printerCommunicationErrors);
                bytesWritten += writtenThisPass;
                // Any error reported by the interface aborts the page by throwing.
                CheckPrintcommunicationError(printerCommunicationErrors);
                // Without chunking, one write is counted as complete so the loop ends after a
                // single pass.
                if (writePortMaxByteCount == 0)
                {
                    bytesWritten = bytesToWrite;
                }

                // After a partial write, waits 5 s before the next attempt to let the printer
                // drain.
                if (bytesWritten < bytesToWrite)
                {
                    await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                }

                // The per-page flow-control delay applies after every write attempt, even a
                // complete one.
                if (flowControlTimeoutValue != 0)
                {
                    await Task.Delay(flowControlTimeoutValue).ConfigureAwait(false);
                }
            }
            return bytesWritten;
        }

        private async Task<int> SyncWriteAsync(byte[] bytes, int flowControlTimeoutValue, int writePortMaxByteCount, int bytesWritten)
        {
            int writtenThisPass = 0;
            List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError> printerCommunicationErrors = new List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError>();
            
            // The loop resumes from the offset already written, so a partial write sends only the
            // remainder. If Write keeps returning 0 bytes with no error, the loop never ends.
            while (bytesWritten < writePortMaxByteCount)
            {
                DirectPrinterInterface.Write(PrinterName, bytes, bytesWritten, writePortMaxByteCount - bytesWritten, out writtenThisPass, _syncTimeOutValue, printerCommunicationErrors);

                bytesWritten += writtenThisPass;
                CheckPrintcommunicationError(printerCommunicationErrors);
                if (bytesWritten < writePortMaxByteCount)
                {
                    await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
                }

                if (flowControlTimeoutValue != 0)
                {
                    await Task.Delay(flowControlTimeoutValue).ConfigureAwait(false);
                }
            }
            return bytesWritten;
        }

        private void CheckPrintcommunicationError(List<PrintEngine.Common.Framework.DiscoveryAndCommunication.PrinterCommunicationError> printerCommunicationErrors)
        {
            // A null list, or an empty one, counts as no error.
            if (printerCommunicationErrors?.Count > 0)
            {
                // Each reported error becomes an inner exception, so the original Exception
                // objects are kept inside.
                throw new AggregateException(
                    $"{printerCommunicationErrors.Count} error(s) communicating with the printer.",
                    printerCommunicationErrors.Select(pce => new Exception(pce.Message, pce.Exception)));
            }
        }

        /// <summary>
        /// Gets a <see cref="Task"/> object that represents the asynchronous operation and
        /// completion of the dataflow block.
        /// </summary>
        public Task Completion { get { return _sendToPrinterBlock.Completion; } }

        /// <summary>       
        /// Called to tell the first block that no more messages will arrive.
        /// When Complete is called, the first block completes after it processes all queued
        /// messages.
        /// Upon completion, the receiver (the last block) completes.
        /// </summary>
        public void Complete()
        {
            // Completing only the first block is enough; the link propagates completion to the
            // send block.
            _renderPageBlock.Complete();
        }

        /// <summary>
        /// Causes the dataflow block to complete in a faulted state.
        /// </summary>
        /// <param name="exception"></param>
        public void Fault(Exception exception)
        {
            // The fault reaches the send block through the link with PropagateCompletion set.
            _renderPageBlock.Fault(exception);
        }

        /// <summary>
        /// Offer a message to the first block.
        /// </summary>
        /// <param name="messageHeader"></param>
        /// <param name="messageValue"></param>
        /// <param name="source"></param>
        /// <param name="consumeToAccept"></param>
        /// <returns></returns>
        public DataflowMessageStatus OfferMessage(DataflowMessageHeader messageHeader,
                                                  PageToStream messageValue,
                                                  ISourceBlock<PageToStream> source,
                                                  bool consumeToAccept)
        {
            // Messages go straight to the render block, so this class applies no buffering of its
            // own.
            return _renderPageBlock.OfferMessage(messageHeader, messageValue, source, consumeToAccept);
        }
        #endregion
        #region Flow Control Properties
        public int FlowControlResetTimeoutSeconds
        {
            get { return _flowControlResetTimeOutSeconds; }
            set
            {
                if (_flowControlResetTimeOutSeconds != value)
                {
                    _flowControlResetTimeOutSeconds = value;
                }
            }
        }
        #endregion
    }
}
