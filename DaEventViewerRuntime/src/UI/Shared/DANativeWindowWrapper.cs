using System;
using System.Windows;
using TORVOVO.Common.Native;

namespace DaEventViewerRuntime.UI.Shared
{
    /// <summary>
    /// The event viewer's name for the presentation library's native window wrapper.
    /// </summary>
    public class DANativeWindowWrapper : NativeWindowWrapper
    {
        public DANativeWindowWrapper(Window window) : base(window)
        {
        }

        public DANativeWindowWrapper(IntPtr handle) : base(handle)
        {
        }
    }
}
