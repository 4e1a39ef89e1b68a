/*
 * Shows a button that opens printer information for the printer held in its view model, and
 * reports these opens to an analytics service when one is available. A click runs a relay command.
 * For printers the helper recognizes by printer name or driver name, the command starts an
 * external utility. For any other printer, it shows a modal dialog that is bound to this control's
 * own view model instance. The location setting chooses the analytics event text and is copied
 * onto the view model before the dialog opens. IsShowButton and ViewModel notify listeners only
 * when their values actually change.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using TORVOVO.Common.Components.Commands;
using TORVOVO.Core;
using TORVOVO.Core.Application;

namespace TORVOVO.Common.Components
{
    /// <summary>The printer info button control.</summary>
    /// <seealso cref="T:System.Windows.Controls.UserControl"/>
    /// <seealso cref="T:System.ComponentModel.INotifyPropertyChanged"/>
    public partial class PrinterInfoButtonControl : UserControl, INotifyPropertyChanged
    {
        readonly IAnalyticsService _analyticsService;
        private PrinterInfoViewModel _viewModel;

        private bool isShowButton = true;

        /// <summary>Initializes a new instance of the <see cref="PrinterInfoButtonControl"/> class.</summary>
        public PrinterInfoButtonControl()
        {
            InitializeComponent();
            PrinterInfoButton.Command = new RelayCommand(obj => OnOpenPrinterInfoDialog());

            // The assignment goes through the property, so PropertyChanged is raised. Model starts
            // non-null, which the click handler relies on when it reads Model's names.
            ViewModel = new PrinterInfoViewModel { Model = new PrinterInfoModel() };

            PrinterInfoButton.Command = new RelayCommand(obj => OnOpenPrinterInfoDialog());

            // The service may be null, so every tracking call below checks for null first.
            _analyticsService = BWServiceLocator.Current.GetAnalyticsService();
        }
        private void OnOpenPrinterInfoDialog()
        {
            // If either the printer name or the driver name matches, this branch always returns,
            // so the dialog below is never shown for such a printer, even when the utility is not
            // installed.
            if (SyranexPrintUtilityHelper.IsSyranexPrintUtilityPrinter(ViewModel.Model.PrinterName) || SyranexPrintUtilityHelper.IsSyranexPrintUtilityPrinter(ViewModel.Model.PrinterDriverName))
            {
                var telralorInstallationPathResult = SyranexPrintUtilityHelper.IsSyranexPrintUtilityInstalled();
                // Item1 tells whether the utility is installed; Item2 holds the path used to
                // launch it.
                var isTelralorInstalled = telralorInstallationPathResult.Item1;
                var telralorInstallationPath = telralorInstallationPathResult.Item2;

                if (isTelralorInstalled == true)
                {
                    Process.Start(telralorInstallationPath, "/FromVELMENIX");

                    if (_analyticsService != null)
                    {
                        // Maps the location to a label: Editor gives "From editor", PrintPage
                        // gives "From Print page", and any other value gives "From unknown".
                        var prevPage = AnalyticsControlLocation == PrinterInfoButtonControlLocation.Editor ? "From editor" :
                               AnalyticsControlLocation == PrinterInfoButtonControlLocation.PrintPage ? "From Print page" : "From unknown";

                        _analyticsService.TrackEvent("TELRALOR dialog launched", prevPage);
                    }
                }

                return;
            }


            var printerInfoDialogControl = new ModalDialog<PrinterInfoDialogControl>();
            // Set before the dialog opens, so the dialog content, which shares this view model,
            // can read where it was opened from.
            ViewModel.AnalyticsLocation = AnalyticsControlLocation;
            // Falls back to PrinterName when DisplayPrinterName is null, empty or whitespace.
            printerInfoDialogControl.Title = string.IsNullOrWhiteSpace(ViewModel.Model.DisplayPrinterName) ? ViewModel.Model.PrinterName : ViewModel.Model.DisplayPrinterName;
            printerInfoDialogControl.DialogContent.ViewModel = ViewModel;
            // The view model is reused on every open, so the flag is reset here first. Otherwise a
            // previous M511 printer would leave the queue tab hidden.
            ViewModel.QueueTabVisible = true;

            // This is a case-sensitive substring match. A null PrinterName skips the check and
            // leaves the tab visible.
            if (ViewModel.Model.PrinterName != null && ViewModel.Model.PrinterName.Contains("M511"))
            {
                ViewModel.QueueTabVisible = false;
            }

            // An event is tracked only when analytics is enabled and the location is Editor or
            // PrintPage. Any other location shows the dialog without tracking.
            if(_analyticsService != null && _analyticsService.IsAnalyticsEnabled && AnalyticsControlLocation == PrinterInfoButtonControlLocation.Editor)
            {
                _analyticsService.TrackEvent("Editor page. AEPP status shown",String.Format("Printer: {0}   Screen: {1}", ViewModel.Model.PrinterName, AnalyticsControlLocation));
            }
            else if (_analyticsService != null && _analyticsService.IsAnalyticsEnabled && AnalyticsControlLocation == PrinterInfoButtonControlLocation.PrintPage)
            {
                _analyticsService.TrackEvent("Print page. AEPP status shown", String.Format("Printer: {0}   Screen: {1}", ViewModel.Model.PrinterName, AnalyticsControlLocation));
            }
            // Blocks until the dialog closes. Changes made in the dialog land on the shared
            // ViewModel.
            printerInfoDialogControl.ShowDialog();
        }

        /// <summary>Gets or sets the flag to control button visibility.</summary>
        public bool IsShowButton
        {
            get
            {
                return isShowButton;
            }

            set
            {
                // Skipping equal values avoids raising PropertyChanged for no change.
                if (isShowButton == value)
                {
                    return;
                }

                isShowButton = value;
                // CallerMemberName fills in "IsShowButton" as the property name.
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the screen where the info buttion control is located
        /// </summary>
        public PrinterInfoButtonControlLocation AnalyticsControlLocation{ get; set; }
       
        /// <summary>Gets or sets the view models.</summary>
        public PrinterInfoViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                // The static Equals is null-safe and uses the view model's own equality.
                if (Equals(value, _viewModel))
                {
                    return;
                }

                _viewModel = value;
                // The lambda overload resolves the name "ViewModel" from the expression.
                RaisePropertyChanged(() => ViewModel);
            }
        }

        #region Raise Property Changed Member

        /// <summary>
        ///     Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raises the property changed.</summary>
        /// <param name="propertyName">The property name.</param>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event is null, and raising it does nothing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>Raise property changed using lamda expressions.</summary>
        /// <param name="propertyExpression">Lambda expression.</param>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // Prism reads the member name from the lambda body, so renaming the property keeps the
            // notification correct.
            var propertyName = Prism.Mvvm.PropertySupport.ExtractPropertyName(propertyExpression);
            RaisePropertyChanged(propertyName);
        }
        #endregion
    }
}
