/*
 * Hosts the body of the advanced settings dialog and binds it to a BPAdvancedSettingsViewModel. It
 * shows the sub-page that matches the view model's AdvancedSettingsType, and reports Cancel or
 * Save to the host through the Closed event of ICloseableDialogContent. Validation errors that
 * bubble up from bound fields are counted, and the save button is enabled only while there are
 * none. On save, a label-size warning may come first, and the dialog closes as completed only when
 * the view model's GetIsValid passes. Printer picks in a nested SelectPrinterControl go into the
 * view model as a new PrinterSelectionStatus, which can in turn change the page shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Common;
using TORVOVO.Common.Components;
using TORVOVO.Presentation;
using TORVOVO.Core;
using PrintEngine.Common;
using PrintEngine.LabelEditor;

namespace TORVOVO.BatchPrint.App
{
    public partial class BPAdvancedSettingsUserControl : UserControl, ICloseableDialogContent
    {
        /// <summary>
        /// Taken from the service locator once; only the save path uses it, to show the label-size
        /// warning.
        /// </summary>
        private readonly MessageService _messageService;

        /// <summary>
        /// Raised with IsCompleted false by Cancel and with IsCompleted true by a save that passes
        /// validation; when nothing is subscribed, neither button closes anything.
        /// </summary>
        public event System.EventHandler<CloseableDialogContentEventArgs> Closed;

        /// <summary>
        /// Errors currently reported by bindings inside this control. The save button is enabled
        /// only while this list is empty.
        /// </summary>
        private List<ValidationError> _validationErrors = new List<ValidationError>();

        public BPAdvancedSettingsUserControl(BPAdvancedSettingsViewModel advancedSettingsViewModel)
        {
            _messageService = BWServiceLocator.Current.GetMessageService();

            DataContext = advancedSettingsViewModel;

            // mainContent exists only once InitializeComponent has run, so the first page can only
            // be shown after this call.
            InitializeComponent();

            // The page of the printer kind and part, as SetView picks it, and again whenever another
            // printer changes it; a printer picked in the list becomes the view model's selection.
            ShowAdvancedSettingsType(advancedSettingsViewModel.AdvancedSettingsType);
            // Only changes to AdvancedSettingsType rebuild the page; every other property change
            // from the view model is ignored here.
            advancedSettingsViewModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "AdvancedSettingsType") ShowAdvancedSettingsType(advancedSettingsViewModel.AdvancedSettingsType);
            };
            // A routed handler catches SelectedPrinterStateChangedEvent from any
            // SelectPrinterControl inside this control. Its args are cast to
            // PrinterStateChangedEventArgs, and the status is tagged EditStateOfCurrentLoadedJob.
            AddHandler(SelectPrinterControl.SelectedPrinterStateChangedEvent, new RoutedEventHandler((s, e) =>
                advancedSettingsViewModel.PrinterSelectionStatus = new PrinterSelectionStatus(((PrinterStateChangedEventArgs)e).Printer, StateChangeAction.EditStateOfCurrentLoadedJob)));
        }

        /// <summary>
        /// Each call creates a new page instance, so nothing entered on the old page carries over.
        /// The page gets no DataContext here and takes the one inherited through mainContent. A
        /// value outside the six cases leaves the current page in place.
        /// </summary>
        private void ShowAdvancedSettingsType(AdvancedSettingsType advancedSettingsType)
        {
            switch (advancedSettingsType)
            {
                case AdvancedSettingsType.DirectDieCutFullColor: mainContent.Content = new BPDirectDieCutFullColorUserControl(); break;
                case AdvancedSettingsType.DirectDieCutSpotAndMonoColor: mainContent.Content = new BPDirectDieCutSpotAndMonoColorUserControl(); break;
                case AdvancedSettingsType.DirectContinuousFullColor: mainContent.Content = new BPDirectContinuousFullColorUserControl(); break;
                case AdvancedSettingsType.DirectContinuousSpotAndMonoColor: mainContent.Content = new BPDirectContinuousSpotAndMonoColorUserControl(); break;
                case AdvancedSettingsType.DriverDieCut: mainContent.Content = new BPDriverDieCutUserControl(); break;
                case AdvancedSettingsType.DriverContinuous: mainContent.Content = new BPDriverContinuousUserControl(); break;
            }
        }

        /// <summary>
        /// Added errors are appended and any other action removes the error. For example, two
        /// errors added and one removed leave a count of 1, so save stays disabled. Marking the
        /// event handled stops it from bubbling further up.
        /// </summary>
        private void OnValidationErrorsEventHandler(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
            {
                _validationErrors.Add(e.Error);
            }
            else
            {
                _validationErrors.Remove(e.Error);
            }

            SaveSettingsButton.IsEnabled = (_validationErrors.Count == 0);
            e.Handled = true;
        }

        /// <summary>
        /// Closes without completing; the settings are not checked and nothing is saved here.
        /// </summary>
        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            if (Closed != null)
            {
                Closed(this, new CloseableDialogContentEventArgs { IsCompleted = false }); 
            }
        }

        private void OnSaveClick(object sender, RoutedEventArgs e)
        {
            // Warn about the cut at the end of the label when the label is too small.
            var model = this.DataContext as BPAdvancedSettingsViewModel;
            // The warning appears only when the model flags the label as too small for the
            // end-of-job cut and a cut option other than None is chosen.
            if (model != null && model.Model.IsCutAtEndOfJobSinceLabelTooSmall 
                && model.Model.PrintOptions.EndOfJobCutOption != EndOfJobCutOption.None)
            {
                // With no environment singleton the unit string is empty.
                string unitOfMeasure = ApplicationBase.EnvironmentForSingleton != null
                    ? ApplicationBase.EnvironmentForSingleton.UnitOfMeasure
                    : string.Empty;
                RulerUnit unit = RulerUnit.US;
                Enum.TryParse(unitOfMeasure, out unit);
                // 0.40 in × 25.4 = 10.16 mm, so both branches state the same label height, each in
                // the unit the user sees.
                double labelHeightSize = unit == RulerUnit.US ? 0.40 : 10.16;
                string unitOfMeasureLabel = unit == RulerUnit.US
                    ? TORVOVO.Common.Components.Properties.Resources.UnitsIndicationLabel_InchesShortForm
                    : TORVOVO.Common.Components.Properties.Resources.UnitsIndicationLabel_MillimetersShortForm;                    
                // The resource format string receives the height and the short unit label as its
                // two arguments.
                string labelSizeWarningMessage = string.Format(TORVOVO.Common.Components.Properties.Resources.PrintCopiesControl_CutAtEndOfLabelErrorMessageForI7500, labelHeightSize, unitOfMeasureLabel);
                var result = _messageService.ShowMessageBoxWithCustomOKButton(null,
                    labelSizeWarningMessage,
                    TORVOVO.Common.Components.Properties.Resources.AdvancedSettings_Label_Size_Too_Small_Title,
                    TORVOVO.Common.Components.Properties.Resources.AdvancedSettings_Proceed_Anyway_Button,
                    MessageBoxImage.Exclamation);
                // Only a false result cancels the save and leaves the dialog open; any other
                // result goes on to validation.
                if(result == false)
                {
                    return;
                }
            }

            // GetIsValid is virtual, so this call runs the BPAdvancedSettingsViewModel override,
            // which checks only the print-to-file path. When it fails, the dialog simply stays
            // open.
            if (Closed != null && ((TORVOVO.Common.Components.ViewModelBase)(this.DataContext as BPAdvancedSettingsViewModel)).GetIsValid())
            {
                Closed(this, new CloseableDialogContentEventArgs { IsCompleted = true });
            }
        }
    }
}
