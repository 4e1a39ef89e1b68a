using System.Windows.Controls;

namespace TORVOVO.Presentation
{
	/// <summary>The file actions (save, save as, ...) button of a workspace page; its look comes from the app's styles.</summary>
	public class FileActionsControl : ContentControl
	{
	}
}
