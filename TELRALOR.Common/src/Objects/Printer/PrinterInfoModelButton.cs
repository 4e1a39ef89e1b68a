using Prism.Mvvm;

namespace TELRALOR.Common.Objects.Printer
{
    /// <summary>
    /// One printer's button in the printer list.
    /// </summary>
    public class PrinterInfoModelButton : BindableBase
    {
        private bool _isSelected;
        private string _userFriendlyPrinterName;

        public PrinterInfoModelButton(PrinterInfoModel model, string userFriendlyPrinterName)
        {
            Model = model;
            // The field is set directly, so construction raises no PropertyChanged.
            _userFriendlyPrinterName = userFriendlyPrinterName;
        }

        /// <summary>
        /// Fixed for the button's lifetime; only selection and the display name change.
        /// </summary>
        public PrinterInfoModel Model { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string UserFriendlyPrinterName
        {
            get => _userFriendlyPrinterName;
            set => SetProperty(ref _userFriendlyPrinterName, value);
        }
    }
}
