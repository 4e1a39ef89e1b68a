/*
 * Carries the outcome of the direct print settings control's routed event: Cancel marks a
 * dismissal, and PrintOptions holds the saved settings.
 */
using PrintEngine.Printing;
using Ninject;
using PrintEngine.Common.Core.Extensions;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    public class DirectPrintSettingsChangedEventArgs : RoutedEventArgs
    {
        public bool Cancel;
        public PrintOptions PrintOptions;

        public DirectPrintSettingsChangedEventArgs(RoutedEvent id) : base(id)
        {
            Cancel = false;
        }
    }
}
