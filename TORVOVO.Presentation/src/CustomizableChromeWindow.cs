using System.Windows;
using System.Windows.Interop;

namespace TORVOVO.Presentation
{
	/// <summary>
	/// The base window of the suite's dialogs and message boxes. Its look (title bar, border,
	/// close button) comes from the application's styles, keyed by this type.
	/// </summary>
	public class CustomizableChromeWindow : Window
	{
		/// <summary>
		/// Whether the window is shown with ShowDialog: while a modal dialog runs, its thread is
		/// modal, and the windows it disables get no input.
		/// </summary>
		public bool IsModal => IsVisible && ComponentDispatcher.IsThreadModal;
	}
}
