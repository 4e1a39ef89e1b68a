/*
 * Code-behind for a WPF user control that only loads its XAML layout via InitializeComponent.
 */
using System.Windows.Controls;

namespace TORVOVO.Common.Components.Controls.ChicletsControls
{
	/// <summary>
	/// Interaction logic for SelectedFieldsSectionControl.xaml
	/// </summary>
	public partial class SelectedFieldsSectionControl : UserControl
	{
		public SelectedFieldsSectionControl()
		{
			InitializeComponent();
		}
	}
}
