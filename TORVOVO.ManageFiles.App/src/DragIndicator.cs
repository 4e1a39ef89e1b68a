// Written for the build: the grip of a file row by which the held selection is dragged.
using System.Windows.Controls;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// A click on this grip toggles the row and holds the selection for a drag
    /// (ManageFilesDataGrid.DataGrid_OnPreviewMouseDown).
    /// </summary>
    public class DragIndicator : Control
    {
    }
}
