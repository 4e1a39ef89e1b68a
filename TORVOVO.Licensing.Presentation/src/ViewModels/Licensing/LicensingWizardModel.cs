namespace TORVOVO.Licensing.Presentation.ViewModels.Licensing
{
    /// <summary>The pages of the activation wizard.</summary>
    public enum ActivationWizardPage
    {
        ActivationOptions,
        EnterActivationCode,
        ActivateOnline,
        ActivateByPhone
    }

    /// <summary>The pages of the single-application activation wizard.</summary>
    public enum SingleAppActivationWizardPage
    {
        ActivationOptions,
        EnterActivationCode,
        ActivateOnline,
        ActivateByPhone,
        AddonsForActivation
    }

    /// <summary>How far the user has come with the product: never evaluated, evaluating, licensed.</summary>
    public enum LicenseeState
    {
        NotEvaluated,
        Evaluating,
        Licensed
    }

    /// <summary>The user's answers collected by the activation wizard.</summary>
    public class AuthorizationData
    {
        public LicenseeState LicenseeState { get; set; }
    }

    /// <summary>How often the licence reminder was shown and whether it is still wanted.</summary>
    public class LicenseStatisticsInfo
    {
        public int DemoExpireWindowWasShow { get; set; }

        public bool IsDemoRegWindowEnabled { get; set; } = true;
    }

    /// <summary>The licence dialogs' access to the shell's licence handling.</summary>
    public interface ILicenseManager
    {
        LicenseStatisticsInfo LicenseStatisticsInfo { get; }

        /// <summary>Records when the licence reminder was opened.</summary>
        void StartTime();

        void WriteLicenseStatisticKey();

        void ShowActivationWizardDialog(bool isModal, ActivationWizardPage page);
    }

    public partial class SingleAppActivationWizardViewModel
    {
        private SingleAppActivationWizardPage _pageToShow;

        public SingleAppActivationWizardPage PageToShow
        {
            get => _pageToShow;
            set
            {
                _pageToShow = value;
                OnPropertyChanged(nameof(PageToShow));
            }
        }

        public AuthorizationData AuthorizationData { get; } = new AuthorizationData();
    }
}
