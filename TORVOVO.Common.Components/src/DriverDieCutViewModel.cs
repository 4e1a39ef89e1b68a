/*
 * View model for die-cut parts printed through a Windows driver, exposing one command that opens
 * the driver's printer-properties dialog. The command can always execute and calls
 * EditPrintProperties, which finds the print queue whose full name matches Model.PrinterName
 * ignoring case, refreshes it and hands it to StandardWinDialogsService. If no queue matches,
 * nothing happens; exceptions from refreshing the queue or showing the dialog are caught and
 * ignored.
 */
using System;
using System.Linq;
using System.Printing;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using TORVOVO.Core.IOC;

namespace TORVOVO.Common.Components
{
    public class DriverDieCutViewModel : AdvancedSettingsViewModel
    {
        #region Constructor

        public DriverDieCutViewModel(AdvancedSettingsModel model)
            : base(model)
        {
            EditPrinterPropertiesCommand = new RelayCommand(ExecutedEditPrinterPropertiesCommand, CanExecuteEditPrinterPropertiesCommand);
        }

        #endregion

        #region IAdvancedSettingsViewModel implementation

        #region Commands

        #region EditPrinterPropertiesCommand

        public RelayCommand EditPrinterPropertiesCommand { get; set; }

        #endregion

        #endregion

        #endregion

        private void EditPrintProperties()
        {
            var printServer = new LocalPrintServer();
            // Both local and connected queues are enumerated, so a printer connection added on
            // this machine can match as well as a locally installed one.
            var enumerationFlags = new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections };

            var printQueue = printServer.GetPrintQueues(enumerationFlags).FirstOrDefault(
                q => string.Compare(Model.PrinterName, q.FullName, StringComparison.OrdinalIgnoreCase) == 0);

            if (printQueue == null)
            {
                return;
            }
            try
            {
                printQueue.Refresh();
                var standardWinDialogsService = BWServiceLocator.Current.GetInstance<StandardWinDialogsService>();
                standardWinDialogsService.ShowPrinterPropertiesModal(printQueue, Model.PrinterName);
            }
            catch (Exception)
            {
            }
        }

        #region private commands implementation

        /// <summary>
        /// Execute EditPrinterPropertiesCommand
        /// </summary>
        /// <param name="par">input parameter</param>
        private void ExecutedEditPrinterPropertiesCommand(object par)
        {
            EditPrintProperties();
        }

        /// <summary>
        /// Execute CanExecuteEditPrinterPropertiesCommand
        /// </summary>
        /// <param name="par">input parameter</param>
        private bool CanExecuteEditPrinterPropertiesCommand(object par)
        {
            return true;
        }

        #endregion
    }
}
