/*
 * Routed event data that carries an IPrintProcessor alongside the routed event it is raised for.
 */
namespace TORVOVO.Common.Components
{
    using System.Windows;

    using PrintEngine.Printing;

    public class ShowPrintingPopupEventArgs : RoutedEventArgs
    {
        public IPrintProcessor PrintProcessor;

        public ShowPrintingPopupEventArgs(RoutedEvent id, IPrintProcessor printProcessor) : base(id)
        {
            this.PrintProcessor = printProcessor;
        }
    }
}
