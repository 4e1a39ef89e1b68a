/*
 * Code-behind that only loads the XAML panel whose sliders EditGraphicControl reads.
 */
namespace TORVOVO.Common.Components
{
    using Controls.SlidingDialControl;
    using TORVOVO.Common.Components.Framework;
    using System.Windows;
    using System.Windows.Controls;

	public partial class EditGraphicAdditionalSettingsControl : UserControl
	{
		public EditGraphicAdditionalSettingsControl()
		{
			this.InitializeComponent();
        }
    }
}
