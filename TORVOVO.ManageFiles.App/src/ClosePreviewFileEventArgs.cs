// Written for the build: what the preview hands back when it closes (MWManageFilesApp.OnClosePreviewFile).
using System.Windows;

namespace TORVOVO.ManageFiles.App
{
    public class ClosePreviewFileEventArgs : RoutedEventArgs
    {
        public ClosePreviewFileEventArgs(RoutedEvent id) : base(id)
        {
        }

        /// <summary>True when the user closed the preview without saving its edits.</summary>
        public bool Canceled { get; set; }

        public LabelFileEntry FileToUpdate { get; set; }

        public string Keywords { get; set; }

        public string Category { get; set; }
    }
}
