using System;
using System.IO;
using System.Linq;
using WinUSBNet;

namespace PrintEngine.Printing
{
    /// <summary>
    /// A <see cref="Stream"/> that routes IPP-over-USB traffic through the WinUSB bulk
    /// endpoints exposed by the printer's IPP interface.
    /// </summary>
    internal sealed class WinUsbStream : Stream
    {
        /// <summary>
        /// Device interface GUID used to find printers that expose an IPP-over-USB WinUSB
        /// interface.
        /// </summary>
        private const string IppInterfaceGuid = "{54c500d6-7ffd-43c7-a14c-b9efaea8138d}";
        /// <summary>
        /// A serial of NOT-SET, in any case, is treated like no serial, and the first device found
        /// is used.
        /// </summary>
        private const string UnsetSerialNumber = "NOT-SET";

        private readonly USBDevice _device;
        private readonly USBPipe _outPipe;
        private readonly USBPipe _inPipe;
        private bool _disposed;

        /// <summary>
        /// Opens the first WinUSB device whose interface GUID matches
        /// <c>{54c500d6-7ffd-43c7-a14c-b9efaea8138d}</c> and whose serial number
        /// matches <paramref name="deviceSerialNumber"/>.
        /// </summary>
        /// <param name="deviceSerialNumber">
        /// The serial number of the target printer.
        /// Pass an empty string to use the first enumerated device that matches the GUID.
        /// </param>
        public WinUsbStream(string deviceSerialNumber)
        {
            // Throws when no matching device is present, so a printer that is not connected fails
            // at job start.
            var devices = USBDevice.GetDevices(IppInterfaceGuid);
            if (devices == null || devices.Length == 0)
            {
                throw new InvalidOperationException(
                    "No IPP WinUSB interface found for GUID " + IppInterfaceGuid + ". "
                    + "Verify the printer is connected and the correct INF is installed.");
            }

            // Match by serial number when one has been supplied.
            // An empty or NOT-SET serial number is ignored, allowing the first found device to be used.
            var deviceInfo = devices[0];
            if (!string.IsNullOrEmpty(deviceSerialNumber)
                && !deviceSerialNumber.Equals(UnsetSerialNumber, StringComparison.OrdinalIgnoreCase))
            {
                // Serial matching ignores case; a serial given with no matching device fails
                // instead of falling back to the first device.
                var match = devices.FirstOrDefault(di =>
                    string.Equals(di.SerialNumber, deviceSerialNumber, StringComparison.OrdinalIgnoreCase));

                if (match == null)
                    throw new InvalidOperationException(
                        "No IPP WinUSB device found matching serial number '" + deviceSerialNumber + "'.");

                deviceInfo = match;
            }

            // Every later failure in this constructor disposes _device before throwing so the
            // handle is not left open.
            _device = new USBDevice(deviceInfo.DevicePath, false);

            // Use the first interface exposed by the device.
            var firstInterface = _device.Interfaces.OfType<USBInterface>().FirstOrDefault();
            if (firstInterface == null)
            {
                _device.Dispose();
                throw new InvalidOperationException(
                    "No interfaces found on WinUSB device for GUID " + IppInterfaceGuid + ".");
            }

            // A missing IN pipe is allowed: writing still works, and CanRead reports false so no
            // response read is attempted.
            _outPipe = firstInterface.OutPipe;
            _inPipe = firstInterface.InPipe;

            if (_outPipe == null)
            {
                _device.Dispose();
                throw new InvalidOperationException("No OUT pipe found on the IPP WinUSB interface.");
            }
        }

        /// <inheritdoc/>
        public override bool CanRead => _inPipe != null && !_disposed;

        /// <inheritdoc/>
        public override bool CanSeek => false;

        /// <inheritdoc/>
        public override bool CanWrite => !_disposed;

        /// <inheritdoc/>
        public override long Length => throw new NotSupportedException();

        /// <inheritdoc/>
        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void Flush()
        {
            // WinUSB has no flush primitive.
        }

        /// <summary>
        /// Writes <paramref name="count"/> bytes from <paramref name="buffer"/> to the
        /// USB OUT bulk endpoint.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            CheckNotDisposed();
            _outPipe.Write(buffer, offset, count);
        }

        /// <summary>
        /// Reads up to <paramref name="count"/> bytes from the USB IN bulk endpoint into
        /// <paramref name="buffer"/>.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// Thrown when the device does not expose an IN endpoint.
        /// </exception>
        public override int Read(byte[] buffer, int offset, int count)
        {
            CheckNotDisposed();
            if (_inPipe == null)
                throw new NotSupportedException("No IN pipe found on the IPP WinUSB interface.");

            return _inPipe.Read(buffer, offset, count);
        }

        /// <inheritdoc/>
        public override long Seek(long offset, SeekOrigin origin) =>
            throw new NotSupportedException();

        /// <inheritdoc/>
        public override void SetLength(long value) =>
            throw new NotSupportedException();

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // Pipes are aborted before the device is closed so pending bulk transfers do not
            // block. A USBException from an unplugged device is ignored so disposal always
            // finishes.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Abort any in-flight transfers before closing the handle.
                    if (_inPipe != null)
                    {
                        try { _inPipe.Abort(); } catch (USBException) { /* device already gone */ }
                    }
                    if (_outPipe != null)
                    {
                        try { _outPipe.Abort(); } catch (USBException) { /* device already gone */ }
                    }
                    _device?.Dispose();
                }
                _disposed = true;
            }
            base.Dispose(disposing);
        }

        private void CheckNotDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(WinUsbStream));
        }
    }
}
