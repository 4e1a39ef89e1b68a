/*
 * A popup shown while a print job runs, which asks its host to close it through the bubbling
 * HidePrintingPopup routed event. When it becomes visible, it closes at once if the assigned print
 * processor is not printing; otherwise it waits for the processor's PrintCompleted. The cancel
 * button stops the job and closes without waiting. PrintProcessor must be assigned before the
 * popup is shown.
 */
namespace TORVOVO.Common.Components
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    using PrintEngine.Printing;

    public partial class PrintingPopup : UserControl
    {
        public static readonly RoutedEvent HidePrintingPopupEvent = EventManager.RegisterRoutedEvent("HidePrintingPopup", RoutingStrategy.Bubble, typeof(EventHandler<HidePrintingPopupEventArgs>), typeof(PrintingPopup));

        /// <summary>
        /// Set by the host before the popup is shown; every handler here dereferences it.
        /// </summary>
        public IPrintProcessor PrintProcessor;

        public event EventHandler<HidePrintingPopupEventArgs> HidePrintingPopup
        {
            add { this.AddHandler(HidePrintingPopupEvent, value); }
            remove { this.RemoveHandler(HidePrintingPopupEvent, value); }
        }

        public PrintingPopup()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Unsubscribes itself first so that a later print on the same processor does not raise
        /// another hide from this popup.
        /// </summary>
        private void _printProcessor_PrintCompleted(object sender, bool cancelled)
        {
            this.PrintProcessor.PrintCompleted -= this._printProcessor_PrintCompleted;
            var newEventArgs = new HidePrintingPopupEventArgs(PrintingPopup.HidePrintingPopupEvent);
            this.RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Unsubscribing right after CancelAsync keeps the completion of the cancelled job from
        /// raising a second hide event.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.PrintProcessor.CancelAsync();
            this.PrintProcessor.PrintCompleted -= this._printProcessor_PrintCompleted;
            var newEventArgs = new HidePrintingPopupEventArgs(PrintingPopup.HidePrintingPopupEvent);
            this.RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Hiding does nothing here; the completion subscription is made only when the popup
        /// becomes visible.
        /// </summary>
        private void PrintingPopup_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == false)
            {
                return;
            }

            if (this.PrintProcessor.IsPrinting == false)
            {
                var newEventArgs = new HidePrintingPopupEventArgs(PrintingPopup.HidePrintingPopupEvent);
                this.RaiseEvent(newEventArgs);
            }
            else
            {
                this.PrintProcessor.PrintCompleted += this._printProcessor_PrintCompleted;
            }
        }
    }
}
