/*
 * Code-behind that keeps the ribbon, supply and battery status sub-controls in step with the check
 * models of the PrinterInfoViewModel set as its DataContext. When the DataContext becomes such a
 * view model, it subscribes to those three checks' PropertyChanged. Each relevant change then
 * assigns the matching sub-control's DataContext again, which makes its bindings read the computed
 * check properties once more.
 */
using TORVOVO.Common;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TORVOVO.Common.Components
{
    public partial class PrinterInfoChecksControl : UserControl
    {
        // - - - - - CONSTRUCTORS - - - - -

        public PrinterInfoChecksControl()
        {
            InitializeComponent();
        }


        // - - - - - EVENTS IMPLEMENTATION - - - - -

        /// <summary>
        /// Detect checks change and save them in cache
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            PrinterInfoViewModel viewModel = this.DataContext as PrinterInfoViewModel;
            if (viewModel == null)
                return;

            // The wireless check is not subscribed, so its changes do not trigger a refresh here.
            viewModel.Model.RibbonCheck.PropertyChanged += Model_PropertyChanged;
            viewModel.Model.SupplyCheck.PropertyChanged += Model_PropertyChanged;
            viewModel.Model.BatteryCheck.PropertyChanged += Model_PropertyChanged;
        }

        /// <summary>
        /// Handle data change in checks and update UI
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PrinterInfoViewModel viewModel = this.DataContext as PrinterInfoViewModel;
            if (viewModel == null)
                return;

            if (e.PropertyName == "DeviceName" || e.PropertyName == "Value")
            {
                // Setting null before the same object forces a real DataContext change; assigning
                // the identical instance alone would not rerun the bindings, and computed values
                // such as ValueRepresent raise no notification of their own.
                RibbonStatusCtrl.DataContext = null;
                RibbonStatusCtrl.DataContext = viewModel.Model.RibbonCheck;

                SupplyStatusCtrl.DataContext = null;
                SupplyStatusCtrl.DataContext = viewModel.Model.SupplyCheck;

                BatteryStatusCtrl.DataContext = null;
                BatteryStatusCtrl.DataContext = viewModel.Model.BatteryCheck;
            }
            else if (e.PropertyName == "PartDimensions")
            {
                // A PartDimensions change refreshes only the supply sub-control.
                SupplyStatusCtrl.DataContext = null;
                SupplyStatusCtrl.DataContext = viewModel.Model.SupplyCheck;
            }
            else if (e.PropertyName == "Type")
            {
                // A Type change refreshes only the battery sub-control.
                BatteryStatusCtrl.DataContext = null;
                BatteryStatusCtrl.DataContext = viewModel.Model.BatteryCheck;
            }
        }
    }
}
