/*
 * Reads one status record from a USB printer found by fixed vendor and product IDs, and hands it
 * back as a J4000Status, or null if it fails. GetInfoFromPrinter runs callers in this process one
 * at a time, opens a device stream through GetConnection and calls GetStatusRaw, retrying once if
 * the first attempt yields null. GetStatusRaw also takes a named mutex built from the printer
 * name, so other holders of the same name are excluded while it reads, checks, marshals and
 * byte-swaps the record. The stream is closed before GetInfoFromPrinter returns.
 */
using System;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;
using Win32Helper;
using System.IO;
using System.Xml.Linq;
using System.Threading;
using System.Linq;
using PrintEngine.Logging;
using GardeTor;
using PrintEngine.PrinterServices.Caltenor;

namespace PrintEngine.PrinterServices.SyranexJ4000
{
    public class StatusHelper
    {
        #region Constants and Fields

        /// <summary>
        /// Becomes part of the mutex name; only Read is used in this class.
        /// </summary>
        internal enum MutexMode { Read, Write };
        /// <summary>
        /// Appended to every mutex name, so a mutex named only after the printer does not collide
        /// with these.
        /// </summary>
        private const string _libraryMutexGuid = "{e108c8c7-aa08-48bb-87a9-b1a59db62c1c}";
        /// <summary>
        /// Process-wide lock shared by all printer names, so only one status read runs at a time.
        /// </summary>
        private static readonly object _lockingObject = new object();

        /// <summary>
        /// Vendor and product IDs, as hex strings, that UsbPrinterResolver matches against
        /// connected devices.
        /// </summary>
        const string J4000Vid = "0e2e";
        const string J4000Pid = "00FF";

        #endregion

        #region Public Member
        
        public static void GetInfoFromPrinter(string printerName, ref J4000Status? retStatus)
        {
            // Cleared first so every failure path leaves the caller with null.
            retStatus = null;

            lock (_lockingObject)
            {
                // Null when no matching device is found or opening it failed; then nothing is read
                // and the result stays null.
                FileStream stream = GetConnection();
                if (stream != null)
                {
                    try
                    {
                        retStatus = GetStatusRaw(stream, true, printerName);
                    }
                    catch (Exception ex)
                    {
                        ProxyLogger.Instance.Error(ex);
                        // Reopen
                        try
                        {
                            // After an exception the handle is closed and reopened, so the retry
                            // reads from a fresh connection.
                            if (stream != null)
                                stream.Close();
                            stream = null;
                            stream = GetConnection();
                        }
                        catch (Exception ex2)
                        {
                            ProxyLogger.Instance.Error(ex2);
                        }
                    }

                    // Retry once
                    if (retStatus == null)
                    {
                        // The retry runs whenever the first attempt gave null, including a mutex
                        // timeout or a bad frame without an exception; in those cases the same
                        // stream is reused.
                        ProxyLogger.Instance.Debug("Retry status");
                        try
                        {
                            retStatus = GetStatusRaw(stream, true, printerName);
                        }
                        catch (Exception ex)
                        {
                            ProxyLogger.Instance.Error(ex);
                        }
                    }
                }

                // Closes whichever stream is current, which is the reopened one if a reopen
                // happened.
                if (stream != null)
                    stream.Close();
                stream = null;
            }
        }

        #endregion

        #region Private Methods

        #region Direct I/O

        private static Guid GuidPrefix = System.Guid.NewGuid();

        private static readonly byte[] _updatePrintModeCommand = new byte[] {	// esc EOT SI 0x00 0x00 0x00 0x00 0x00
			0x1B, 0x04, 0x0F, 0x00, 0x00, 0x00, 0x00, 0x00 };

        const string ProductConfigRequestXML =
            @"ProductConfigDyn.xml";

        const string ProductConfigOutputXML =
            @".VELMENIX.ProductConfigDyn.xml";

        private static readonly XNamespace dd = "http://www.hp.com/schemas/imaging/con/dictionaries/1.0/";

        /// <summary>
        /// Get the raw byte information structure
        /// </summary>
        /// <param name="stream"></param>
        /// <returns></returns>
        private static J4000Status? GetStatusRaw(FileStream stream, bool fFixEndian, string printerName)
        {
            // In case someone is using the data use this to lock against it
            using (Mutex mutex = GetNamedMutexHandle(MutexMode.Read, printerName))
            {
                // Waits at most 50 ms; if another holder keeps the mutex, the read is skipped and
                // null is returned.
                if (!WaitMutex(mutex, 50))
					return null;

                try
                {

                J4000Status j4Status = new J4000Status();

                // The buffer is 50 bytes larger than the marshaled struct, so an overlong response
                // still fits and can be detected by its byte count.
                int size = Marshal.SizeOf(j4Status);
                byte[] byteStatus = new byte[size + 50];

                int readByteCount = 0;

                ProxyLogger.Instance.Debug("Status usbStream.Read 128");
                readByteCount = stream.Read(byteStatus, 0, byteStatus.Length);

                ProxyLogger.Instance.Debug(String.Format("Status usbStream.Read completed {0} bytes ", readByteCount));

                // Only a read of exactly the struct size is accepted; short and long responses
                // both return null.
                if (readByteCount == size)
                {
                    Array.Resize(ref byteStatus, size);
                    j4Status = BytesToStruct<J4000Status>(byteStatus);

                    // Framing check: first byte 0x01, last byte 0x04, and a count field that
                    // excludes two bytes; if size were 100, NumMesgBytes would have to be 98.
                    if (j4Status.StartChar != 0x01 || j4Status.NumMesgBytes != readByteCount - 2 || j4Status.EndChar != 0x04)
					{
						ProxyLogger.Instance.Debug(String.Format("Bad status. BytesReceived={0}. StartChar={1} EndChar={2} NumMesgBytes={3}",
                            readByteCount, j4Status.StartChar, j4Status.EndChar, j4Status.NumMesgBytes));
						return null;
					}

                    // The data returned within the status buffer needs endian-correction
                    if (fFixEndian)
                    {
                        // The device sends these multi-byte fields in the opposite byte order, so
                        // a raw 0x0102 becomes 0x0201; fields not listed here are kept as
                        // received.
                        j4Status.FactoryTOFOffset = EndianUtils.Endian.SwapUInt16(j4Status.FactoryTOFOffset);
                        j4Status.FactoryHorzOffset = EndianUtils.Endian.SwapUInt16(j4Status.FactoryHorzOffset);
                        j4Status.FactoryPresentOffset = EndianUtils.Endian.SwapUInt16(j4Status.FactoryPresentOffset);
                        j4Status.FactoryCutterOffset = EndianUtils.Endian.SwapUInt16(j4Status.FactoryCutterOffset);

                        j4Status.CartridgeChanges = EndianUtils.Endian.SwapUInt16(j4Status.CartridgeChanges);
                        j4Status.MonoCartridgeChanges = EndianUtils.Endian.SwapUInt16(j4Status.MonoCartridgeChanges);
                        j4Status.TotalPrints = EndianUtils.Endian.SwapUInt32(j4Status.TotalPrints);

                        j4Status.YellowSpits = EndianUtils.Endian.SwapUInt32(j4Status.YellowSpits);
                        j4Status.MagentaSpits = EndianUtils.Endian.SwapUInt32(j4Status.MagentaSpits);
                        j4Status.CyanMonoSpits = EndianUtils.Endian.SwapUInt32(j4Status.CyanMonoSpits);

                        j4Status.CartridgeChangePos = EndianUtils.Endian.SwapUInt16(j4Status.CartridgeChangePos);
                        j4Status.CartridgeOEMID = EndianUtils.Endian.SwapUInt16(j4Status.CartridgeOEMID);
                        j4Status.CartridgeOEMIDAllowed = EndianUtils.Endian.SwapUInt16(j4Status.CartridgeOEMIDAllowed);

                        j4Status.HorizontalScanOffset = EndianUtils.Endian.SwapUInt16(j4Status.HorizontalScanOffset);
                        j4Status.ScannedHorizontalOffset = EndianUtils.Endian.SwapUInt16(j4Status.ScannedHorizontalOffset);
                        j4Status.CapTimer = EndianUtils.Endian.SwapUInt16(j4Status.CapTimer);

                        j4Status.STMicroFirmVer = EndianUtils.Endian.SwapUInt16(j4Status.STMicroFirmVer);

                        j4Status.CarrierPosition = EndianUtils.Endian.SwapUInt16(j4Status.CarrierPosition);

                        // YS700 Values
                        j4Status.TotalNumPizzaWheelCuts = EndianUtils.Endian.SwapUInt32(j4Status.TotalNumPizzaWheelCuts);
                        j4Status.TotalNumPizzaWheelCutsSinceLastCleaning = EndianUtils.Endian.SwapUInt16(j4Status.TotalNumPizzaWheelCutsSinceLastCleaning);
                    }

                    return j4Status;
                }
                else
					return null;
                }
                finally
                {
                    // Runs only after the mutex was acquired, so every return inside the try, null
                    // included, releases it.
                    mutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Get a file stream from a printer with Vid/Pid
        /// </summary>
        /// <returns></returns>
        private static FileStream GetConnection()
        {
            // Stays null if no device matches or any step throws; errors are logged, not passed
            // on.
            FileStream fileStream = null;

            ProxyLogger.Instance.Debug("GetConnection");

            try
            {
                // Determine if matching printer exists
                string s = UsbPrinterResolver.GetConnectedDevice(Win32Helper.Win32.PrinterGuid, J4000Vid, J4000Pid);

                // An empty path means no connected device matched the IDs.
                if (!String.IsNullOrEmpty(s))
                    fileStream = new FileStream(createDeviceHandle(s), FileAccess.ReadWrite);

                if (fileStream != null)
                    ProxyLogger.Instance.Debug("Connected to printer: " + s);
            }
            catch (Exception ex)
            {
                ProxyLogger.Instance.Error(ex);
            }

            ProxyLogger.Instance.Debug("GetConnection returning.");

            return fileStream;
        }

        private static T BytesToStruct<T>(byte[] buffer)
        {
            // Pins the buffer so its address stays fixed while PtrToStructure copies from it; the
            // caller has already trimmed the buffer to exactly the struct size.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            T retVar = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            handle.Free();
            return retVar;
        }

        #endregion

        /// <summary>
        /// Gets a SafeFileHandle to the desired USB device.
        /// </summary>
        /// <param name="devicePath">The device path to the desired USB device.</param>
        private static SafeFileHandle createDeviceHandle(string devicePath)
        {
            // Opens the existing device for read and write, sharing read and write access so other
            // handles to it can stay open.
            SafeFileHandle sh = Win32Helper.Win32.CreateFile(devicePath,
                Win32Helper.Win32.EFileAccess.GenericRead | Win32Helper.Win32.EFileAccess.GenericWrite,
                Win32Helper.Win32.EFileShare.Read | Win32Helper.Win32.EFileShare.Write, 0, Win32Helper.Win32.ECreationDisposition.OpenExisting, Win32Helper.Win32.EFileAttributes.Normal, IntPtr.Zero);

            // Both a null and an invalid handle raise IOException, which GetConnection catches and
            // logs.
            if (sh == null)
                throw new IOException();

            if (sh.IsInvalid)
                throw new IOException();

            return sh;
        }

        #region Mutex

        /// <summary>
        /// Returns a mutex handle that is unique to the application being executed, as well as unique to the device
        /// being accessed
        /// </summary>
        /// <param name="mode">Specifies the kind of I/O being done on the device</param>
        /// <param name="printerName">This is the name of the USB printer</param>
        /// <returns></returns>
        private static Mutex GetNamedMutexHandle(MutexMode mode, string printerName)
        {
            // For printer "P1" in Read mode the name is "P1 - Read - " followed by the GUID
            // constant.
            string mutexName = printerName + " - " + mode + " - " + _libraryMutexGuid;
            // Created without taking ownership; WaitMutex acquires it, and the caller's using
            // block disposes it.
            return new Mutex(false, mutexName);
        }

        // Wait for the mutex; an abandoned mutex counts as acquired
        private static bool WaitMutex(Mutex mutex, int millisecondTimeout)
        {
			try
			{
				// Returns false on timeout, so the caller skips the read.
				return mutex.WaitOne(millisecondTimeout, false);
			}
			catch (AbandonedMutexException)
			{
				// An abandoned mutex still passes ownership to this thread, so true is returned
				// and the caller must release it as usual.
				return true;
			}

        }
        #endregion

		#endregion

	}
}
