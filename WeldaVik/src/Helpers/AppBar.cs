/*
 * Native interop declarations for the Windows shell app-bar API. ABM holds the message codes for
 * SHAppBarMessage, ABE the screen edges, ABS the state flags, and APPBARDATA and RECT the
 * structures the call reads and fills. A caller fills an APPBARDATA, passes it by reference with
 * an ABM code, and reads results from rc or the return value. FindWindow looks up window handles
 * by class or title.
 */
using System;

using System.Runtime.InteropServices;

// Based on the Microsoft Sample in Windows SDK - Sample for C#

namespace TORVOVO.Shell.Helpers
{
    #region Various Enums
    public enum ABM : uint
    {
        New = 0x00000000,
        Remove = 0x00000001,
        QueryPos = 0x00000002,
        SetPos = 0x00000003,
        GetState = 0x00000004,
        GetTaskbarPos = 0x00000005,
        Activate = 0x00000006,
        GetAutoHideBar = 0x00000007,
        SetAutoHideBar = 0x00000008,
        WindowPosChanged = 0x00000009,
        SetState = 0x0000000a
    }

    public enum ABE : uint
    {
        Left = 0,
        Top = 1,
        Right = 2,
        Bottom = 3
    }

    public static class ABS
    {
        public const int Autohide = 0x0000001;
        public const int AlwaysOnTop = 0x0000002;
    }

    #endregion

    #region Structures
    /// <summary>
    /// Sequential layout keeps the field order identical to the native structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct APPBARDATA
    {
        /// <summary>
        /// Must hold the unmanaged struct size, such as Marshal.SizeOf(typeof(APPBARDATA)), before
        /// any call.
        /// </summary>
        public uint cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage;
        public ABE uEdge;
        public RECT rc;
        public int lParam;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
    #endregion

    public static class Shell32
    {
        /// <summary>
        /// SetLastError lets Marshal.GetLastWin32Error report the native error after a failed call.
        /// </summary>
        [DllImport("shell32.dll", SetLastError = true)]
        public static extern IntPtr SHAppBarMessage(ABM dwMessage, [In] ref APPBARDATA pData);
    }

    public static class User32
    {
        [DllImport("user32.dll", SetLastError = true)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
    }
}
