/*
 * Demo expiry window whose only logic sets the title from the localized dialog title format and
 * the localized product name.
 */
using System.Runtime.InteropServices;
using System.Windows;
using TORVOVO.Licensing.Presentation.Properties;
using TORVOVO.Presentation;

namespace TORVOVO.Licensing.Presentation.Views.Licensing
{
	[ComVisible( true )]

	/// <summary>
	/// Interaction logic for DemoExpireWindow.xaml
	/// </summary>
	public partial class DemoExpireWindow
	{
		public DemoExpireWindow()
		{
			InitializeComponent();
			Title = string.Format(Textify.GetLocalized(Properties.Resources.LicenseDialog_Title), Textify.GetLocalized("SOLO"));
		}
	}
}
