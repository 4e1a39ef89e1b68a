using System;
using System.Windows;
using System.Windows.Interop;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Native
{
	/// <summary>
	/// A window seen by its native handle: a WPF window (whose owner may then be a native window,
	/// e.g. the host application's) or any other top-level window.
	/// </summary>
	public class NativeWindowWrapper
	{
		private readonly WindowInteropHelper _helper;
		private readonly IntPtr _handle;

		public NativeWindowWrapper(Window window)
		{
			_helper = new WindowInteropHelper(window ?? throw new ArgumentNullException(nameof(window)));
		}

		public NativeWindowWrapper(IntPtr handle)
		{
			_handle = handle;
		}

		public IntPtr Handle => _helper != null ? _helper.Handle : _handle;

		/// <summary>The handle of the owner window; zero when there is none.</summary>
		public IntPtr Owner
		{
			get
			{
				if (_helper != null) return _helper.Owner;
				return _handle == IntPtr.Zero ? IntPtr.Zero : NativeMethods.GetWindow(_handle, NativeMethods.GW_OWNER);
			}
			set
			{
				if (_helper != null)
					_helper.Owner = value;
				else if (_handle != IntPtr.Zero)
					NativeMethods.SetWindowLongPtr(_handle, NativeMethods.GWL_HWNDPARENT, value);
			}
		}

		/// <summary>The window's screen rectangle in device pixels; empty when it has no handle.</summary>
		public Rect GetBounds()
		{
			var rect = new tagRECT();
			if (Handle == IntPtr.Zero || !NativeMethods.GetWindowRect(Handle, ref rect))
				return Rect.Empty;
			return new Rect(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);
		}
	}
}
