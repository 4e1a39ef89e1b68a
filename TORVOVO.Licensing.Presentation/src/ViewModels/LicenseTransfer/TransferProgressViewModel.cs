using System;
using System.IO;
using TORVOVO.Presentation;

namespace TORVOVO.Licensing.Presentation
{
    /// <summary>
    /// One step of a licence transfer that works on a transfer file: moving this computer's
    /// licence into it (export) or taking the licence from it (import). Its state and message are
    /// what TransferDataPage shows.
    /// </summary>
    public class TransferProgressViewModel : ViewModelBase
    {
        private readonly Action<string> _transfer;
        private readonly string _completedMessage;
        private readonly string _errorMessage;
        private TransferState _transferState;
        private string _message;

        public TransferProgressViewModel(Action<string> transfer, string completedMessage, string errorMessage)
        {
            _transfer = transfer ?? throw new ArgumentNullException(nameof(transfer));
            _completedMessage = completedMessage;
            _errorMessage = errorMessage;
        }

        public TransferState TransferState
        {
            get => _transferState;
            private set
            {
                _transferState = value;
                OnPropertyChanged(nameof(TransferState));
            }
        }

        public string Message
        {
            get => _message;
            private set
            {
                _message = value;
                OnPropertyChanged(nameof(Message));
            }
        }

        /// <summary>Runs the step on the transfer file; false (state Failed, with the reason in Message) when it is refused.</summary>
        public bool Run(string containerPath)
        {
            TransferState = TransferState.Started;
            Message = null;
            try
            {
                if (string.IsNullOrEmpty(containerPath))
                    throw new LicensingException { Error = LicensingError.InvalidTransferFile };

                _transfer(containerPath);
            }
            catch (Exception ex) when (ex is LicensingException || ex is IOException || ex is UnauthorizedAccessException)
            {
                Message = (ex as LicensingException)?.Error == LicensingError.InvalidTransferFile
                    ? Textify.GetLocalized(Properties.Resources.Licensing_InvalidTransferFile)
                    : _errorMessage;
                TransferState = TransferState.Failed;
                return false;
            }

            Message = _completedMessage;
            TransferState = TransferState.Completed;
            return true;
        }
    }
}
