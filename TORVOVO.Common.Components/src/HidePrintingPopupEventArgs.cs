using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Custom RoutedEventArgs class for hiding the printing popup.
    /// This class is merely here for convenience so if you want to add variables
    /// to the class to serve other purposes, you can do it easily here
    /// </summary>
    public class HidePrintingPopupEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// Carries no data beyond the routed event; the identifier goes straight to the base class.
        /// </summary>
        public HidePrintingPopupEventArgs(RoutedEvent id) : base(id)
        {
		}
    }
}
