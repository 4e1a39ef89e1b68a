// Written for the build (the dialog's XAML is not in the code): the progress of its
// IProgressContext data context; it closes itself once the progress reaches its maximum.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TELRALOR.Common.Interfaces.UI;

namespace TELRALOR.Common.UI.Views.Dialogs
{
    public class ProgressDialog : Window
    {
        public ProgressDialog()
        {
            Width = 400;
            Height = 150;
            ResizeMode = ResizeMode.NoResize;
            // These bindings have no Source, so they resolve against whatever DataContext is
            // assigned later.
            SetBinding(TitleProperty, new Binding(nameof(IProgressContext.ProgressDialogHeader)));

            var bar = new ProgressBar { Height = 20, Margin = new Thickness(16) };
            bar.SetBinding(System.Windows.Controls.Primitives.RangeBase.MaximumProperty, new Binding(nameof(IProgressContext.MaxProgress)));
            bar.SetBinding(System.Windows.Controls.Primitives.RangeBase.ValueProperty, new Binding(nameof(IProgressContext.CurrentProgress)));
            Content = bar;

            // The handler moves with the data context, so a replaced context can no longer close
            // this window.
            DataContextChanged += (sender, e) =>
            {
                if (e.OldValue is INotifyPropertyChanged oldContext) oldContext.PropertyChanged -= OnProgressChanged;
                if (e.NewValue is INotifyPropertyChanged newContext) newContext.PropertyChanged += OnProgressChanged;
            };
        }

        private void OnProgressChanged(object sender, PropertyChangedEventArgs e)
        {
            // The MaxProgress check stops a context that starts at 0 of 0 from closing the dialog
            // at once.
            if (sender is IProgressContext progress && progress.MaxProgress > 0 && progress.CurrentProgress >= progress.MaxProgress)
            {
                // Close is posted to the window's dispatcher because the change may be raised on
                // another thread. IsVisible skips the close when the window is already closed or a
                // later queued close got there first.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (IsVisible) Close();
                }));
            }
        }
    }
}
