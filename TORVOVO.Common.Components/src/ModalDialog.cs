// Written for the build: a modal window that hosts one content control (DialogContent), owned by
// the application's main window and sized to its content.
using System.Windows;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// T needs a public parameterless constructor, because the dialog creates its own content.
    /// </summary>
    public class ModalDialog<T> : IModalDialog<T> where T : FrameworkElement, new()
    {
        private readonly Window _window;

        public ModalDialog()
        {
            DialogContent = new T();
            _window = new Window
            {
                Content = DialogContent,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            // Content that implements IModalDialogContent gets this dialog back, so it can set
            // DialogResult and call Close.
            if (DialogContent is IModalDialogContent content)
            {
                content.Dialog = this;
            }
        }

        public T DialogContent { get; }

        public string Title
        {
            get { return _window.Title; }
            set { _window.Title = value; }
        }

        public bool? DialogResult { get; set; }

        public bool? ShowDialog()
        {
            var owner = System.Windows.Application.Current?.MainWindow;
            // The owner is only set to a visible main window that is not this window. WPF refuses
            // to make a window its own owner or to use an owner that has not been shown.
            if (owner != null && owner != _window && owner.IsVisible)
            {
                _window.Owner = owner;
            }

            _window.ShowDialog();
            // The result is the DialogResult property set through this class, not the window's own
            // result.
            return DialogResult;
        }

        public void Close()
        {
            _window.Close();
        }
    }
}
