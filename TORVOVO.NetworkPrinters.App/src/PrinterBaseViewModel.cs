/*
 * Abstract base view model for a dialog that shows printers, keeping its list in step with a
 * shared PrinterServicesWrapper. The constructor resolves analytics and user-interaction services
 * from the service locator, subscribes to the wrapper's PrinterListChanged event, asks the wrapper
 * to refresh, and then binds the rename, refresh and edit commands. Each list change reads the
 * discovered printer names with their contexts inside a wait state and hands them to the
 * subclass's UpdatePrinterList. The delete, update-printer, update-YB-file and status-check
 * commands are not assigned in this class and stay null until their setters are called. Subclasses
 * can detach and reattach the list-change handler.
 */
using TORVOVO.Common.Components;
using TORVOVO.Common.Components.Commands;
using PrintEngine.Common.Framework;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;
using PrintEngine.PrinterServices;
using TORVOVO.Presentation;
using Prism.Mvvm;
using System.Collections.ObjectModel;
using System.Windows.Input;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using System.Collections.Generic;
using System.Linq;
using TORVOVO.Common;

namespace TORVOVO.NetworkPrinters.App
{
    public abstract class PrinterBaseViewModel : BindableBase, IModalDialogContent
    {
        #region Fields

        /// <summary>
        /// The collection the view binds to; its setter raises change notification only when a
        /// different instance is assigned.
        /// </summary>
        private ObservableCollection<PrinterInfoModel> _printerInfoCollection;
        private ICommand _refreshCommand;
        private ICommand _deleteCommand;
        private ICommand _renameCommand;
        private ICommand _editCommand;
        /// <summary>
        /// Backs the UpdatePrinterCommand property, despite the field name.
        /// </summary>
        private ICommand _updateFirmwareCommand;
        private ICommand _updateYbFileCommand;
        private ICommand _statusCheckCommand;

        #endregion

        #region Properties

        public ObservableCollection<PrinterInfoModel> PrinterInfoCollection
        {
            get => _printerInfoCollection;

            set
            {
                // A reference-equality check, so assigning the same collection again raises no
                // PropertyChanged.
                if (_printerInfoCollection == value)
                {
                    return;
                }

                _printerInfoCollection = value;
                RaisePropertyChanged(nameof(PrinterInfoCollection));
            }
        }

        protected PrinterServicesWrapper PrinterServicesWrapper { get; }

        protected IUserInteractionService UserInteraction { get; }

        protected IAnalyticsService AnalyticsService { get; }

        protected List<string> SupportedPrinterNames { get; }

        protected PrinterInfoModel PrinterBeingRenamed { get; set; }

        public ICommand RefreshCommand
        {
            get => _refreshCommand;

            set
            {
                if (value == _refreshCommand)
                {
                    return;
                }

                _refreshCommand = value;
                RaisePropertyChanged(nameof(RefreshCommand));
            }
        }

        public ICommand DeleteCommand
        {
            get => _deleteCommand;

            set
            {
                if (value == _deleteCommand)
                {
                    return;
                }

                _deleteCommand = value;
                RaisePropertyChanged(nameof(DeleteCommand));
            }
        }

        public ICommand RenameCommand
        {
            get => _renameCommand;

            set
            {
                if (value == _renameCommand)
                {
                    return;
                }

                _renameCommand = value;
                RaisePropertyChanged(nameof(RenameCommand));
            }
        }

        public ICommand EditCommand
        {
            get => _editCommand;

            set
            {
                if (value == _editCommand)
                {
                    return;
                }

                _editCommand = value;
                RaisePropertyChanged(nameof(EditCommand));
            }
        }

        public ICommand UpdatePrinterCommand
        {
            get => _updateFirmwareCommand;

            set
            {
                if (value == _updateFirmwareCommand)
                {
                    return;
                }

                _updateFirmwareCommand = value;
                RaisePropertyChanged(nameof(UpdatePrinterCommand));
            }
        }

        public ICommand UpdateYbFileCommand
        {
            get => _updateYbFileCommand;

            set
            {
                if (value == _updateYbFileCommand)
                {
                    return;
                }

                _updateYbFileCommand = value;
                RaisePropertyChanged(nameof(UpdateYbFileCommand));
            }
        }

        public ICommand StatusCheckCommand
        {
            get => _statusCheckCommand;

            set
            {
                if (value == _statusCheckCommand)
                {
                    return;
                }

                _statusCheckCommand = value;
                RaisePropertyChanged(nameof(StatusCheckCommand));
            }
        }

        public TORVOVO.Presentation.IModalDialog Dialog { get; set; }

        #endregion

        #region Constructor

        protected PrinterBaseViewModel(
            PrinterServicesWrapper printerServicesWrapper,
            bool showOfflineMetadataPrinters = false)
        {
            // Service Locator
            AnalyticsService = BWServiceLocator.Current.GetAnalyticsService();

            UserInteraction = BWServiceLocator.Current.GetUserInteractionService();

            SupportedPrinterNames = FilteringPrinters.GetSupportedPrinterNames();

            PrinterServicesWrapper = printerServicesWrapper;
            // Subscribing before the refresh means that, if the refresh raises PrinterListChanged
            // straight away, OnPrinterListChanged runs and calls the derived UpdatePrinterList
            // before the derived constructor body has run.
            PrinterServicesWrapper.PrinterListChanged += OnPrinterListChanged;

            BWServiceLocator.Current.GetLogger<PrinterBaseViewModel>().Info("Refreshing printer services wrapper");
            // Passes through the constructor's showOfflineMetadataPrinters flag, which defaults to
            // false.
            PrinterServicesWrapper.RefreshPrinterServicesWrapper(PrinterConnections.Direct, RefreshInstalledPrintersMode.OnlyIfSettingsChanged, showOfflineMetadataPrinters);

            // The commands are created after the refresh, so each assignment raises
            // PropertyChanged for a view that may already be bound.
            RenameCommand = new RelayCommand(obj => RenamePrinter(obj));

            RefreshCommand = new RelayCommand(obj => RefreshPrinters(obj));

            EditCommand = new RelayCommand(obj => EditPrinterName(obj));
        }

        #endregion

        #region Methods

        /// <summary>
        /// After this call, list changes no longer reach UpdatePrinterList until
        /// SubscribeToPrinterListChanged is called again.
        /// </summary>
        internal void UnSubscribeFromPrinterListChanged()
        {
            PrinterServicesWrapper.PrinterListChanged -= OnPrinterListChanged;
        }

        internal void SubscribeToPrinterListChanged()
        {
            // To ensure this is subscribed only once - even if the subscribe method
            // is called more than once somehow
            PrinterServicesWrapper.PrinterListChanged -= OnPrinterListChanged;
            PrinterServicesWrapper.PrinterListChanged += OnPrinterListChanged;
        }

        protected void OnPrinterListChanged(object sender, PrinterChangedEventArgs e)
        {
            // The using block disposes the wait state even if reading the printers or
            // UpdatePrinterList throws.
            using (var waitStateManager = WaitStateManager.StartWaitState())
            {
                var printerNamesWithContexts = PrinterServicesWrapper.InstalledPrinters.GetDiscoveredPrinterNamesWithContext();

                // ToList copies the sequence, so the subclass gets a list it can enumerate more
                // than once.
                UpdatePrinterList(printerNamesWithContexts.ToList());
            }
        }

        /// <summary>
        /// Receives the current discovered printers on every list change; the derived class decides
        /// how they map onto PrinterInfoCollection.
        /// </summary>
        protected abstract void UpdatePrinterList(List<PrinterNameWithContext> printerNamesWithContexts);

        private void EditPrinterName(object renamedPrinterObject)
        {
            // Any parameter that is not a PrinterInfoModel, including null, is ignored and leaves
            // PrinterBeingRenamed unchanged.
            if (!(renamedPrinterObject is PrinterInfoModel renamedPrinter))
                return;

            // Builds a new instance from the selected printer's values, so PrinterBeingRenamed is
            // a different object from the item in the collection. The last four constructor
            // arguments are fixed literals and are not copied from the source.
            PrinterBeingRenamed = new PrinterInfoModel(
                    renamedPrinter.PrinterName,
                    renamedPrinter.DriverName,
                    renamedPrinter.PrinterDisplayName,
                    renamedPrinter.HostNameOrIpAddress,
                    renamedPrinter.ImageData,
                    renamedPrinter.IsManual,
                    renamedPrinter.SerialNumber,
                    renamedPrinter.IsDirectPrinter,
                    false,
                    null,
                    true,
                    false
                    );
        }

        /// <summary>
        /// Bound to RenameCommand and receives the command parameter unchanged, so implementations
        /// must check its type themselves.
        /// </summary>
        protected abstract void RenamePrinter(object renamedPrinterObject);

        /// <summary>
        /// Bound to RefreshCommand with the raw command parameter; it is separate from the wrapper
        /// refresh that the constructor starts.
        /// </summary>
        protected abstract void RefreshPrinters(object obj);
        #endregion
    }
}
