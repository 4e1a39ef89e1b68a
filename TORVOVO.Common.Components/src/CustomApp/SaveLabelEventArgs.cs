/*
 * Arguments for SaveLabel; Control is the editor whose never-stored file is being saved.
 */
namespace TORVOVO.Common.Components.CustomApp
{
	using System.Windows;

	public class SaveLabelEventArgs : RoutedEventArgs
	{
		public CustomExtensionLabelEditorBase Control;

		public SaveLabelEventArgs(RoutedEvent id, CustomExtensionLabelEditorBase control)
			: base(id)
		{
			this.Control = control;
		}
	}
}
