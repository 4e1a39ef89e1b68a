/*
 * Declares the kernel32 calls and constants used for raw Win32 device I/O: opening a handle,
 * overlapped reads and writes, cancelling, waiting on events and collecting overlapped results. A
 * helper rejects the two handle values that mean no handle. The pointer-based ReadFile and
 * WriteFile signatures need an unsafe caller. SetLastError on most imports lets callers read the
 * Win32 error code through Marshal.GetLastWin32Error after a failed call.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Communication
{
    internal static class NativeWin32
    {
        /// <summary>
        /// Stored as a short -1; IntPtr.Add(IntPtr.Zero, -1) turns it into the all-bits-set handle
        /// value CreateFile returns on failure.
        /// </summary>
        public const short InvalidHandleValue = -1;
        public const uint GenericRead = 0x80000000;
        public const uint GenericWrite = 0x40000000;
        public const uint OpenExisting = 0x3;
        /// <summary>
        /// Goes in CreateFile's attributes argument to open the handle for overlapped I/O. It
        /// shares its value with GenericWrite but is passed in a different argument.
        /// </summary>
        public const uint OverlappedFlag = 0x40000000;
        public const uint ERROR_IO_PENDING = 997; // from error code winerror.h
        public const int WAIT_TIMEOUT = 258; // from  error code winerror.h
        internal const int INFINITE = 0x7FFFFFFF; // Infinite timeout
        private const string KERNEL32 = "kernel32.dll";

        [DllImport(KERNEL32, EntryPoint = "CreateFile", SetLastError = true)]
        internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        /// <summary>
        /// With overlapped I/O the byte-count pointer is passed as zero, as its parameter name
        /// requires, and the count comes from GetOverlappedResult instead.
        /// </summary>
        [DllImport(KERNEL32, EntryPoint = "ReadFile", SetLastError = true)]
        internal unsafe static extern int ReadFile(IntPtr handle, byte* bytes, int numBytesToRead, IntPtr numBytesRead_mustBeZero, NativeOverlapped* overlapped);

        [DllImport(KERNEL32, EntryPoint = "WriteFile", SetLastError = true)]
        internal unsafe static extern int WriteFile(IntPtr handle, byte* bytes, int numBytesToWrite, IntPtr numBytesWritten_mustBeZero, NativeOverlapped* lpOverlapped);

        [DllImport(KERNEL32, EntryPoint = "CancelIoEx", SetLastError = true)]
        internal unsafe static extern bool CancelIoEx(IntPtr handle, NativeOverlapped* lpOverlapped);

        [DllImport(KERNEL32, EntryPoint = "CloseHandle", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport(KERNEL32, EntryPoint = "CreateEvent")]
        internal static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

        [DllImport(KERNEL32, EntryPoint = "WaitForSingleObject", SetLastError = true)]
        internal static extern int WaitForSingleObject([In] IntPtr Handle, [In] int Wait);


        [DllImport(KERNEL32, EntryPoint = "GetOverlappedResult", SetLastError = true)]
        internal unsafe static extern int GetOverlappedResult(IntPtr hFile, NativeOverlapped* lpOverlapped, uint* lpNumberOfBytesTransferred, bool bWait);


        /// <summary>
        /// For example, IntPtr.Zero and the -1 handle both give false, and any other value gives
        /// true.
        /// </summary>
        internal static bool IsThisHandleValid(IntPtr USBDevice)
        {
            bool isNull = USBDevice == IntPtr.Zero;
            bool isMinusValue = USBDevice == IntPtr.Add(IntPtr.Zero, InvalidHandleValue);
            return (!isNull && !isMinusValue);
        }

    }
}
