// Written for the build: the Win32 file calls and the USB printer device class that StatusHelper uses to open a
// J4000 over USB. Windows only.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Win32Helper
{
    public static class Win32
    {
        /// <summary>Device interface class of USB printers (GUID_DEVINTERFACE_USBPRINT).</summary>
        public static readonly Guid PrinterGuid = new Guid("28d78fad-5a12-11d1-ae5b-0000f803a8c2");

        [Flags]
        public enum EFileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000
        }

        [Flags]
        public enum EFileShare : uint
        {
            None = 0,
            Read = 1,
            Write = 2
        }

        public enum ECreationDisposition : uint
        {
            OpenExisting = 3
        }

        [Flags]
        public enum EFileAttributes : uint
        {
            Normal = 0x80
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern SafeFileHandle CreateFile(string lpFileName, EFileAccess dwDesiredAccess, EFileShare dwShareMode, uint lpSecurityAttributes,
            ECreationDisposition dwCreationDisposition, EFileAttributes dwFlagsAndAttributes, IntPtr hTemplateFile);
    }
}
