using System.Windows.Controls;
using TORVOVO.Core.Services;

namespace TORVOVO.Core
{
    /// <summary>
    /// Base of the views that IUserInteractionService.Show places in a modal host window; the view
    /// closes its host through Host.DialogResult.
    /// </summary>
    public class HostableControl : UserControl, IHostableContent
    {
        public IModalContentHost Host { get; set; }
    }
}
