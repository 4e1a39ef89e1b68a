/*
 * Backs the welcome license wizard dialog. The constructor wires four commands to private handlers
 * and calls StartTime on the license manager. The handlers either open another flow (the
 * activation wizard, the help page or the home page tour) or close the dialog. Closing goes
 * through OnClose, which bumps and saves license statistics, notifies colleagues with
 * LicenseChecked and raises CloseAction for the hosting view. The home page tour path reuses
 * CloseCommand, so it records the same statistics before publishing its event.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Licensing.Presentation.Events;
using TORVOVO.Licensing.Presentation.Properties;
using TORVOVO.Presentation;
using Prism.Commands;
using Prism.Events;

namespace TORVOVO.Licensing.Presentation.ViewModels.Licensing
{
    public partial class LicenseWizardViewModel : ViewModelBase, IDialogActions
    {
        #region Private members

        private bool _isShowLicenseWizard = false;
        private readonly ILicenseManager _licenseManager;

        #endregion

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="LicenseWizardViewModel"/> class.
        /// </summary>
        public LicenseWizardViewModel(ILicenseManager licenseManager)
        {
            // A null manager fails here, at construction, rather than later inside a command
            // handler.
            _licenseManager= licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));
            PurchaseCommand = new DelegateCommand( OnPurchase );
            HelpCommand = new DelegateCommand( OnHelp );
            // The bool? parameter reaches OnClose: null records the showing without closing the
            // dialog, while true or false is also stored as the notice setting.
            CloseCommand = new DelegateCommand<bool?>( OnClose );
            StartHomePageTourCommand = new DelegateCommand( OnStartHomePageTour );
            if (_isShowLicenseWizard == false)
            {
                _licenseManager.StartTime();
            }
        }

        #endregion

        #region Command Properties

        public EventHandler CloseAction { get; set; }


		/// <summary>
		///     Gets the start home page tour command.
		/// </summary>
		public ICommand StartHomePageTourCommand { get; private set; }

		/// <summary>
		///     Gets the close command.
		/// </summary>
		public ICommand CloseCommand { get; private set; }

		/// <summary>
		///     Gets the purchase command.
		/// </summary>
		public ICommand PurchaseCommand { get; private set; }

        /// <summary>
        /// Gets the help command.
        /// </summary>
        public ICommand HelpCommand { get; private set; }

        #endregion

        /// <summary>
        ///     Called on start home page tour.
        /// </summary>
        private void OnStartHomePageTour()
        {
            // Closing first with false runs the full OnClose path. The tour start therefore counts
            // as a showing and stores false in IsDemoRegWindowEnabled before the event is
            // published.
            CloseCommand.Execute( false );
            ObjectLocator.Events.Publish( new HomePageTourStartedEvent( HomePageTourSource.WelcomeDialog ) );
        }

        /// <summary>
		///     Opens the help articles on the support site.
		/// </summary>
		private void OnHelp()
        {
            try
            {
                // The downloaded bytes are discarded; the request only checks that the page can be
                // reached, so a network error lands in the catch before any browser is opened.
                using ( var client = new WebClient() )
                {
                    client.Headers.Add( HttpRequestHeader.UserAgent, "SOLO" );
                    client.DownloadData( "https://www.support.example/LEARNING-CENTER/SUPPORT/Know-Your-Product/KB-Article-Hub" );
                }

                Process.Start( "https://www.support.example/LEARNING-CENTER/SUPPORT/Know-Your-Product/KB-Article-Hub" );
            }
            catch ( Exception )
            {
                MessageBox.Show( Textify.GetLocalized(Resources.MainShell_NoInternetConnectionMessage) );
            }
        }

        /// <summary>
		///     Called on purchase.
		/// </summary>
		private void OnPurchase()
        {
            _licenseManager.ShowActivationWizardDialog(false, ActivationWizardPage.ActivationOptions );
        }

        private void OnClose( bool? delayNotice )
        {
            // Every close attempt is counted and saved, including one with a null argument that
            // returns below.
            _licenseManager.LicenseStatisticsInfo.DemoExpireWindowWasShow += 1;
            _licenseManager.WriteLicenseStatisticKey();
            if ( delayNotice == null )
            {
                return;
            }

            _licenseManager.LicenseStatisticsInfo.IsDemoRegWindowEnabled = delayNotice.Value;
            _licenseManager.WriteLicenseStatisticKey();

            NotifyColleagues(ApplicationMessages.LicenseChecked);
            CloseAction?.Invoke( this, new EventArgs() );
        }
    }
}
