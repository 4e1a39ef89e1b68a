// Written for the build: what the file dialogs and the folder browser that this assembly shows through
// IUserInteractionService.Show share. The service puts the content in a modal host window; once that window is
// up, the system dialog runs owned by it and closes the host with its result, so Show returns true only when
// the user picked something.
using System.Windows;
using TORVOVO.Core.Services;

namespace TORVOVO.Common.Components
{
    public abstract class HostedDialogViewModel : IHostableContent
    {
        private IModalContentHost _host;

        public IModalContentHost Host
        {
            get { return _host; }
            set
            {
                _host = value;
                var window = value as Window;
                if (window != null)
                {
                    window.Loaded += OnHostLoaded;
                }
            }
        }

        /// <summary>Runs the system dialog owned by the host window; true when the user picked something.</summary>
        protected abstract bool ShowDialog(Window owner);

        private void OnHostLoaded(object sender, RoutedEventArgs e)
        {
            var window = (Window)sender;
            window.Loaded -= OnHostLoaded;
            window.DialogResult = ShowDialog(window);
        }
    }
}
