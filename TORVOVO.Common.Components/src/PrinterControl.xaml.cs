/*
 * Code-behind for the printer selection area: it hosts an optional info control through a
 * dependency property, attaches analytics to the embedded printer selector under the "Print page"
 * name, and renders a driver-warning resource string as formatted text whose hyperlink hands its
 * address to Process.Start.
 */
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Presentation;
using TORVOVO.Core;
using PrintEngine.PrinterSpecificInfo;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrinterControl.xaml
    /// </summary>
    public partial class PrinterControl : UserControl
    {
        public static readonly DependencyProperty InfoControlProperty = DependencyProperty.Register("InfoControl", typeof(HostableControl), typeof(PrinterControl), new PropertyMetadata());

        public HostableControl InfoControl
        {
            get { return (HostableControl)GetValue(InfoControlProperty); }
            set { SetValue(InfoControlProperty, value); }
        }

        public PrinterControl()
        {
            InitializeComponent();

            SelectPrinterControl.InitializeAnalytics(SelectPrinterAnalyticsTracker.FromServiceLocator("Print page"));

            // A support-article address is attached to the resource text as a hyperlink before
            // TextBlockBehavior turns it into inline elements.
            string formattedText = OpenHyperlinkHelper.AddWebsiteToHyperlink(TORVOVO.Common.Components.Properties.Resources.PrinterControl_PrinterDriverWarning_Alternate, "https://support.vendor.example/s/article/How-to-Find-Windows-Printer-Drivers-for-Your-Printer");
            TextBlockBehavior.SetFormattedText(J7300DriverWarningTextBlock, formattedText);
            // Only the first Hyperlink inline is wired; if formatting produced none, the warning
            // shows no working link.
            var hyperlink = J7300DriverWarningTextBlock.Inlines.OfType<Hyperlink>().FirstOrDefault();
            if (hyperlink != null)
            {
                hyperlink.RequestNavigate += Hyperlink_RequestNavigate;
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URI string goes straight to Process.Start, and the event is not marked handled.
            Process.Start(e.Uri.ToString());
        }
    }
}
