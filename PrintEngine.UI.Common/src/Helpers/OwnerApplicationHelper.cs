/*
 * Gives the running WPF application's main window, or null when no Application object exists.
 */
using System.Windows;

namespace PrintEngine.UI.Common.Helpers
{
	public static class OwnerApplicationHelper
	{
		public static Window Owner
		{
			get
			{
				if (Application.Current != null)
					return Application.Current.MainWindow;
				return null;
			}
		}
	}
}
