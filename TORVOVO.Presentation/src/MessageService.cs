/*
 * Gives callers one set of calls for message, warning, error and question boxes. All of them
 * forward to WpfMessageBox or WpfMessageWithNotShowAgain, and MessageBoxResult is turned into
 * bool? where callers only need a choice. The title defaults to the application title given at
 * construction. Each owner passes through AdaptOwner, which falls back to a stored main window
 * handle when no Window is given.
 */
using System;
using System.Windows;
using TORVOVO.Common;
using TORVOVO.Presentation.Properties;

namespace TORVOVO.Presentation
{
	public class MessageService
	{
	    // Private Fields //
		private readonly string _applicationTitle;
		/// <summary>
		/// This field is static, so the handle passed to the second constructor applies to every
		/// instance, including ones built later with the first constructor. A later construction
		/// with a handle replaces it.
		/// </summary>
		private static IntPtr _mainWindowHandle;

	    // Constructor //
		public MessageService(string applicationTitle)
		{
			_applicationTitle = applicationTitle;
		}

		public MessageService(string applicationTitle, IntPtr mainWindowHandle) : this(applicationTitle)
		{
			_mainWindowHandle = mainWindowHandle;
		}

	    // Public Methods //
		public MessageBoxResult Show(Window owner, string message, MessageBoxButton messageBoxButtons, MessageBoxImage messageBoxImage)
		{
			return WpfMessageBox.Show(AdaptOwner(owner), message, _applicationTitle, messageBoxButtons, messageBoxImage, null, null);
		}

		public MessageBoxResult Show(Window owner, string message, string title, MessageBoxButton messageBoxButtons, MessageBoxImage messageBoxImage)
		{
			return WpfMessageBox.Show(AdaptOwner(owner), message, title, messageBoxButtons, messageBoxImage, null, null);
		}

		public MessageBoxResult Show(Window owner, string message, string title, MessageBoxButton messageBoxButtons)
		{
			// Shows no icon.
			return Show(owner, message, title, messageBoxButtons, MessageBoxImage.None);
		}

		public void ShowMessage(Window owner, string message)
		{
			WpfMessageBox.Show(AdaptOwner(owner), message, _applicationTitle, MessageBoxButton.OK, MessageBoxImage.None, null, null);
		}

		public void ShowWarning(Window owner, string message)
		{
			WpfMessageBox.Show(AdaptOwner(owner), message, _applicationTitle, MessageBoxButton.OK, MessageBoxImage.Warning, null, null);
		}

		/// <summary>
		/// OK maps to true, Cancel to false, and any other result to null.
		/// </summary>
		public bool? ShowWarningWithResult(Window owner, string message)
		{
			MessageBoxResult result = WpfMessageBox.Show(AdaptOwner(owner), message, _applicationTitle, MessageBoxButton.OKCancel, MessageBoxImage.Warning, null, null);

			switch (result)
			{
				case MessageBoxResult.OK:
					return true;

				case MessageBoxResult.Cancel:
					return false;
			}

			return null;
		}

		public bool? ShowMessageBoxWithCustomOKButton(Window owner, string message, string title,string customOkButtonText, MessageBoxImage image)
		{
			// Uses the overload that takes a custom label for the OK button; results map as in
			// ShowWarningWithResult.
			MessageBoxResult result = WpfMessageBox.Show(AdaptOwner(owner), message, title, customOkButtonText, MessageBoxButton.OKCancel, image);

			switch (result)
			{
				case MessageBoxResult.OK:
					return true;

				case MessageBoxResult.Cancel:
					return false;
			}

			return null;
		}

		public void ShowError(Window owner, string message, string copyExceptionDetailsButtonText = null, Exception exceptionDetails = null)
		{
			WpfMessageBox.Show(AdaptOwner(owner), message, _applicationTitle, MessageBoxButton.OK, MessageBoxImage.Error, copyExceptionDetailsButtonText, exceptionDetails);
		}

		public void ShowErrorWithDynamicButton(Window owner, string message, string buttonText, RoutedEventHandler handler, string title = null)
		{
			// A null title falls back to the application title.
			title = title ?? _applicationTitle;
			WpfMessageBox.Show(AdaptOwner(owner), message, title, MessageBoxButton.OK, MessageBoxImage.Error, buttonText, handler, false);
		}

		public void ShowErrorWithHeader(Window owner, string header, string message)
		{
			WpfMessageBox.Show(AdaptOwner(owner), message, _applicationTitle, MessageBoxButton.OK, MessageBoxImage.Error, null, null);
		}

		public void ShowInformationWithNotShowMeAgainOption(Window owner, string header, string message, out bool isNotShowAgain)
		{
			WpfMessageWithNotShowAgain.Show(AdaptOwner(owner), header, message, MessageBoxImage.Information, out isNotShowAgain);
		}

		/// <summary>
		/// OK and Yes both map to true, and Cancel and No both map to false, so the caller gets the
		/// same answer whichever button set was shown.
		/// </summary>
		public bool? ShowGenericBoxWithNotShowMeAgainOptionCheckbox(string header, string message, MessageBoxButton messageBoxButton, MessageBoxImage MessageBoxImage, out bool isNotShowAgain)
		{
			MessageBoxResult result = WpfMessageWithNotShowAgain.Show(header, message, messageBoxButton, MessageBoxImage, out isNotShowAgain);

			switch (result)
			{
				case MessageBoxResult.OK:
					return true;

				case MessageBoxResult.Cancel:
					return false;

				case MessageBoxResult.Yes:
					return true;

				case MessageBoxResult.No:
					return false;
			}

			// Any other result, such as a closed window, maps to null.
			return null;
		}

		public bool? ShowQuestion(Window owner, string message)
		{
			MessageBoxResult result = WpfMessageBox.Show(AdaptOwner(owner), message, _applicationTitle, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, null, null);

			// Yes maps to true, No to false, and Cancel or any other result to null, giving three
			// outcomes.
			switch (result)
			{
				case MessageBoxResult.Yes:
					return true;

				case MessageBoxResult.No:
					return false;
			}

			return null;
		}

		public bool ShowYesNoQuestion(Window owner, string message)
		{
			MessageBoxResult result = WpfMessageBox.Show(AdaptOwner(owner), message, _applicationTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, null, null);

			// Any result other than Yes, including a box closed another way, counts as false.
			return result == MessageBoxResult.Yes;
		}

		public void ShowInfoWith2DynamicButtons(Window owner, string message, string buttonText, RoutedEventHandler handler, string button2Text, RoutedEventHandler handler2)
		{
			// The title comes from the UnhandledException_UnknownEventTitle resource, not from the
			// application title.
			WpfMessageBox.Show(AdaptOwner(owner), message, Resources.UnhandledException_UnknownEventTitle, MessageBoxButton.OK, MessageBoxImage.Information, buttonText, handler, button2Text, handler2, false);
		}

		public MessageBoxResult ShowWith2DynamicButtons(Window owner, string message, string title, string buttonText, RoutedEventHandler handler, string button2Text, RoutedEventHandler handler2, MessageBoxImage image)
		{
			return WpfMessageBox.Show(AdaptOwner(owner), message, title, MessageBoxButton.OK, image, buttonText, handler, button2Text, handler2, true);
		}
		public void ShowInfoWithDynamicButton(Window owner, string message, string title, string buttonText, RoutedEventHandler handler)
		{
			WpfMessageBox.Show(AdaptOwner(owner), message, title, MessageBoxButton.OK, MessageBoxImage.Information, buttonText, handler, false);
		}

	    // Private Methods //
		private object AdaptOwner(Window owner)
		{
			// A given Window always wins. Otherwise the stored main window handle is used, boxed
			// as an object. When that handle is zero, the owner stays null.
			if (owner != null) return owner;

			// If no owner Window present, use handle instead
			if (_mainWindowHandle == IntPtr.Zero)
			{
				return owner;
			}
			else
			{
				return _mainWindowHandle;
			}
		}
	}
}
