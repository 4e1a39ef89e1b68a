// Written for the build: the add-printer dialog. On OK it checks the name and address and records the
// printer in the manual-printers file (ManualDeviceWatcher), where the view model then finds it through
// discovery by its name and host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using PrintersDiscovery;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.Presentation;

namespace TORVOVO.NetworkPrinters.App
{
    public partial class AddManualPrinterDialog : UserControl, IModalDialogContent
    {
        internal const int MaxDisplayNameLength = 25;

        private readonly PrinterServicesWrapper _printerServicesWrapper;

        public AddManualPrinterDialog(PrinterServicesWrapper printerServicesWrapper, List<string> supportedPrinterNames)
        {
            InitializeComponent();
            _printerServicesWrapper = printerServicesWrapper;
            PrinterTypeComboBox.ItemsSource = supportedPrinterNames;
            PrinterTypeComboBox.SelectedIndex = 0;
        }

        public IModalDialog Dialog { get; set; }

        /// <summary>True once OK was pressed and the printer was recorded.</summary>
        public bool OkClickedSuccess { get; private set; }

        /// <summary>A printer name holds no character that a file name may not hold.</summary>
        public static bool IsValidDisplayName(string displayName)
        {
            return displayName != null && displayName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            var userInteraction = BWServiceLocator.Current.GetUserInteractionService();
            var name = UserPrinterNameTextBox.Text?.Trim() ?? string.Empty;
            var host = IPAddressTextBox.Text?.Trim() ?? string.Empty;
            UserPrinterNameTextBox.Text = name;
            IPAddressTextBox.Text = host;

            string error = null;
            if (name.Length == 0)
                error = Properties.Resources.AddPrinter_Form_Bad_Printer_Name_Blank;
            else if (!IsValidDisplayName(name))
                error = Properties.Resources.AddPrinter_Form_Bad_Printer_Name_Value;
            else if (name.Length > MaxDisplayNameLength)
                error = Properties.Resources.AddPrinter_Form_Bad_Printer_Name_Length;
            else if (_printerServicesWrapper.InstalledPrinters.GetDiscoveredPrinterNamesWithContext()
                     .Any(p => string.Equals(p.PrinterName, name, StringComparison.OrdinalIgnoreCase)))
                error = Properties.Resources.AddPrinter_Form_Bad_Printer_Name_Already_Exists;
            else if (host.Length == 0 || (!IPAddress.TryParse(host, out _) && Uri.CheckHostName(host) != UriHostNameType.Dns))
                error = Properties.Resources.TestConnection_Failure_Recovery_Message;
            else if (PrinterTypeComboBox.SelectedItem == null)
                error = Properties.Resources.AddPrinter_Form_Bad_Printer_Name_Value;

            if (error != null)
            {
                userInteraction?.ShowError(error);
                return;
            }

            OkClickedSuccess = ManualDeviceWatcher.AddOrUpdateManualPrinterEntry((string)PrinterTypeComboBox.SelectedItem, name, host, name);
            Dialog?.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            Dialog?.Close();
        }
    }
}
