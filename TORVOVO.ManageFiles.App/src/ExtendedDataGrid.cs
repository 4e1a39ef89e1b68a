// Written for the build: the Manage Files grid's DataGrid.
using System.Windows.Controls;

namespace TORVOVO.ManageFiles.App
{
    /// <summary>
    /// The DataGrid of the file lists; rows are selected through the entries' IsSelected, which
    /// ManageFilesDataGrid sets on mouse down.
    /// </summary>
    public class ExtendedDataGrid : DataGrid
    {
    }
}
