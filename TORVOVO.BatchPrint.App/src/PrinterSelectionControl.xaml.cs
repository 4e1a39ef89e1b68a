/*
 * Loads the XAML content, then gives the embedded SelectPrinterControl an analytics tracker built
 * for this screen, with printer-selection tracking switched off.
 */
using System.Windows.Controls;
using TORVOVO.Common.Components;

namespace TORVOVO.BatchPrint.App
{
    /// <summary>
    /// Interaction logic for PrinterSelectionControl.xaml
    /// </summary>
    public partial class PrinterSelectionControl : UserControl
    {
        public PrinterSelectionControl()
        {
            this.InitializeComponent();

            // The tracker is obtained through the service locator, with a context label
            // identifying this options screen.
            SelectPrinterAnalyticsTracker tracker = SelectPrinterAnalyticsTracker.FromServiceLocator("Job advanced print options");
            tracker.IsPrinterSelectionTracked = false;

            this.SelectPrinterControl.InitializeAnalytics(tracker);
        }
    }
}
