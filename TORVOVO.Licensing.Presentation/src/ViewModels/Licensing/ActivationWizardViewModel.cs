using System;
using System.Windows.Input;
using Prism.Commands;
using TORVOVO.Licensing.Presentation.Properties;
using TORVOVO.Presentation;

namespace TORVOVO.Licensing.Presentation.ViewModels.Licensing
{
    /// <summary>
    /// The activation wizard of an application's licence (ActivationWindow): from the options page
    /// the user enters a licence, activates it online (licence id and password) or by phone (the two
    /// user codes of this computer and the activation code given for them), or evaluates. Every
    /// activation goes through the licence and its server; a refusal keeps the wizard on its page
    /// with the reason in ErrorMessage.
    /// </summary>
    public class ActivationWizardViewModel : ViewModelBase, IDialogActions
    {
        private readonly ApplicationLicenseFacade _license;
        private ActivationWizardPage _pageToShow;
        private string _errorMessage;

        public ActivationWizardViewModel(ApplicationLicenseFacade license)
        {
            _license = license ?? throw new ArgumentNullException(nameof(license));
            UserCode1 = ApplicationLicenseFacade.GenerateUserCode1();
            UserCode2 = ApplicationLicenseFacade.GenerateUserCode2();
            AuthorizationData = new AuthorizationData
            {
                LicenseeState = license.IsApplicationActivated() ? LicenseeState.Licensed
                    : license.PersonalLicense.IsNonStarted() ? LicenseeState.NotEvaluated
                    : LicenseeState.Evaluating
            };

            BackCommand = new DelegateCommand(OnBack);
            EnterLicenseCommand = new DelegateCommand(() => ShowPage(ActivationWizardPage.EnterActivationCode));
            ActivateOnlineCommand = new DelegateCommand(() => ShowPage(ActivationWizardPage.ActivateOnline));
            ActivateByPhoneCommand = new DelegateCommand(() => ShowPage(ActivationWizardPage.ActivateByPhone));
            ActivateCommand = new DelegateCommand(OnActivate);
            EvaluateCommand = new DelegateCommand(OnEvaluate);
            ExitCommand = new DelegateCommand(Close);
        }

        public EventHandler CloseAction { get; set; }

        /// <summary>Raised when the window showing this view model has closed.</summary>
        public event EventHandler Closed;

        public AuthorizationData AuthorizationData { get; }

        public ActivationWizardPage PageToShow
        {
            get => _pageToShow;
            set
            {
                _pageToShow = value;
                OnPropertyChanged(nameof(PageToShow));
            }
        }

        /// <summary>The licence id and password for online activation.</summary>
        public int? LicenseId { get; set; }

        public string Password { get; set; }

        /// <summary>The codes the user reads out for phone activation.</summary>
        public int UserCode1 { get; }

        public int UserCode2 { get; }

        /// <summary>The code the user is given on the phone.</summary>
        public int? ActivationCode { get; set; }

        /// <summary>True once the licence has been activated through this wizard.</summary>
        public bool IsActivated { get; private set; }

        /// <summary>Why the last activation or evaluation was refused; null when none was.</summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            private set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public ICommand BackCommand { get; }
        public ICommand EnterLicenseCommand { get; }
        public ICommand ActivateOnlineCommand { get; }
        public ICommand ActivateByPhoneCommand { get; }
        public ICommand ActivateCommand { get; }
        public ICommand EvaluateCommand { get; }
        public ICommand ExitCommand { get; }

        public void CloseNotify() => Closed?.Invoke(this, EventArgs.Empty);

        private void ShowPage(ActivationWizardPage page)
        {
            ErrorMessage = null;
            PageToShow = page;
        }

        private void OnBack()
        {
            // The same steps back as the single-application wizard's.
            switch (PageToShow)
            {
                case ActivationWizardPage.EnterActivationCode:
                    ShowPage(ActivationWizardPage.ActivationOptions);
                    break;
                case ActivationWizardPage.ActivateOnline:
                    ShowPage(ActivationWizardPage.EnterActivationCode);
                    break;
                case ActivationWizardPage.ActivateByPhone:
                    ShowPage(ActivationWizardPage.ActivateOnline);
                    break;
            }
        }

        private void OnActivate()
        {
            try
            {
                if (PageToShow == ActivationWizardPage.ActivateByPhone)
                {
                    if (ActivationCode == null || !_license.ActivateByPhone(UserCode1, UserCode2, ActivationCode.Value, out _))
                    {
                        ErrorMessage = Textify.GetLocalized(Resources.Licensing_ActivationWizard_InvalidActivationCode);
                        return;
                    }
                }
                else if (LicenseId == null || string.IsNullOrEmpty(Password) || !_license.ActivateOnline(LicenseId.Value, Password, out _))
                {
                    ErrorMessage = Textify.GetLocalized(Resources.Licensing_ActivationWizard_InvalidLicenseOrPassword);
                    return;
                }
            }
            catch (LicensingException ex) when (ex.Error == LicensingError.ErrorCallingWebService)
            {
                ErrorMessage = Textify.GetLocalized(Resources.Licensing_ActivationWizard_ErrorCallingWebService);
                return;
            }

            IsActivated = true;
            AuthorizationData.LicenseeState = LicenseeState.Licensed;
            NotifyColleagues(ApplicationMessages.LicenseChecked);
            Close();
        }

        private void OnEvaluate()
        {
            // An expired trial cannot be evaluated again.
            if (_license.IsTrialExpired())
            {
                ErrorMessage = Textify.GetLocalized(Resources.Licensing_ActivationWizard_EvaluationEnded);
                return;
            }

            _license.StartTrialPeriod();
            AuthorizationData.LicenseeState = LicenseeState.Evaluating;
            NotifyColleagues(ApplicationMessages.LicenseChecked);
            Close();
        }

        private void Close() => CloseAction?.Invoke(this, EventArgs.Empty);
    }
}
