using Prism.Mvvm;

namespace TELRALOR.Common.Objects.Printer
{
    /// <summary>
    /// What the printer list shows of one printer.
    /// </summary>
    public class PrinterInfoModel : BindableBase
    {
        private string _printerName;

        public string PrinterName
        {
            get => _printerName;
            set => SetProperty(ref _printerName, value);
        }
    }
}
