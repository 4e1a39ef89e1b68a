// Written for the build: the printer picker of the print page and of the batch print app's job options. A button
// shows the selected printer; it opens a popup whose list box (ItemsListBox) holds the printers
// handed in through Printers. Choosing one sets SelectedPrinter and raises
// SelectedPrinterStateChangedEvent; closing the popup raises PopupClosedEvent. Built in code: the
// part ships no XAML for it.
using System.Collections;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using TORVOVO.Common.Components.Properties;
using TORVOVO.Presentation;

namespace TORVOVO.Common.Components
{
    public class SelectPrinterControl : UserControl
    {
        public static readonly RoutedEvent SelectedPrinterStateChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedPrinterStateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectPrinterControl));

        public static readonly RoutedEvent PopupClosedEvent = EventManager.RegisterRoutedEvent(
            "PopupClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SelectPrinterControl));

        public static readonly DependencyProperty PrintersProperty = DependencyProperty.Register(
            nameof(Printers), typeof(IEnumerable), typeof(SelectPrinterControl),
            new PropertyMetadata(null, (d, e) => ((SelectPrinterControl)d).ItemsListBox.ItemsSource = (IEnumerable)e.NewValue));

        public static readonly DependencyProperty SelectedPrinterProperty = DependencyProperty.Register(
            nameof(SelectedPrinter), typeof(PrinterComboBoxModel), typeof(SelectPrinterControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((SelectPrinterControl)d).UpdateButtonText()));

        private readonly Button _selectButton;
        private readonly Popup _popup;
        private SelectPrinterAnalyticsTracker _analyticsTracker;

        public SelectPrinterControl()
        {
            ItemsListBox = new ListBox();
            ItemsListBox.DisplayMemberPath = nameof(PrinterComboBoxModel.PrinterFriendlyName);
            ItemsListBox.MouseUp += (s, e) => { SetSelectedPrinterFromList(); ClosePopup(); };
            ItemsListBox.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter)
                {
                    SetSelectedPrinterFromList();
                    ClosePopup();
                }
            };

            _selectButton = new Button();
            _popup = new Popup { Child = ItemsListBox, StaysOpen = false, PlacementTarget = _selectButton };
            _popup.Closed += (s, e) => RaiseEvent(new RoutedEventArgs(PopupClosedEvent, this));
            _selectButton.Click += (s, e) => OpenPopup();

            var panel = new StackPanel();
            panel.Children.Add(_selectButton);
            panel.Children.Add(_popup);
            Content = panel;
            UpdateButtonText();
        }

        public ListBox ItemsListBox { get; }

        public IEnumerable Printers
        {
            get { return (IEnumerable)GetValue(PrintersProperty); }
            set { SetValue(PrintersProperty, value); }
        }

        public PrinterComboBoxModel SelectedPrinter
        {
            get { return (PrinterComboBoxModel)GetValue(SelectedPrinterProperty); }
            set { SetValue(SelectedPrinterProperty, value); }
        }

        /// <summary>Online printers of other makers are listed too (one setting for every picker, read by the print page).</summary>
        public static bool ShowNonSyranexOnlinePrinters { get; set; }

        /// <summary>True while the host refreshes the printer list behind an open popup.</summary>
        public bool IsRefreshingPrinters { get; set; }

        public void InitializeAnalytics(SelectPrinterAnalyticsTracker tracker)
        {
            _analyticsTracker = tracker;
        }

        public void OpenPopup()
        {
            ItemsListBox.SelectedItem = SelectedPrinter;
            _popup.IsOpen = true;
            _analyticsTracker?.TrackPopupOpened();
        }

        public void ClosePopup()
        {
            _popup.IsOpen = false;
        }

        public void SetSelectedPrinterFromList()
        {
            var printer = ItemsListBox.SelectedItem as PrinterComboBoxModel;
            if (printer == null)
            {
                return;
            }

            SelectedPrinter = printer;
            _analyticsTracker?.TrackPrinterSelected(printer.DriverName);
            RaiseEvent(new PrinterStateChangedEventArgs(SelectedPrinterStateChangedEvent, this, printer,
                PrinterStateChangedEventArgs.Action.Selected));
        }

        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new SelectPrinterControlAutomationPeer(this);
        }

        private void UpdateButtonText()
        {
            _selectButton.Content = SelectedPrinter?.PrinterFriendlyName ?? Properties.Resources.SelectPrinterControl_SelectPrinter;
        }
    }
}
