using TORVOVO.Core;

namespace TORVOVO.Common.Components.Controls.Barcode_Controls
{
	/// <summary>
	/// Interaction logic for BarcodeMinMaxValuesControl.xaml
	/// </summary>
	public partial class BarcodeMinMaxValuesControl : HostableControl
	{
		public BarcodeMinMaxValuesControl()
		{
			InitializeComponent();
		}
	}
}
