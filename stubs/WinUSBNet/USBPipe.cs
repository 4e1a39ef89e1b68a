// Stand-in for WinUSBNet's USBPipe and USBPipePolicy: one endpoint of an open device. No device
// opens here, so no pipe is ever made; transfers fail.
using System;
using System.IO;

namespace WinUSBNet
{
    public class USBPipe
    {
        internal USBPipe(bool isIn)
        {
            IsIn = isIn;
            Policy = new USBPipePolicy();
        }

        public bool IsIn { get; private set; }
        public bool IsOut { get { return !IsIn; } }
        public USBPipePolicy Policy { get; private set; }

        /// <summary>
        /// In this stub every read and write throws IOException and Abort does nothing, whereas
        /// WinUSBNet's USBPipe transfers data through the open device.
        /// </summary>
        public int Read(byte[] buffer)
        {
            throw new IOException("WinUSB pipe is not open");
        }

        public int Read(byte[] buffer, int offset, int length)
        {
            throw new IOException("WinUSB pipe is not open");
        }

        /// <summary>Cancels the pipe's pending transfers; there are none here.</summary>
        public void Abort()
        {
        }

        public void Write(byte[] buffer)
        {
            Write(buffer, 0, buffer.Length);
        }

        public void Write(byte[] buffer, int offset, int length)
        {
            throw new IOException("WinUSB pipe is not open");
        }

        public bool Write(byte[] buffer, int offset, int length, out uint bytesWritten)
        {
            throw new IOException("WinUSB pipe is not open");
        }

        public IAsyncResult BeginWrite(byte[] buffer, int offset, int length, AsyncCallback userCallback, object stateObject)
        {
            throw new IOException("WinUSB pipe is not open");
        }

        public void EndWrite(IAsyncResult asyncResult)
        {
            throw new IOException("WinUSB pipe is not open");
        }

        public IAsyncResult BeginRead(byte[] buffer, int offset, int length, AsyncCallback userCallback, object stateObject)
        {
            throw new IOException("WinUSB pipe is not open");
        }

        public int EndRead(IAsyncResult asyncResult)
        {
            throw new IOException("WinUSB pipe is not open");
        }

        public void Flush()
        {
            throw new IOException("WinUSB pipe is not open");
        }
    }

    public class USBPipePolicy
    {
        public bool IgnoreShortPackets { get; set; }
        public int PipeTransferTimeout { get; set; }
    }
}
