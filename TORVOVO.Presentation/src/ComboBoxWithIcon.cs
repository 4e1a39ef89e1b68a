using System.Windows.Controls;

namespace TORVOVO.Presentation
{
	/// <summary>A combo box whose template shows an icon beside the selection; its look comes from the app's styles.</summary>
	public class ComboBoxWithIcon : ComboBox
	{
	}
}
