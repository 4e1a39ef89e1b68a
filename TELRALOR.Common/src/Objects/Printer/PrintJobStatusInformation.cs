using Prism.Mvvm;

namespace TELRALOR.Common.Objects.Printer
{
    /// <summary>
    /// One job in a printer's queue, as the queue tab shows it.
    /// </summary>
    public class PrintJobStatusInformation : BindableBase
    {
        private string _fileToPrintName;
        private string _status;
        private int _labelQuantity;
        private string _printMode;
        private bool _isActiveJob;
        private int _queuePosition;
        private bool _isOnLastPage;
        private bool _isPrintOnDemand;

        /// <summary>
        /// Each setter goes through SetProperty, which raises PropertyChanged only when the value
        /// actually changes. The queue tab therefore refreshes only the fields that differ.
        /// </summary>
        public string FileToPrintName { get => _fileToPrintName; set => SetProperty(ref _fileToPrintName, value); }
        public string Status { get => _status; set => SetProperty(ref _status, value); }
        public int LabelQuantity { get => _labelQuantity; set => SetProperty(ref _labelQuantity, value); }
        public string PrintMode { get => _printMode; set => SetProperty(ref _printMode, value); }
        public bool IsActiveJob { get => _isActiveJob; set => SetProperty(ref _isActiveJob, value); }
        public int QueuePosition { get => _queuePosition; set => SetProperty(ref _queuePosition, value); }
        public bool IsOnLastPage { get => _isOnLastPage; set => SetProperty(ref _isOnLastPage, value); }
        public bool IsPrintOnDemand { get => _isPrintOnDemand; set => SetProperty(ref _isPrintOnDemand, value); }
    }
}
