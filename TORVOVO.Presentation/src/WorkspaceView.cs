using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace TORVOVO.Presentation
{
	/// <summary>
	/// The tabbed workspace of an app: a TabControl with one tab per WorkspaceItem, the tab header
	/// showing the item's Name and the page its Content. A WorkspaceViewModel fills it.
	/// </summary>
	public class WorkspaceView : ContentControl
	{
		public WorkspaceView()
		{
			var content = new FrameworkElementFactory(typeof(ContentPresenter));
			content.SetBinding(ContentPresenter.ContentProperty, new Binding(nameof(WorkspaceItem.Content)));

			var header = new FrameworkElementFactory(typeof(TextBlock));
			header.SetBinding(TextBlock.TextProperty, new Binding(nameof(WorkspaceItem.Name)));

			Content = new TabControl
			{
				ItemTemplate = new DataTemplate { VisualTree = header },
				ContentTemplate = new DataTemplate { VisualTree = content }
			};
		}

		public TabControl TabControl => Content as TabControl;
	}
}
