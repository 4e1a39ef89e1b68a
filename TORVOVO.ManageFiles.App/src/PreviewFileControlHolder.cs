// Written for the build: the pane of the Manage Files screen that holds the file preview.
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>Holds the one preview control; collapsed until a file is previewed.</summary>
    public class PreviewFileControlHolder : Border
    {
        public PreviewFileControlHolder()
        {
            PreviewFileControl = new PreviewFileControl();
            Child = PreviewFileControl;
            Visibility = Visibility.Collapsed;
        }

        public PreviewFileControl PreviewFileControl { get; }
    }
}
