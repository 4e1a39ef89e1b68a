using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Threading;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.Printer;

namespace TELRALOR.Common.Interfaces.UI
{
   /// <summary>
   /// Printer buttons shown while printers load.
   /// </summary>
   public interface IPrinterList : INotifyPropertyChanged, IWaiting
   {
      #region Properties

      public ObservableCollection<PrinterInfoModelButton> PrinterInfoModelButtonCollection { get; set; }
      public bool ArePrintersAvailable { get; set; }
      /// <summary>
      /// How long the waiting dialog shows before the no-printers dialog; 0 means unset.
      /// </summary>
      public int WaitTimeInMilliseconds { get; set; }

      #endregion Properties

      /// <summary>
      /// Called when printers did not load in time.
      /// </summary>
      void HandlePrintersLoadingTimeOut();

      /// <summary>
      /// Looks for printers again (the no-printers dialog's Retry).
      /// </summary>
      void ReloadPrinters();
   }
}
