using System;
using System.Windows.Interop;
using TORVOVO.Core.Controls;

namespace TORVOVO.Core.Services
{
    /// <summary>
    /// Shows hostable content in a modal window owned by the application's main window (given by
    /// its handle, as the shell hands it over).
    /// </summary>
    public class UserInteractionService : IUserInteractionService
    {
        private readonly IntPtr _ownerHandle;
        private readonly string _defaultTitle;

        public UserInteractionService(IntPtr ownerHandle, string defaultTitle)
        {
            _ownerHandle = ownerHandle;
            _defaultTitle = defaultTitle;
        }

        /// <summary>True only when the content closed its host with DialogResult true.</summary>
        public bool Show(IHostableContent content, string defaultHostTitle = null)
        {
            var host = new ModalContentHost { Title = defaultHostTitle ?? _defaultTitle, Content = content };
            new WindowInteropHelper(host).Owner = _ownerHandle;
            content.Host = host;
            try
            {
                return host.ShowDialog() == true;
            }
            finally
            {
                content.Host = null;
                host.ClearContent();
            }
        }
    }
}
