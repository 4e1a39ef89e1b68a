using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Automation;
using TORVOVO.Common;
using TORVOVO.Common.Native;
using TORVOVO.Presentation.Base.Wpf;

namespace TORVOVO.Presentation
{
	/// <summary>
	/// Gives dialogs an owner in this order: the handle from Init, then
	/// Application.Current.MainWindow, then the process main window.
	/// </summary>
	public static class ModalDialogHelper
	{
	    // Private Static Fields //
		private static IntPtr _mainWindowHandle;

	    // Public Static Methods //
		[Obsolete]
		public static IModalDialog CreateDialog(string title, ICloseableDialogContent userControl, bool isCloseButtonEnabled = true)
		{
			var dialog = new ModalDialogWindow(title, userControl, isCloseButtonEnabled);

			InitializeOwner(dialog);
			return dialog;
		}

		/// <summary>
		/// Call before creating dialogs when hosted in a native window; a non-zero handle overrides
		/// every other owner lookup.
		/// </summary>
		public static void Init(IntPtr mainWindowHandle)
		{
			_mainWindowHandle = mainWindowHandle;
		}

		public static IModalDialog2 CreateDialog(IModalDialogContent content, object viewModel = null)
		{

			var dialog = new ModalDialogWindow(content);

			InitializeOwner(dialog);
			// CenterOwner needs the owner set just before it.
			dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

			if (content is DependencyObject v)
			{
				var text = AutomationProperties.GetName(v);
				if (!string.IsNullOrWhiteSpace(text))
				{
					// Gives UI automation a stable id, for example "wndDlgSettings" for content
					// named "Settings".
					var name = "wndDlg" + text;
					AutomationProperties.SetAutomationId(dialog, name);
				}
			}

			if (viewModel != null)
			{
				dialog.DataContext = viewModel;
			}

			return dialog;
		}

		public static void InitializeOwner(Window window)
		{
			var wrapper = new NativeWindowWrapper(window);

			// First case will occur with managed Add-ins hosted during Revit load/startup up
			if (_mainWindowHandle != IntPtr.Zero)
			{
				wrapper.Owner = _mainWindowHandle;
				return;
			}

			// In this case we are likely dealing with Link360 operating in a context where Application.Current is valid
			// This applies to Link360 hosted in:
			// Link360 Native
			// Link360 Managed Add-in
			// Revit Add-in
			// Note that Application.MainWindow may be null and we should not use a fallback in that case
			if (Application.Current != null && Application.Current.MainWindow != null)
			{
				window.Owner = Application.Current.MainWindow;
				return;
			}

			// This condition applies to native add-ins and other scenarios wherein we have Application.Current == null
			// In this case we need to use Process.GetCurrentProcess()
			var process = Process.GetCurrentProcess();

			// Link360 MW (the native add-in) is an STA application, meaning it has a main window on the current thread.
			// Simple case is assignment of window.Owner = Application.Current.MainWindow;
			// But Application.Current in this case is null. Either we need to bootstrap the application instance (via new Application()),
			// or we need to find the main window handle by other means.
			if (process.MainWindowHandle != IntPtr.Zero)
				wrapper.Owner = process.MainWindowHandle;
		}
	}
}
