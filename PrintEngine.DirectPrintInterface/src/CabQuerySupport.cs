using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.Logging;
using PrintersDiscovery;

namespace PrintEngine.DirectPrintInterface
{
    static class CabQuerySupport
    {
        /// <summary>
        /// The status reply is 9 bytes, so its last index is IP_PRINT_STATE_INDEX.
        /// </summary>
        private const int IP_STATUS_BUFFER_SIZE = 9;
        private const int IP_BIDI_DATA_BUFFER_SIZE = 118;
        private const int IP_PRINT_STATE_INDEX = 8;
        /// <summary>
        /// Upper bound for replies of unknown length such as the cutter and firmware answers.
        /// </summary>
        private const int IP_MAX_BUFFER_SIZE = 256;

        /// <summary>
        /// Opens a two-way connection, asks in turn for status, cell data, cutter information and
        /// firmware version, and stops at the first missing or short answer. bidiDataAsObject is
        /// non-null only when all four answers arrived; it is a CabBidiData holding the four raw
        /// replies.
        /// </summary>
        internal static void QueryCabPrinter(this Interface directPrintInterface, string printerName,
            out object bidiDataAsObject, List<PrinterCommunicationError> printerCommunicationErrors = null)
        {
            // There is an issue that not all Printers have Cutters, because of that Cutter Peripheral command returns no information back from some Printers.
            // This causing errors on memory streams in port communication. To resolve this issue, we need to have time for communication between Verifier and Printer.
            Thread.Sleep(500);
            // Set before anything else so every early return leaves the caller with null.
            bidiDataAsObject = null;
            try
            {
                DirectPrinterData directPrinterData;
                directPrintInterface.FindDirectPrinterData(printerName, string.Empty, out directPrinterData);

                // A printer that the direct print interface does not know is not queried.
                if (directPrinterData == null)
                {
                    return;
                }

                // Read before the queries because network printers need their variable-length
                // replies read one byte at a time.
                bool isNetworkPrinter = directPrinterData.IsNetworkPrinter;

                Interface.ErrorMessage status = directPrintInterface.OpenBiDiConnection(printerName, printerCommunicationErrors);

                if (status != Interface.ErrorMessage.ConnectionOpened)
                {
                    return;
                }

                ProxyLogger.Instance.Debug("Refreshing IP data using Direct Print connection");

                // Get Printer Status
                byte[] printerStatus;
                GetCabPrinterStatus(directPrintInterface, printerName, out printerStatus, printerCommunicationErrors);

                // The status reply must be exactly 9 bytes; GetCabPrinterStatus returns an empty
                // array on any write or read failure, so a failure also ends here.
                if (printerStatus == null || printerStatus.Length != IP_STATUS_BUFFER_SIZE)
                {
                    return;
                }

                ProxyLogger.Instance.Debug("Is printer in printing: " + printerStatus[IP_PRINT_STATE_INDEX].ToString(CultureInfo.CurrentCulture));
                // We do not want to query for data as the printer is printing
                if (printerStatus[IP_PRINT_STATE_INDEX] == 89)
                {
                    return;
                }

                // Get Printer Bidi Data
                byte[] printerBidi;
                GetCabPrinterBidiData(directPrintInterface, printerName, out printerBidi, printerCommunicationErrors);

                // Fewer than 118 bytes means the cell data reply is incomplete.
                if (printerBidi == null || printerBidi.Length < IP_BIDI_DATA_BUFFER_SIZE)
                {
                    return;
                }

                // Get Cutter Peripheral
                byte[] cutterPeripheral;
                GetCabPrinterCutterPeripheral(directPrintInterface, printerName, isNetworkPrinter,out cutterPeripheral, printerCommunicationErrors);
                // The cutter and firmware helpers always assign a non-null array, so a length
                // check alone detects a failed or empty reply.
                if (cutterPeripheral.Length < 1)
                {
                    return;
                }

                // Get Printer Firmware Version
                byte[] printerFirmware;
                GetCabPrinterFirmwareVersion(directPrintInterface, printerName, isNetworkPrinter, out printerFirmware, printerCommunicationErrors);
                if (printerFirmware.Length < 1)
                {
                    return;
                }
                
                bidiDataAsObject = new CabBidiData(printerStatus, printerBidi, cutterPeripheral, printerFirmware);
            }
            finally
            {
                // Errors from closing are logged and swallowed so they never replace the result or
                // an exception already leaving the try block.
                try
                {
                    directPrintInterface.CloseConnection(printerName);
                }
                catch (Exception error)
                {
                    ProxyLogger.Instance.Error(error);
                }
            }
        }

        private static void GetCabPrinterStatus(this Interface directPrintInterface, string printerName, out byte[] printerStatusBuffer, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            // Starts empty so a failed write or read gives a zero-length buffer, which the
            // caller's length check rejects.
            printerStatusBuffer = new byte[0];

            ProxyLogger.Instance.Debug("Writing get printer status command.");
            byte[] bidiRequestBytes =
            {
                0x1B, 0x73
            };

            ProxyLogger.Instance.Debug("Writing printer status request.");

            int bytesWritten;
            Interface.ErrorMessage status = directPrintInterface.Write(printerName, bidiRequestBytes, out bytesWritten, 5000, printerCommunicationErrors);

            if (status != Interface.ErrorMessage.WriteSuccess)
            {
                return;
            }           
            
            ProxyLogger.Instance.Debug("Reading printer status response.");
            // The status reply is read into a fixed 9-byte buffer, matching the size the caller
            // expects.
            byte[] printerStatus = new byte[IP_STATUS_BUFFER_SIZE];
            int bytesRead;
            Interface.ErrorMessage readStatus = ReadCabPrinterData(directPrintInterface, printerName, printerStatus, out bytesRead, printerCommunicationErrors);
            if (readStatus != Interface.ErrorMessage.ReadSuccess)
            {
                return;
            }

            Array.Resize(ref printerStatus, Math.Min(bytesRead, printerStatus.Length));
            printerStatusBuffer = printerStatus;
        }

        private static Interface.ErrorMessage ReadCabPrinterData(this Interface directPrintInterface, string printerName, byte[] data, out int dataLength, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            dataLength = 0;
            // Every read waits up to 5000 ms, so one query cycle can block for several of these
            // timeouts when the printer does not answer.
            int timeout = 5000;
            // useTempBytes is false, so the read goes straight into data and its length bounds what
            // one read returns.
            return directPrintInterface.ReadFromPrinter(printerName, timeout, ref data, out dataLength, useTempBytes: false, printerCommunicationErrors: printerCommunicationErrors);
        }

        /// <summary>
        /// Sends the cell data command to the printer and interperets the result as the Bidi data.
        /// </summary>
        /// <param name="printerName">The port name.</param>
        /// <param name="bidiData">The Bidi data.</param>
        private static void GetCabPrinterBidiData(this Interface directPrintInterface, string printerName, out byte[] bidiData, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            bidiData = new byte[0];

            // Request cell data
            byte[] bidiRequestBytes =
            {
                0x71, 0x79, 0x0D
            };

            ProxyLogger.Instance.Debug("Writing get cell data command.");
            int bytesWritten;
            Interface.ErrorMessage status = directPrintInterface.Write(printerName, bidiRequestBytes, out bytesWritten, 5000, printerCommunicationErrors);
            if (status != Interface.ErrorMessage.WriteSuccess)
            {
                return;
            }

            ProxyLogger.Instance.Debug("Reading bidi data from printer.");
            int bytesRead;
            // The buffer size sets how many bytes of cell data are requested in one read.
            byte[] printerBidi = new byte[IP_BIDI_DATA_BUFFER_SIZE];
            Interface.ErrorMessage readStatus = ReadCabPrinterData(directPrintInterface, printerName, printerBidi, out bytesRead, printerCommunicationErrors);
            if (readStatus != Interface.ErrorMessage.ReadSuccess)
            {
                return;
            }

            // Only the bytes actually received are returned.
            Array.Resize(ref printerBidi, Math.Min(bytesRead, printerBidi.Length));
            bidiData = printerBidi;
        }

        /// <summary>
        /// Reads the response of a previously sent command from the printer as the Bidi data.
        /// </summary>
        /// <param name="printerName">The port name.</param>
        /// <param name="bidiData">The Bidi data.</param>
        private static void GetCabPrinterBidiData(this Interface directPrintInterface, string printerName, bool isNetworkPrinter, out byte[] bidiData, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            int bytesRead = 0;
            byte[] tempBuffer = new byte[IP_MAX_BUFFER_SIZE];
            bidiData = new byte[0];

            // Network printers requre 1 byte read requests
            if (!isNetworkPrinter)
            {
                Interface.ErrorMessage readStatus = ReadCabPrinterData(directPrintInterface, printerName, tempBuffer, out bytesRead, printerCommunicationErrors);
                if (readStatus != Interface.ErrorMessage.ReadSuccess)
                {
                    return;
                }
            }
            else
            {
                // For network printers, the amount of data returned is not known in advance
                // The printer ends the string with 0x0D so assume the command is complete when this is recieved.
                byte[] dataByte = new byte[1];

                // Reading one byte per request bounds the loop at 256 bytes; if no 0x0D arrives
                // within that many, bytesRead keeps the last single read count (1) and only the
                // first byte is returned.
                for (int index = 0; index < tempBuffer.Length; index++)
                {
                    Interface.ErrorMessage readStatus = ReadCabPrinterData(directPrintInterface, printerName, dataByte, out bytesRead, printerCommunicationErrors);

                    if (readStatus != Interface.ErrorMessage.ReadSuccess)
                    {
                        return;
                    }

                    tempBuffer[index] = dataByte[0];

                    // The terminating 0x0D is kept in the result, so a reply "AB\r" yields 3
                    // bytes.
                    if (dataByte[0] == 0x0D)
                    {
                        bytesRead = index + 1;
                        break;
                    }
                }
            }

            // On a read failure, or when nothing was read, bidiData stays the empty array set
            // above, which callers treat as no answer.
            if (bytesRead > 0)
            {
                bidiData = new byte[bytesRead];

                Array.Copy(tempBuffer, bidiData, bidiData.Length);
            }
        }
        
        /// <summary>
        /// Query Cab printer using cutter peripheral command. 
        /// </summary>
        /// <param name="printerName">Port Name</param>
        /// <param name="isNetworkPrinter">Is Network printer</param>
        /// <param name="cutterPeripheral">cutter peripheral</param>
        private static void GetCabPrinterCutterPeripheral(this Interface directPrintInterface, string printerName, bool isNetworkPrinter, out byte[] cutterPeripheral, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            cutterPeripheral = new byte[0];

            ProxyLogger.Instance.Debug("Writing get cutter peripheral command.");
            // DPLQ bidi request for the Cutter peripheral.
            byte[] bidiRequestBytes =
            {
                0x71, 0x70, 0x0D
            };

            int bytesWritten;
            Interface.ErrorMessage status = directPrintInterface.Write(printerName, bidiRequestBytes, out bytesWritten, 5000, printerCommunicationErrors);
            if (status != Interface.ErrorMessage.WriteSuccess)
            {
                return;
            }
            
            ProxyLogger.Instance.Debug("Reading cutter peripheral from printer.");
            GetCabPrinterBidiData(directPrintInterface, printerName, isNetworkPrinter, out cutterPeripheral, printerCommunicationErrors);
        }

        /// <summary>
        /// Send the bidi query to get the printer firmware.
        /// </summary>
        /// <param name="printerName">The printer name.</param>
        /// <param name="isNetworkPrinter">Is this printer a network printer.</param>
        /// <param name="firmwareVersion">The firmware we read from the printer.</param>
        private static void GetCabPrinterFirmwareVersion(this Interface directPrintInterface, string printerName, bool isNetworkPrinter, out byte[] firmwareVersion, List<PrinterCommunicationError> printerCommunicationErrors)
        {
            firmwareVersion = new byte[0];
            
            ProxyLogger.Instance.Debug("Writing get firmware version command.");
            byte[] bidiRequestBytes =
            {
                0x76, 0x0D
            };
            
            int bytesWritten;
            Interface.ErrorMessage status = directPrintInterface.Write(printerName, bidiRequestBytes, out bytesWritten, 5000, printerCommunicationErrors);
            if (status != Interface.ErrorMessage.WriteSuccess)
            {
                return;
            }
            
            ProxyLogger.Instance.Debug("Reading firmware version from printer.");
            GetCabPrinterBidiData(directPrintInterface, printerName, isNetworkPrinter, out firmwareVersion, printerCommunicationErrors);
        }
    }
}
