using System;
using System.IO;
using System.Windows.Input;
using Prism.Commands;
using TORVOVO.Licensing.Presentation.Properties;
using TORVOVO.Presentation;

namespace TORVOVO.Licensing.Presentation
{
    /// <summary>
    /// The licence transfer dialog of one application. A licence moves in three steps: the
    /// computer without it creates a transfer file (StartDataTransferViewModel), the licensed
    /// computer moves its licence into that file (LicenseSelectionViewModel, ExportViewModel), and
    /// the first computer takes the licence from the file (ImportViewModel). The licence's own
    /// rules decide each step.
    /// </summary>
    public class LicenseTransferDialogViewModel : ViewModelBase
    {
        private readonly AppLicense _appLicense;

        public LicenseTransferDialogViewModel(LicenseInfo license, AppLicense appLicense)
        {
            License = license;
            _appLicense = appLicense ?? throw new ArgumentNullException(nameof(appLicense));

            ExportViewModel = new TransferProgressViewModel(path => _appLicense.TransferLicenseToContainer(path),
                Textify.GetLocalized(Resources.LicenseDialog_Messages_LicenseTransfered),
                Textify.GetLocalized(Resources.ErrTransferingLicense));
            ImportViewModel = new TransferProgressViewModel(path => _appLicense.LoadLicenseFromContainer(path),
                Textify.GetLocalized(Resources.LicenseDialog_Messages_LicenseTransferringCompleted),
                Textify.GetLocalized(Resources.LicenseDialog_Messages_LicenseTransferringCompletingError));
            LicenseSelectionViewModel = new LicenseSelectionViewModel(this);
            StartDataTransferViewModel = new StartDataTransferViewModel(this);
        }

        /// <summary>The application whose licence is transferred.</summary>
        public LicenseInfo License { get; }

        /// <summary>Whether this computer holds the activated licence (and so is the one giving it away).</summary>
        public bool IsLicensed => !_appLicense.IsFreeEntry() && _appLicense.IsActivated();

        /// <summary>The screen to show; the dialog reads it when it is loaded.</summary>
        public ViewType? ViewType { get; set; }

        public LicenseSelectionViewModel LicenseSelectionViewModel { get; }

        public StartDataTransferViewModel StartDataTransferViewModel { get; }

        public TransferProgressViewModel ExportViewModel { get; }

        public TransferProgressViewModel ImportViewModel { get; }

        internal AppLicense AppLicense => _appLicense;

        internal void Transfer(TransferProgressViewModel step, string containerPath)
        {
            ViewType = Presentation.ViewType.TransferStarted;
            ViewType = step.Run(containerPath) ? Presentation.ViewType.TransferCompleted : Presentation.ViewType.Error;
        }
    }

    /// <summary>The licensed computer's step: the transfer file to move the licence into.</summary>
    public class LicenseSelectionViewModel : ViewModelBase
    {
        private readonly LicenseTransferDialogViewModel _dialog;

        public LicenseSelectionViewModel(LicenseTransferDialogViewModel dialog)
        {
            _dialog = dialog;
            TransferCommand = new DelegateCommand(() => _dialog.Transfer(_dialog.ExportViewModel, ContainerPath));
        }

        public LicenseInfo License => _dialog.License;

        public string ContainerPath { get; set; }

        public TransferProgressViewModel ExportViewModel => _dialog.ExportViewModel;

        public ICommand TransferCommand { get; }
    }

    /// <summary>
    /// The steps of the computer without the licence: create the transfer file (StartCommand), and,
    /// once the licensed computer has filled it, take the licence from it (CompleteCommand).
    /// </summary>
    public class StartDataTransferViewModel : ViewModelBase
    {
        private readonly LicenseTransferDialogViewModel _dialog;
        private string _message;

        public StartDataTransferViewModel(LicenseTransferDialogViewModel dialog)
        {
            _dialog = dialog;
            StartCommand = new DelegateCommand(OnStart);
            CompleteCommand = new DelegateCommand(() => _dialog.Transfer(_dialog.ImportViewModel, ContainerPath));
        }

        public string ContainerPath { get; set; }

        public string Message
        {
            get => _message;
            private set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        public TransferProgressViewModel ImportViewModel => _dialog.ImportViewModel;

        public ICommand StartCommand { get; }

        public ICommand CompleteCommand { get; }

        private void OnStart()
        {
            try
            {
                if (string.IsNullOrEmpty(ContainerPath))
                    throw new LicensingException { Error = LicensingError.InvalidTransferFile };

                _dialog.AppLicense.CreateTransferContainer(ContainerPath);
                Message = Textify.GetLocalized(Resources.LicenseDialog_TransferInstructions);
            }
            catch (Exception ex) when (ex is LicensingException || ex is IOException || ex is UnauthorizedAccessException)
            {
                Message = Textify.GetLocalized(Resources.ErrTransferingLicense);
                _dialog.ViewType = ViewType.Error;
            }
        }
    }
}
