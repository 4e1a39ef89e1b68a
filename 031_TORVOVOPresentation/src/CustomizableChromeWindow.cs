using System.Windows;

namespace TORVOVO.Presentation
{
	/// <summary>
	/// The base window of the suite's dialogs and message boxes. Its look (title bar, border,
	/// close button) comes from the application's styles, keyed by this type.
	/// </summary>
	public class CustomizableChromeWindow : Window
	{
	}
}
