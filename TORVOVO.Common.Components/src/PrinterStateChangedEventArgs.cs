// Written for the build: the routed event arguments SelectPrinterControl raises when its printer
// changes (the print page reads the printer and what happened to it).
using System.Windows;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    public class PrinterStateChangedEventArgs : RoutedEventArgs
    {
        public enum Action
        {
            Selected,
            StatusChanged,
            Removed
        }

        public PrinterStateChangedEventArgs(RoutedEvent routedEvent, object source, PrinterComboBoxModel printer, Action stateChangeAction)
            : base(routedEvent, source)
        {
            Printer = printer;
            StateChangeAction = stateChangeAction;
        }

        public PrinterComboBoxModel Printer { get; }

        public Action StateChangeAction { get; }
    }
}
