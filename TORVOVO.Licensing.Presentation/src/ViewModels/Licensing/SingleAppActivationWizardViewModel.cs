using System;
using System.Windows.Input;
using TORVOVO.Licensing.Presentation.Events;
using TORVOVO.Presentation;
using Prism.Commands;
using Prism.Events;

namespace TORVOVO.Licensing.Presentation.ViewModels.Licensing
{
    public partial class SingleAppActivationWizardViewModel : ViewModelBase, IDialogActions
    {
	    #region Constructors

        /// <summary>
        /// Constructor of SingleAppActivationWizardViewModel
        /// </summary>
        public SingleAppActivationWizardViewModel()
	    {
			BackCommand = new DelegateCommand( OnBack );
			NextCommand = new DelegateCommand( OnNext );
			ExitCommand = new DelegateCommand( OnExit );
			ActivateCommand = new DelegateCommand( OnActivate );
			ActivateOnlineCommand = new DelegateCommand( OnActivateOnline );
			// Purchase uses TerminationDelegateCommand, unlike the other commands.
			PurchaseCommand = new TerminationDelegateCommand( OnPurchase );
			EnterLicenseCommand = new DelegateCommand( OnEnterLicense );
			EvaluateCommand = new DelegateCommand<bool?>( OnEvaluate );
			HideDemoRegistrationCommand = new DelegateCommand( OnHide );
		}

		#endregion

		#region Command Properties

	    public EventHandler CloseAction { get; set; }

        /// <summary>
		/// Gets the back command.
		/// </summary>
		public ICommand BackCommand { get; private set; }

		/// <summary>
		/// Gets the next step command.
		/// </summary>
		public ICommand NextCommand { get; private set; }

		/// <summary>
		/// Gets the exit command.
		/// </summary>
		public ICommand ExitCommand { get; private set; }

		/// <summary>
		/// Gets the enter License command.
		/// </summary>
		public ICommand EnterLicenseCommand { get; private set; }

		/// <summary>
		/// Gets the purchase command.
		/// </summary>
		public ICommand PurchaseCommand { get; private set; }

		/// <summary>
		/// Gets the activate command.
		/// </summary>
		public ICommand ActivateCommand { get; private set; }

		/// <summary>
		/// Gets the activate online command.
		/// </summary>
		public ICommand ActivateOnlineCommand { get; private set; }

		/// <summary>
		/// Gets evaluate command.
		/// </summary>
		public ICommand EvaluateCommand { get; private set; }

        /// <summary>
		/// Gets the command that hides the demo registration notification.
		/// </summary>
		public ICommand HideDemoRegistrationCommand { get; private set; }

		#endregion

        #region Command Handlers

        /// <summary>
        ///     Called when exit happens.
        /// </summary>
        private void OnExit()
        {
            // Exit only raises CloseAction. It does not notify LicenseChecked.
            CloseAction?.Invoke( this, new EventArgs() );
        }

        /// <summary>
		/// Called on back.
		/// </summary>
		private void OnBack()
        {
            // Each page steps back to a fixed earlier page. ActivationOptions is the first page
            // and stays put, and pages not listed here do not change.
            switch ( PageToShow )
            {
                case SingleAppActivationWizardPage.ActivationOptions:
                    break;
                case SingleAppActivationWizardPage.EnterActivationCode:
                    PageToShow = SingleAppActivationWizardPage.ActivationOptions;
                    break;
                case SingleAppActivationWizardPage.ActivateOnline:
                    PageToShow = SingleAppActivationWizardPage.EnterActivationCode;
                    break;
                // Back from phone activation leads to the online page, not to the code entry page.
                case SingleAppActivationWizardPage.ActivateByPhone:
                    PageToShow = SingleAppActivationWizardPage.ActivateOnline;
                    break;
	            // Add-ons go back to code entry, skipping the online and phone pages.
	            case SingleAppActivationWizardPage.AddonsForActivation:
		            PageToShow = SingleAppActivationWizardPage.EnterActivationCode;
		            break;
            }
        }

        /// <summary>
		/// Called when want to move to next step.
		/// </summary>
		private void OnNext()
        {
        }

        /// <summary>
        /// Called on activate.
        /// </summary>
        private void OnActivate()
        {
        }

        /// <summary>
		///     Called on activating license online.
		/// </summary>
		private void OnActivateOnline()
        {
        }

        /// <summary>
        ///     Called when purchase happens.
        /// </summary>
        private void OnPurchase()
        {
        }

        /// <summary>
        ///     Called on enter license.
        /// </summary>
        private void OnEnterLicense()
        {
        }

        /// <summary>
        ///     Called on evaluate command.
        /// </summary>
        /// <param name="dontShow">Notification.DontShow param. Will be set it true if user selects 'do not remind' flag.</param>
        private void OnEvaluate( bool? dontShow )
        {
        }

        /// <summary>
        /// Called on hide button click in 'Complete registration' notification.
        /// </summary>
        private void OnHide()
        {
            // Hiding counts as a completed license check, so colleagues are notified before the
            // window closes.
            NotifyColleagues(ApplicationMessages.LicenseChecked);
            CloseAction?.Invoke( this, new EventArgs() );
        }
        #endregion
    }
}
