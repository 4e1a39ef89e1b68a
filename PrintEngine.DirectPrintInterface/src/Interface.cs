using Communication;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Common.Framework.Properties;
using PrintersDiscovery;
using Constants = PrintersDiscovery.Constants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using PrintEngine.Logging;

namespace PrintEngine.DirectPrintInterface
{
    /// <summary>
    /// Finds direct-print printers, keeps the discovered list in m_DirectPrinterData, and holds at
    /// most one open connection at a time in m_current_comConnector. Read, write and close calls
    /// are accepted only for the printer name of that open connection.
    /// </summary>
    public class Interface
    {
        /// <summary>
        /// Rebuilt by the Enum* methods and updated per provider by FreshenInstalledPrinters.
        /// FindDirectPrinterData casts entries to PrinterNameWithDirectPrintContext, so every entry
        /// is expected to be of that type.
        /// </summary>
        public List<PrinterNameWithContext> m_DirectPrinterData;

        private ComConnector m_current_comConnector;

        private string m_InstallLocation;

        // We use the following buffering scheme to avoid the overhead , which results from using small
        // infrequent reads from the driver. Insted, the data is buffered in 64k chunks and subsequent
        // reads are fulfilled from that chunk. Ultimately this works better for any connection type,
        // given that we know for sure the connections is direct and never over the internet.
        private byte[] m_readBuffer;
        // contains the amount of data remaining in the read buffer
        private int m_nReadBufferByteCount;
        // indicates where in the read buffer we can read the data from
        private int m_nReadBufferPos;

        /// <summary>
        /// Copied from the printer's data each time a connection opens successfully. When true,
        /// writes whose length is a multiple of 64 are split in two (see Write).
        /// </summary>
        private bool m_needsShortPacket;        

        /// <summary>
        /// flage used to determine whether it is new wifi chip printer
        /// </summary>
        private bool _isNewWifiChipPrinter;

        /// <summary>
        /// constructor.
        /// </summary>
        public Interface()
        {
            m_DirectPrinterData = new List<PrinterNameWithContext>();

            m_current_comConnector = null;

            m_InstallLocation = "";

            // The 64 KB size matches the temporary buffer ReadFromPrinter reads into, so one read
            // fits in this buffer while it is empty.
            m_readBuffer = new byte[1024 * 64];
            m_nReadBufferByteCount = 0;
            m_nReadBufferPos = 0;
        }

        /// <summary>
        /// Wrapper for our really odd current_comConnector implementations.
        /// </summary>
        private string CurrentPrinterName
        {
            get
            {
                return m_current_comConnector == null ? null
                                                    : m_current_comConnector.DeviceName;
            }
        }

        /// <summary>
        /// Wrapper for our really odd current_comConnector implementations.
        /// </summary>
        public ComConnector.PrinterType? CurrentPrinterType
        {
            get
            {
                return m_current_comConnector == null ? null
                                                      : m_current_comConnector.CurrentPrinterType;
            }
        }

        /// <summary>
        /// flag to indicate if the printer being used has the new wifi chip
        /// </summary>
        public bool IsNewWifiChipPrinter
        {
            get
            {
                return _isNewWifiChipPrinter;
            }
            set
            {
                _isNewWifiChipPrinter = value;
            }
        }


        /// <summary>
        /// Enumerates direct print printers, falling back to USB printers only if the full enumeration fails.
        /// </summary>
        public void EnumSyranexDirectPrintPrinters(bool clearCache = false)
        {
            // A failure in the combined IP and USB discovery falls back to USB-only discovery.
            // Each failure is logged and not rethrown, so the caller always gets back normally,
            // possibly with an empty list.
            try
            {
                GetSyranexDirectPrintPrinters(PrintersDiscovery.DiscoveryConnector.PrintersType.All, clearCache);
            }
            catch(Exception e)
            {
                ProxyLogger.Instance.Error(e);
                // Try again with USB printers only (P44400).
                try
                {
                    GetSyranexDirectPrintPrinters(PrintersDiscovery.DiscoveryConnector.PrintersType.OnlyUSB, clearCache);
                }
                catch(Exception exc)
                {
                    ProxyLogger.Instance.Error(exc);
                }
            }
        }

        public void EnumSyranexDirectPrintUsbPrinters(bool clearCache = false)
        {
            GetSyranexDirectPrintPrinters(PrintersDiscovery.DiscoveryConnector.PrintersType.OnlyUSB, clearCache);
        }

        public void EnumSyranexDirectPrintNetworkPrinters(bool clearCache = false)
        {
            GetSyranexDirectPrintPrinters(PrintersDiscovery.DiscoveryConnector.PrintersType.OnlyNetwork, clearCache);
        }

        /// <summary>
        /// Returns a list of PrinterNames corresponding to the direct print supported printers
        /// </summary>
        /// <returns></returns>
        public List<PrinterNameWithContext> GetSyranexDirectPrintPrinternames()
        {
            // Returns a new list holding the same entries, so the caller can add to or remove from
            // it without changing m_DirectPrinterData.
            List<PrinterNameWithContext> ret = new List<PrinterNameWithContext>();
            ret.Clear();
            for (int i = 0, n = m_DirectPrinterData.Count; i < n; i++)
            {
                ret.Add(m_DirectPrinterData[i]);
            }

            return ret;
        }

        public string GetPrintDriverName(string printerName, string serialNumber)
        {
            string driverName = null;
            DirectPrinterData dpd;
            FindDirectPrinterData(printerName, serialNumber, out dpd);
            if (dpd != null)
            {
                driverName = dpd.DriverName;
            }
            return driverName;
        }

        public void FreshenInstalledPrinters(
                    string discoveryProviderName,
                    List<PrinterNameWithContext> knownByCaller,
                    out List<PrinterNameWithContext> existing,
                    out List<PrinterNameWithContext> added,
                    out List<PrinterNameWithContext> removed,
                    bool includeMetadataPrintersOffline = false)
        {
            // Only the entries that belong to this provider are taken out and then put back from
            // the discovery result. Entries from other providers stay in the list.
            List<PrinterNameWithContext> knownInterfacePrinters;
            if (discoveryProviderName == Constants.DIRECT_PRINT_PROVIDER_METADATA || includeMetadataPrintersOffline)
            {
                knownInterfacePrinters = m_DirectPrinterData.ToList();
            }
            else
            {
                knownInterfacePrinters = m_DirectPrinterData
                    .Where(printerNameWithContext => (printerNameWithContext as PrinterNameWithDirectPrintContext).DirectPrintContext.DiscoveryProviderName == discoveryProviderName)
                    .ToList();
            }

            // Removing before re-adding means a printer that discovery no longer reports drops out
            // of m_DirectPrinterData, while "existing" and "added" are appended again at the end.
            foreach (PrinterNameWithContext printerNameWithContext in knownInterfacePrinters)
            {
                m_DirectPrinterData.Remove(printerNameWithContext);
            }

            List<PrinterNameWithContext> known;
            if (discoveryProviderName == Constants.DIRECT_PRINT_PROVIDER_METADATA || includeMetadataPrintersOffline)
            {
                known = knownByCaller.ToList();
            }
            else
            {
                known = knownByCaller.Where(knownPrinterByCaller =>
                    knownPrinterByCaller.Context is DirectPrinterData && ((DirectPrinterData)knownPrinterByCaller.Context).DiscoveryProviderName == discoveryProviderName)
                .ToList();
            }
            // Splits the caller's known printers into existing, added and removed for this
            // provider.
            DiscoveryManager.FreshenDiscoveredPrinters(discoveryProviderName, known, out existing, out added, out removed);

            // Metadata printers count as present even when offline. A printer that live discovery
            // marks removed but metadata still has is taken out of "removed". A printer that
            // metadata marks removed but live discovery still finds is not reported as removed
            // either.
            if (includeMetadataPrintersOffline)
            {
                List<PrinterNameWithContext> existingMetadata = new List<PrinterNameWithContext>();
                List<PrinterNameWithContext> addedMetadata = new List<PrinterNameWithContext>();
                List<PrinterNameWithContext> removedMetadata = new List<PrinterNameWithContext>();

                DiscoveryManager.FreshenDiscoveredPrinters(Constants.DIRECT_PRINT_PROVIDER_METADATA, known, out existingMetadata, out addedMetadata, out removedMetadata);
                existing.AddRange(existingMetadata);
                added.AddRange(addedMetadata);

                // Except works on element equality, so this relies on how PrinterNameWithContext
                // compares entries.
                removed = removed.Except(existingMetadata).ToList();
                removedMetadata = removedMetadata.Except(existing).ToList();
                removed.AddRange(removedMetadata);
            }

            m_DirectPrinterData.AddRange(existing);
            m_DirectPrinterData.AddRange(added);
        }

        public void AddMetadataPrinter(string discoveryProviderName, PrinterNameWithContext printerNameWithContext)
        {
            DiscoveryManager.AddMetadataPrinter(discoveryProviderName, printerNameWithContext);
        }

        public bool IsNetworkPrinter(string printerName, string serialNumber)
        {
            bool isNetworkPrinter = false;
            DirectPrinterData dpd;
            FindDirectPrinterData(printerName, serialNumber, out dpd);
            if (dpd != null)
            {
                isNetworkPrinter = dpd.IsNetworkPrinter;
            }
            return isNetworkPrinter;
        }

        /// <summary>
        /// Connect to the printer, so we can send it printing data over a v4 UNIDI connection.
        /// </summary>
        /// <param name="printerName">This parameter is a printer.Name property</param>
        /// <returns>
        /// Returns 
        /// ConnectionOpened if you successfully connected to the printer
        /// ConnectionFailed if you failed to connect to the printer
        /// PrinterAlreadyConnected if the printer is already connected - It will remain connected
        /// PrinterNotFound if the printer could not be found
        /// </returns>
        public ErrorMessage OpenUniDiConnection(string printerName, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            return OpenConnection(ComConnector.CommandType.UniDi, printerName, printerCommunicationErrors);
        }

        /// <summary>
        /// Connect to the printer, so we can send it printing data over a v4 BIDI connection.
        /// </summary>
        /// <param name="printerName">This parameter is a printer.Name property</param>
        /// <returns>
        /// Returns 
        /// ConnectionOpened if you successfully connected to the printer
        /// ConnectionFailed if you failed to connect to the printer
        /// PrinterAlreadyConnected if the printer is already connected - It will remain connected
        /// PrinterNotFound if the printer could not be found
        /// </returns>
        public ErrorMessage OpenBiDiConnection(string printerName, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            return OpenConnection(ComConnector.CommandType.BiDi, printerName, printerCommunicationErrors);
        }

        /// <summary>
        /// Write data to the printer over an opened connection. Data must be in v4 Binary format.
        /// </summary>
        /// <param name="printerName">This parameter is a printer.Name property</param>
        /// <param name="bytes">The byte array to write to the printer, in binary v4 format</param>
        /// <param name="nBytesWritten">Returns how many bytes were actually written to the printer. This should match the the bytes parameter length.</param>
        /// <param name="timeoutValue">Maximum amount of time to wait in milliseconds for the write. The default is 5,000  (5 second) timeout.
        /// If you need to print a long job, e.g. reprint all serial numbers or a infinite print statement, you can extend this time limit.</param>
        /// <param name="printerCommunicationErrors">This argument is useful for end users on how to clear printer communication errors.</param>
        /// <returns>
        /// Returns 
        /// WriteSuccess if we managed to write to the printer
        /// WriteFailed if we failed to write to the printer.
        /// PrinterNotConnected if there was no active connection
        /// DifferentPrinterConnected if the printerName param does not match the open connection.
        /// </returns>
        public ErrorMessage Write(string printerName, byte[] bytes, out int nBytesWritten, int timeoutValue = 5000,
            List<PrinterCommunicationError> printerCommunicationErrors = null)
        {
            ErrorMessage ret;
            // Some connections need the last transfer to be shorter than a full 64-byte packet.
            // For those, a length that is an exact multiple of 64 is sent in two parts: all but
            // the last 32 bytes, then the last 32. For example, 128 bytes go out as 96 and then
            // 32.
            bool is64Aligned = (bytes.Length % 64 == 0) && m_needsShortPacket;
            if (!is64Aligned)
            {
                ret = DoWrite(printerName, bytes, out nBytesWritten, timeoutValue, printerCommunicationErrors);
            }
            else
            {
                int nBytesToWriteOnFirstWrite = bytes.Length - 32;
                byte[] firstBytes = new byte[nBytesToWriteOnFirstWrite];
                byte[] lastBytes = new byte[32];

                Array.Copy(bytes, firstBytes, nBytesToWriteOnFirstWrite);
                Array.Copy(bytes, nBytesToWriteOnFirstWrite, lastBytes, 0, 32);

                ret = DoWrite(printerName, firstBytes, out nBytesWritten, timeoutValue, printerCommunicationErrors);
                // The last 32 bytes are sent only if the first part went out in full. Otherwise
                // nBytesWritten and ret describe the short first write.
                if (nBytesWritten == nBytesToWriteOnFirstWrite)
                {
                    ret = DoWrite(printerName, lastBytes, out nBytesWritten, timeoutValue, printerCommunicationErrors);
                    // The reported count covers both parts, so a full success equals bytes.Length.
                    nBytesWritten = nBytesToWriteOnFirstWrite + nBytesWritten;
                }
            }

            return ret;
        }

        public ErrorMessage DoWrite(string printerName, byte[] bytes, out int nBytesWritten, int timeoutValue = 5000,
            List<PrinterCommunicationError> printerCommunicationErrors = null)
        {
            ErrorMessage ret = ErrorMessage.WriteSuccess;

            nBytesWritten = 0;

            if (m_current_comConnector == null)
            {
                ret = ErrorMessage.PrinterNotConnected;

                string reason = Resources.PrintEngineReadWriteErrorReasonNotSelected;
                // Both refusal branches add the same "not selected" reason to the error list that
                // the caller passes in.
                printerCommunicationErrors.AddConnectError(reason);
            }
            else if (printerName != CurrentPrinterName)
            {               
                ret = ErrorMessage.DifferentPrinterConnected;

                // We need to create a connect error to the list of printerCommunicationErrors. This becomes the LastConnectError in the LPA.
                string reason = Resources.PrintEngineReadWriteErrorReasonNotSelected;
                printerCommunicationErrors.AddConnectError(reason);
            }
            else
            {                
                ComConnector.ErrorMessage comErrorMessage;
                bool ok = m_current_comConnector.WriteDataToPrinter(bytes, timeoutValue, out nBytesWritten, out comErrorMessage, printerCommunicationErrors);
                if (ok)
                    ret = ErrorMessage.WriteSuccess;
                else
                    ret = ErrorMessage.WriteFailed;
            }

            return ret;
        }

        public ErrorMessage Write(string printerName, byte[] bytes, int offset, int bytesToWrite, out int nBytesWritten, int timeOutValue = 5000, 
            List<PrinterCommunicationError> printerCommunicationErrors = null)
        {
            ErrorMessage ret;
            // Same 64-byte rule as the array overload, but applied to the bytesToWrite slice
            // starting at offset. For example, offset 10 and bytesToWrite 64 send 32 bytes from
            // offset 10, then 32 bytes from offset 42.
            bool is64Aligned = (bytesToWrite % 64 == 0) && m_needsShortPacket;
            if (!is64Aligned)
            {
                ProxyLogger.Instance.Debug($"Write is64Aligned: {is64Aligned}, bytes.Length: {bytes.Length}, offset: {offset}, bytesToWrite: {bytesToWrite}");
                ret = DoWrite(printerName, bytes, offset, bytesToWrite, out nBytesWritten, timeOutValue, printerCommunicationErrors);
            }
            else
            {
                int nBytesToWriteOnFirstWrite = bytesToWrite - 32;

                ProxyLogger.Instance.Debug($"Write is64Aligned: {is64Aligned}, nBytesToWriteOnFirstWrite: {nBytesToWriteOnFirstWrite}, bytes.Length: {bytes.Length}, offset: {offset}, bytesToWrite: {bytesToWrite}");

                ret = DoWrite(printerName, bytes, offset, nBytesToWriteOnFirstWrite, out nBytesWritten, timeOutValue, printerCommunicationErrors);

                ProxyLogger.Instance.Debug($"Write is64Aligned: {is64Aligned}, nBytesToWriteOnFirstWrite: {nBytesToWriteOnFirstWrite}, bytes.Length: {bytes.Length}, bytesToWrite: {bytesToWrite}, bytesWritten: {nBytesWritten}");

                if (nBytesWritten == nBytesToWriteOnFirstWrite)
                {
                    ret = DoWrite(printerName, bytes, offset+nBytesToWriteOnFirstWrite, 32, out nBytesWritten, timeOutValue, printerCommunicationErrors);
                    // The total counts bytes from the start of the slice, not from index 0 of the
                    // array.
                    nBytesWritten = nBytesToWriteOnFirstWrite + nBytesWritten;
                }
            }

            return ret;
        }

        public ErrorMessage DoWrite(string printerName, byte[] bytes, int offset, int bytesToWrite, out int nBytesWritten, int timeOutValue, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            ErrorMessage ret = ErrorMessage.WriteSuccess;

            nBytesWritten = 0;

            if (m_current_comConnector == null)
            {
                ret = ErrorMessage.PrinterNotConnected;

                string reason = Resources.PrintEngineReadWriteErrorReasonNotSelected;
                printerCommunicationErrors.AddConnectError(reason);
            }
            else if (printerName != CurrentPrinterName)
            {
                ret = ErrorMessage.DifferentPrinterConnected;

                // We need to create a connect error to the list of printerCommunicationErrors. This becomes the LastConnectError in the LPA.
                string reason = Resources.PrintEngineReadWriteErrorReasonNotSelected;
                printerCommunicationErrors.AddConnectError(reason);
            }
            else
            {
                ProxyLogger.Instance.Debug($"DoWrite bytes.Length: {bytes.Length}, offset: {offset}, bytesToWrite: {bytesToWrite}");
                ComConnector.ErrorMessage comErrorMessage;
                bool ok = m_current_comConnector.WriteDataToPrinter(bytes, offset, bytesToWrite, timeOutValue, out nBytesWritten, out comErrorMessage, printerCommunicationErrors);
                if (ok)
                    ret = ErrorMessage.WriteSuccess;
                else
                    ret = ErrorMessage.WriteFailed;
            }

            return ret;
        }        

        /// <summary>
        /// Used to read one or more bytes of data from an active connection to a printer.
        /// </summary>
        /// <param name="printerName">This parameter is a printer.Name property</param>
        /// <param name="bytes">a byte array of data you want to read</param>
        /// <param name="nBytesRead">Returns the number of bytes read from the printer</param>
        /// <param name="timeout">Maximum amount of time to wait in milliseconds for the write. The default is 5,000  (5 second) timeout.
        /// If you need to read a lot of data in a single read, like tag data from RFID tags, increase this as well. If you set this to zero, you may block forever waiting for data that never comes.</param>
        /// <param name="printerCommunicationErrors">This argument is useful for end users on how to clear printer communication errors.</param>
        /// <returns>
        /// Returns 
        /// ReadSuccess if we managed to read from the printer
        /// ReadFailed if we failed to read from the printer.
        /// PrinterNotConnected if there was no active connection
        /// DifferentPrinterConnected if the printerName param does not match the open connection.
        /// </returns>
        public ErrorMessage Read(string printerName, ref byte[] bytes, out int nBytesRead, int timeout = 60000, List<PrinterCommunicationError> printerCommunicationErrors = null)
        {
            // The default timeout here is 60 seconds. The one-line summary above speaks of writes,
            // but this call reads.
            return ReadFromPrinter(printerName, timeout, ref bytes, out nBytesRead, true, printerCommunicationErrors);
        }

        /// <summary>
        /// Method to read data from the printer
        /// </summary>
        /// <param name="nTimeout"></param>
        /// <param name="bytes"></param>
        /// <param name="nBytesRead"></param>
        /// <returns></returns>
        public ErrorMessage ReadFromPrinter(string printerName, int nTimeout, ref byte[] bytes, out int nBytesRead, bool useTempBytes = true, List<PrinterCommunicationError> printerCommunicationErrors = null)
        {
            // trace the calling thread id for debug cases
            ProxyLogger.Instance.DebugFormat("{0}: Thread Id = {1}", "ReadFromPrinter", Thread.CurrentThread.ManagedThreadId.ToString());

            ErrorMessage ret = ErrorMessage.ReadSuccess;

            nBytesRead = 0;

            if (m_current_comConnector == null)
            {
                ret = ErrorMessage.PrinterNotConnected;

                string reason = Resources.PrintEngineReadWriteErrorReasonNotSelected;
                printerCommunicationErrors.AddConnectError(reason);
            }
            else if (printerName != CurrentPrinterName)
            {
                ret = ErrorMessage.DifferentPrinterConnected;

                // We need to create a connect error to the list of printerCommunicationErrors. This becomes the LastConnectError in the LPA.
                string reason = Resources.PrintEngineReadWriteErrorReasonNotSelected;
                printerCommunicationErrors.AddConnectError(reason);
            }
            else
            {
                // New data is fetched only once every earlier buffered byte has been taken, so
                // replies are handed out in the order they arrived.
                if (m_nReadBufferByteCount == 0)
                {
                    byte[] tempBytes;

                    // With useTempBytes false, the driver reads straight into the caller's array.
                    // That array's length then sets how much one driver read can return.
                    if (useTempBytes)
                    {
                        tempBytes = new byte[1024 * 64];
                    }
                    else
                    {
                        tempBytes = bytes;
                    }

                    int nRead;
                    // A chunk of exactly 64 bytes is taken as a full packet with more data
                    // following, so reading goes on. Any other size, including 0, ends the loop.
                    // ret is still ReadSuccess at this point, so the 64-byte test alone decides.
                    do
                    {
                        nRead = 0;
                        ComConnector.ErrorMessage comErrorMessage;
                        bool ok = m_current_comConnector.ReadDataFromPrinter(ref tempBytes, nTimeout, out nRead, out comErrorMessage, printerCommunicationErrors, IsNewWifiChipPrinter);
                        ProxyLogger.Instance.DebugFormat("{0} Bytes = {1}", "ReadFromPrinter", nRead);
                        if (nRead > 0)
                        {
                            // Appended after the bytes gathered so far, because earlier 64-byte
                            // chunks of this same loop are already in m_readBuffer.
                            Array.Copy(tempBytes, 0, m_readBuffer, m_nReadBufferByteCount, nRead);
                            m_nReadBufferByteCount = m_nReadBufferByteCount + nRead;
                        }
                    } while (ret == ErrorMessage.ReadSuccess && (64 == nRead));

                    // The read position restarts only after a refill. Partial takes in later calls
                    // move forward from here.
                    m_nReadBufferPos = 0;
                }

                if (m_nReadBufferByteCount != 0)
                {
                    int nByteToMove, nByteToRead = bytes.Length;
                    // Hands out the smaller of the caller's array length and what is left. For
                    // example, with 100 bytes buffered and a 30-byte array, this call returns 30,
                    // leaves the position at 30 and 70 bytes waiting.
                    if (nByteToRead <= m_nReadBufferByteCount)
                        nByteToMove = nByteToRead;
                    else
                        nByteToMove = m_nReadBufferByteCount;
                    Array.Copy(m_readBuffer, m_nReadBufferPos, bytes, 0, nByteToMove);
                    m_nReadBufferByteCount = m_nReadBufferByteCount - nByteToMove;
                    m_nReadBufferPos = m_nReadBufferPos + nByteToMove;
                    nBytesRead = nBytesRead + nByteToMove;
                    ProxyLogger.Instance.DebugFormat("{0} Transferred Bytes = {1}", "ReadFromPrinter", nByteToMove);
                }
            }

            // The result depends only on whether bytes were delivered. A driver error that still
            // produced data gives ReadSuccess, and every refusal above ends as ReadFailed.
            if (nBytesRead > 0)
                ret = ErrorMessage.ReadSuccess;
            else
                ret = ErrorMessage.ReadFailed;

            return ret;
        }

        /// <summary>
        /// Closes the connection to the printer.
        /// </summary>
        /// <param name="printerName">This parameter is a printer.Name property</param>
        /// <returns>
        /// Returns 
        /// ConnectionClosed if you successfully closed the connection to the printer
        /// PrinterNotConnected if you failed to close the connection to the printer
        /// </returns>
        public ErrorMessage CloseConnection(string printerName)
        {
            ErrorMessage ret = ErrorMessage.PrinterNotConnected;

            if (m_current_comConnector != null && printerName == CurrentPrinterName)
            {
                try
                {
                    // The connector is dropped even if Close throws, so a later OpenConnection is
                    // not blocked by a half-closed connection.
                    m_current_comConnector.Close(5000);
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(e);
                }
                m_current_comConnector = null;
                ret = ErrorMessage.ConnectionClosed;
            }
            return ret;
        }

        /// <summary>
        /// Opens a bidirectional connection, sends a status query, and returns the reply in buffer,
        /// which stays null if every attempt fails. The connection is always closed at the end,
        /// even when it was already open before this call.
        /// </summary>
        public void QueryPrinter
        (
            string printerName,
            out byte[] buffer,
            int nRetryCount,
            List<PrinterCommunicationError> printerCommunicationErrors = null,
            string driverName = ""
        )
        {
            buffer = null;

            ErrorMessage em;
            try
            {
                PrintEngine.PrinterSpecificInfo.PrinterSpecificInfo psi = PrintEngine.PrinterSpecificInfo.PrinterSpecificInfoDataBase.Instance.GetInfo(driverName);

                // Set before opening, because the lock request in OpenConnection and every read
                // pass this flag on to the connector.
                if(psi != null && psi.IsNewWifiChipPrinter)
                {
                    IsNewWifiChipPrinter = true;
                }
                else
                {
                    IsNewWifiChipPrinter = false;
                }

                em = OpenBiDiConnection(printerName, printerCommunicationErrors);
                
                if (em == ErrorMessage.ConnectionOpened)
                { 
                    // Counts down from nRetryCount to 0, so there are at most nRetryCount + 1
                    // attempts. For example, nRetryCount 1 gives two attempts.
                    for (int retriesLeft = nRetryCount; retriesLeft >= 0; retriesLeft--)
                    {
                        if (printerCommunicationErrors != null)
                        {
                            // Errors are cleared at the start of each attempt, so the caller sees
                            // only those from the last attempt.
                            printerCommunicationErrors.Clear();
                        }

                        byte[] statusQuery;

                        // Network printers without the new wifi chip get a longer query and answer
                        // in a framed format. All other printers get the short query.
                        if (IsNetworkPrinter(printerName, "") && (IsNewWifiChipPrinter == false))
                            statusQuery = new byte[10] { 27, 66, 2, 0, 0, 0, 24, 16, 27, 73 };
                        else
                            statusQuery = new byte[2] { 27, 73 };

                        int nBytesWritten;
                        em = Write(printerName, statusQuery, out nBytesWritten, 5000, printerCommunicationErrors);

                        int nBytesRead;
                        byte[] reply;
                        // For unframed replies, one read of up to 2000 bytes is taken as the whole
                        // reply.
                        if (!IsNetworkPrinter(printerName, "") || IsNewWifiChipPrinter)
                        {
                            reply = new byte[1000 * 2];
                            em = ReadFromPrinter(printerName, 5000, ref reply, out nBytesRead, true, printerCommunicationErrors);
                        }
                        else
                        {
                            MemoryStream ms = new MemoryStream(256);
                            // Framed reply: the first 2 bytes form a header, and the second byte
                            // is the total reply length including those 2 bytes. For example, a
                            // value of 10 means 8 more bytes follow.
                            reply = new byte[2];
                            int nTimeout = 5000;
                            // Reads straight into the exact-sized array (useTempBytes false), so a
                            // driver read cannot return more than the frame asks for.
                            em = ReadFromPrinter(printerName, nTimeout, ref reply, out nBytesRead, false);
                            if (em == ErrorMessage.ReadSuccess)
                            {
                                ms.Write(reply, 0, reply.Length);
                                // A length of 2 or less means no payload, and the attempt counts
                                // as failed.
                                if (reply[1] > 2)
                                {
                                    byte[] queryData = new byte[reply[1] - 2];
                                    em = ReadFromPrinter(printerName, nTimeout, ref queryData, out nBytesRead, false);
                                    if (em == ErrorMessage.ReadSuccess)
                                    {
                                        ms.Write(queryData, 0, queryData.Length);

                                        // On success, reply holds header and payload together,
                                        // and nBytesRead is their combined length.
                                        nBytesRead = (int)ms.Length;
                                        reply = ms.ToArray();
                                    }
                                }
                                else
                                {
                                    nBytesRead = 0;
                                    em = ErrorMessage.ReadFailed;
                                }
                            }
                        }

                        if(em == ErrorMessage.ReadSuccess)
                        {
                            buffer = new byte[nBytesRead];
                            Array.Copy(reply, buffer, nBytesRead);
                            // Forcing the counter to 0 ends the loop after this pass and skips the
                            // pause below.
                            retriesLeft = 0;
                        }

                        // Waits one second between attempts but not after the last one.
                        if (retriesLeft > 0)
                            Thread.Sleep(1000);
                    }
                }
            }
            finally
            {
                // close the connection, irrespective of errors encountered during write / read
                try
                {
                    // Runs even when opening or querying throws, so the connection is not left
                    // open.
                    em = CloseConnection(printerName);
                }
                catch (Exception e)
                {
                    ProxyLogger.Instance.Error(e);
                }
            }
        }

        public void QueryPrinterBasedOnPrinterType
        (
            string printerName,
            out object bidiDataAsObject,
            int? nRetryCount,
            List<PrinterCommunicationError> printerCommunicationErrors = null
        )
        {
            DirectPrinterData dpd;
            FindDirectPrinterData(printerName, "", out dpd);

            // Unknown printer: returns null without opening a connection.
            if(dpd == null)
            {
                bidiDataAsObject = null;
                return;
            }

            // CAB-protocol printers use their own query path. All others use the byte query, with
            // 1 retry by default, which gives two attempts.
            if(dpd.BidiQueryProtocol == BidiQueryProtocol.CAB)
            {
                CabQuerySupport.QueryCabPrinter(this, printerName, out bidiDataAsObject, printerCommunicationErrors);
                return;
            }

            byte[] buffer;
            QueryPrinter(printerName, out buffer, nRetryCount ?? 1, printerCommunicationErrors, dpd.DriverName);
            bidiDataAsObject = buffer;
        }

        /// <summary>
        /// Enumerates the direct print printers of the given type and replaces the current list with them.
        /// </summary>
        private void GetSyranexDirectPrintPrinters(PrintersDiscovery.DiscoveryConnector.PrintersType printersType, bool clearCache = false)
        {
            // The list is cleared first. If discovery throws, the list stays empty rather than
            // keeping earlier results.
            m_DirectPrinterData.Clear();
            List<PrinterNameWithContext> newlyDiscoveredPrinters = DiscoverSyranexDirectPrintPrinters(printersType, clearCache);
            AddConnectedPrintersToList(newlyDiscoveredPrinters, printersType);
        }

        private void AddConnectedPrintersToList(List<PrinterNameWithContext> newlyDiscoveredPrinters,
            PrintersDiscovery.DiscoveryConnector.PrintersType printersType)
        {
            // Now for each printer discovered, add the printer to the list.
            for (int i = 0; i < newlyDiscoveredPrinters.Count; i++)
            {
                PrinterNameWithContext printerNameWithContext = newlyDiscoveredPrinters[i];
                m_DirectPrinterData.Add(printerNameWithContext);
            }

            return;
        }

        private List<PrinterNameWithContext> DiscoverSyranexDirectPrintPrinters(PrintersDiscovery.DiscoveryConnector.PrintersType printerType, bool clearCache = false)
        {
            return DiscoveryConnector.EnumSyranexDirectPrintPrinters(printerType, clearCache);
        }

        public void FindDirectPrinterData(string printerName, string serialNumber, out DirectPrinterData dpd)
        {
            PrinterNameWithContext pnwc;
            FindDirectPrinterData(printerName, serialNumber, m_DirectPrinterData, out pnwc);
            if (pnwc == null)
            {
                dpd = null;
                return;
            }

            dpd = (pnwc as PrinterNameWithDirectPrintContext).DirectPrintContext;
        }

        public void FindDirectPrinterData(string printerName, string serialNumber, List<PrinterNameWithContext> InDataArray, out PrinterNameWithContext printerNameWithContext)
        {
            // Searches from the end of the list, so the most recently added match wins.
            printerNameWithContext = null;
            int count = InDataArray.Count;
            while (count != 0 && printerNameWithContext == null)
            {
                count--;
                PrinterNameWithContext p_pnwc = InDataArray[count];

                // USB J7300 printers are matched by serial number when one is given. With an empty
                // serial number they fall through to the name match.
                if (p_pnwc.DriverName == "J7300" && !string.IsNullOrWhiteSpace(serialNumber) && p_pnwc.PrinterLocation.Contains("USB"))
                {
                    if (((IUSBPrinterDiscoveryInfo)p_pnwc).SerialNumber == serialNumber)
                    {
                        printerNameWithContext = p_pnwc;
                        break;
                    }
                }
                else if(p_pnwc.PrinterName == printerName)
                {
                    printerNameWithContext = p_pnwc;
                    break;
                }
            }
        }

        /// <summary>
        /// Used to open a connection to the printer
        /// </summary>
        /// <param name="printerName">This parameter is a printer.Name property</param>
        /// <returns>
        /// Returns 
        /// ConnectionOpened if you successfully connected to the printer
        /// ConnectionFailed if you failed to connect to the printer
        /// PrinterAlreadyConnected if the printer is already connected - It will remain connected
        /// PrinterNotFound if the printer could not be found
        /// </returns>
        private ErrorMessage OpenConnection(ComConnector.CommandType commandType, string printerName,
            List<PrinterCommunicationError> printerCommunicationErrors = null)
        {
            // Only one connection can be open at a time. A second open for the same name keeps the
            // existing connection. An open for another name is refused, and the current connection
            // stays open.
            ErrorMessage ret = ErrorMessage.ConnectionOpened;

            if (m_current_comConnector != null)
            {
                if (printerName == CurrentPrinterName)
                {
                    ret = ErrorMessage.PrinterAlreadyConnected;
                }
                else
                {
                    // We need to create a connect error to the list of printerCommunicationErrors. This becomes the LastConnectError in the LPA.
                    string reason = Resources.PrintEngineReadWriteErrorReasonNotSelected;
                    printerCommunicationErrors.AddConnectError(reason);

                    ret = ErrorMessage.DifferentPrinterConnected;
                }
            }
            else
            {
                ProxyLogger.Instance.Debug("socket connection OPENING");
                DirectPrinterData dpd;
                FindDirectPrinterData(printerName, "", out dpd);
                // Remains PrinterNotFound unless the printer is in the discovered list.
                ret = ErrorMessage.PrinterNotFound;
                if (dpd != null)
                {
                    ComConnector.PrinterType printerType;
                    if (dpd.Enumed_PrinterType == "USBPrintPrinter")
                        printerType = ComConnector.PrinterType.USBPrintPrinter;
                    else if (dpd.Enumed_PrinterType == "WinUSBPrinter")
                        printerType = ComConnector.PrinterType.WinUSBPrinter;
                    else
                        printerType = ComConnector.PrinterType.NetworkPrinter;

                    // An IP address, when present, takes priority over the host name and device
                    // path.
                    if (!string.IsNullOrEmpty(dpd.Enumed_IPAddress))
                        m_current_comConnector = new ComConnector(printerType, IPAddress.Parse(dpd.Enumed_IPAddress), printerName);
                    else
                        m_current_comConnector = new ComConnector(printerType, dpd.Enumed_HostName, dpd.Enumed_DevicePath, printerName);

                    ComConnector.ErrorMessage comErrorMessage = ComConnector.ErrorMessage.Success;

                    // Setup the network ports if this is a network printer
                    if (!string.IsNullOrEmpty(dpd.Enumed_HostName) || !string.IsNullOrEmpty(dpd.Enumed_IPAddress))
                    {
                        if (dpd.IsAeppPrinter)
                        {
                            // AEPP doesn't support bidirectional operations
                            m_current_comConnector.SetNetworkControlValues(9100, 9100, false);

                            // AEPP is weird in that a hostname can be collected for it, but DNS has no idea
                            // what to do with it. So, for AEPP printers, we are going to handle that gracefully
                            // by trapping the error and returning.
                            if (m_current_comConnector.DeviceIPAddress == null)
                            {
                                comErrorMessage = ComConnector.ErrorMessage.ResolutionFailed;
                            }
                        }
                        else
                        {
                            // Printers with no query protocol, or one below CAB in the enum
                            // order, get a separate status port (9101) and bidirectional use. That
                            // is why only they take the lock.
                            if (dpd.BidiQueryProtocol == null || dpd.BidiQueryProtocol < PrintersDiscovery.BidiQueryProtocol.CAB)
                            {
                                m_current_comConnector.SetNetworkControlValues(9100, 9101, true);

                                // Set up a lock to ensure only one instance connects to the printer.
                                if (m_current_comConnector.AcquireLock(out comErrorMessage, printerCommunicationErrors, IsNewWifiChipPrinter) == false)
                                    comErrorMessage = ComConnector.ErrorMessage.LockFailed;
                            }
                            else
                            {
                                m_current_comConnector.SetNetworkControlValues(9100, 9100, false);
                            }
                        }
                    }

                    // The connection is opened only if the port setup and lock steps reported no
                    // error.
                    if (comErrorMessage == ComConnector.ErrorMessage.Success)
                    {
                        bool ok = false;
                        ComConnector.ErrorMessage errorMessage;
                        ok = m_current_comConnector.Open(commandType, 5000, out errorMessage, printerCommunicationErrors);
                        if (ok)
                        {
                            ret = ErrorMessage.ConnectionOpened;
                            // The short-packet rule is taken from the printer only on a successful
                            // open, so a failed open leaves the earlier value in place.
                            m_needsShortPacket = dpd.NeedsShortPacket;
                        }
                        else
                            ret = ErrorMessage.ConnectionFailed;

                        // Any bytes buffered from an earlier connection are discarded, so a read
                        // after this open returns data from this printer only.
                        m_nReadBufferByteCount = 0;
                        m_nReadBufferPos = 0;
                    }

                    if (ret != ErrorMessage.ConnectionOpened)
                    {
                        try
                        {
                            m_current_comConnector.Close(5000);
                        }
                        catch (Exception e)
                        {
                            ProxyLogger.Instance.Error(e);
                        }
                        m_current_comConnector = null;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the directory where the currently running executable is located. 
        /// If this library is executing in a dll, we check to see if the entry assembly is loaded, and use that. Otherwise, we just get the current assembly
        /// </summary>
        /// <returns></returns>
        public string GetInstallLocation()
        {
            // Worked out once and cached. GetEntryAssembly can be null when the library is loaded
            // from unmanaged code, and in that case this assembly's own folder is used.
            if (string.IsNullOrEmpty(m_InstallLocation))
            {
                Assembly ass = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                // CodeBase is a file URI. LocalPath turns it into a file system path before the
                // folder is taken from it.
                Uri uri = new Uri(ass.CodeBase);
                m_InstallLocation = Path.GetDirectoryName(uri.LocalPath);
            }

            return m_InstallLocation;
        }

        /// <summary>
        /// Records a network printer known only by its IP address in the installed direct printers file
        /// (Enumed_Printers/Printer), with the address standing in for the host name. An entry with the same
        /// printer name is replaced; a missing file is created.
        /// </summary>
        public void AddPrinterWithoutHostnameToXmlFile(string printerName, string ipAddress, string installedDirectPrintersXmlFilePath)
        {
            XDocument doc = File.Exists(installedDirectPrintersXmlFilePath)
                ? XDocument.Load(installedDirectPrintersXmlFilePath)
                : new XDocument(new XElement("Enumed_Printers"));
            doc.Root.Elements("Printer").Where(p => (string)p.Element("Enumed_PrinterName") == printerName).Remove();
            doc.Root.Add(new XElement("Printer",
                new XElement("Enumed_PrinterName", printerName),
                new XElement("Enumed_DevicePath"),
                new XElement("Enumed_PrinterType", "Network"),
                new XElement("Enumed_HostName", ipAddress),
                new XElement("Enumed_IPAddress", ipAddress)));
            doc.Save(installedDirectPrintersXmlFilePath);
        }

        /// <summary>
        /// Result codes of the connection, read and write operations.
        /// </summary>
        public enum ErrorMessage
        {
            ConnectionOpened,
            ConnectionFailed,
            ConnectionClosed,
            PrinterAlreadyConnected,
            DifferentPrinterConnected,
            PrinterNotFound,
            PrinterNotConnected,
            WriteSuccess,
            WriteFailed,
            ReadSuccess,
            ReadFailed,            
        }
    }
}
