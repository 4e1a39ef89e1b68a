using System.Windows;
using TORVOVO.Core.Services;

namespace TORVOVO.Core.Controls
{
    /// <summary>
    /// The modal window that hosts an IHostableContent; Title, DialogResult and Closing are the
    /// window's own.
    /// </summary>
    public class ModalContentHost : Window, IModalContentHost
    {
        public ModalContentHost()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public void ClearContent()
        {
            Content = null;
        }
    }
}
