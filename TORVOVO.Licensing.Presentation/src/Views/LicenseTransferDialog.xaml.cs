/*
 * Code-behind for the license transfer dialog. It picks the page shown in
 * TransferDataFormContentControl from the LicenseTransferDialogViewModel set as DataContext.
 * OnDataContextChanged sets the title and the IsNotLicensed flag, and OnLoaded chooses the first
 * screen: either a ViewType preset on the view model or one derived from IsLicensed.
 * ShowSuitableScreen writes the chosen type back to the view model and builds a new page bound to
 * the matching child view model, so each call replaces the previous page instance. Any other
 * DataContext type leaves the content untouched.
 */
using System.Windows;
using TORVOVO.Licensing.Presentation.Properties;
using TORVOVO.Licensing;
using TORVOVO.Licensing.Presentation.Views.License_Transfer_Wizard;

namespace TORVOVO.Licensing.Presentation.Views
{
	/// <summary>
	///     Interaction logic for LicenseTransferDialog.xaml
	/// </summary>
	public partial class LicenseTransferDialog
	{
		/// <summary>
		/// Registered with a default of Visible, as are the second and third step arrows; this
		/// class only exposes them through CLR wrappers.
		/// </summary>
		public static DependencyProperty FirstStepArrowVisibilityProperty = DependencyProperty.Register(
			"FirstStepArrowVisibility", typeof( Visibility ), typeof( LicenseTransferDialog ),
			new PropertyMetadata( Visibility.Visible ) );

		public static DependencyProperty SecondStepArrowVisibilityProperty = DependencyProperty.Register(
			"SecondStepArrowVisibility", typeof( Visibility ), typeof( LicenseTransferDialog ),
			new PropertyMetadata( Visibility.Visible ) );

		public static DependencyProperty ThirdStepArrowVisibilityProperty = DependencyProperty.Register(
			"ThirdStepArrowVisibility", typeof( Visibility ), typeof( LicenseTransferDialog ),
			new PropertyMetadata( Visibility.Visible ) );

		/// <summary>
		/// Defaults to false and is recomputed on every DataContext change.
		/// </summary>
		public static DependencyProperty IsNotLicensedProperty =
			DependencyProperty.Register( "IsNotLicensed", typeof( bool ), typeof( LicenseTransferDialog ),
										 new PropertyMetadata( false ) );

		/// <summary>
		///     Initializes a new instance of the <see cref="LicenseTransferDialog"/> class.
		/// </summary>
		public LicenseTransferDialog()
		{
			InitializeComponent();

			// Both handlers read DataContext as LicenseTransferDialogViewModel. Loaded picks the
			// first page, and DataContextChanged refreshes the title and the licensed state.
			Loaded += OnLoaded;
			DataContextChanged += OnDataContextChanged;
		}

		/// <summary>
		///     Gets or sets a value indicating whether dialog is opened for not licensed application.
		/// </summary>
		public bool IsNotLicensed
		{
			get { return (bool)GetValue( IsNotLicensedProperty ); }
			set { SetValue( IsNotLicensedProperty, value ); }
		}

		/// <summary>
		///     Gets or sets the first step arrow visibility.
		/// </summary>
		public Visibility FirstStepArrowVisibility
		{
			get { return (Visibility)GetValue( FirstStepArrowVisibilityProperty ); }
			set { SetValue( FirstStepArrowVisibilityProperty, value ); }
		}

		/// <summary>
		///     Gets or sets the second step arrow visibility.
		/// </summary>
		public Visibility SecondStepArrowVisibility
		{
			get { return (Visibility)GetValue( SecondStepArrowVisibilityProperty ); }
			set { SetValue( SecondStepArrowVisibilityProperty, value ); }
		}

		/// <summary>
		///     Gets or sets the third step arrow visibility.
		/// </summary>
		public Visibility ThirdStepArrowVisibility
		{
			get { return (Visibility)GetValue( ThirdStepArrowVisibilityProperty ); }
			set { SetValue( ThirdStepArrowVisibilityProperty, value ); }
		}

		/// <summary>
		///     Gets the header with changed tags.
		/// </summary>
		/// <param name="appName">Application name in the header.</param>
		/// <returns>The header with changed tags.</returns>
		public string GetDialogCaption( string appName )
		{
			// string.Format fills placeholder {0} of the localized title with appName;
			// OnDataContextChanged builds the same string with the localized product name instead.
			return string.Format( Textify.GetLocalized(Properties.Resources.LicenseDialog_Title), appName );
		}

		/// <summary>
		///     Called on data context changed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Parameters.</param>
		private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			Title = string.Format(Textify.GetLocalized( Properties.Resources.LicenseDialog_Title ), Textify.GetLocalized( "SOLO" ) );

			var licenseTransferDialogViewModel = DataContext as LicenseTransferDialogViewModel;
			if ( licenseTransferDialogViewModel != null )
			{
				// Only a present but inactive license marks the dialog unlicensed and hides Lion.
				// A null License, an active one or a DataContext of another type falls through and
				// sets IsNotLicensed to false.
				if ( licenseTransferDialogViewModel.License != null &&
					 !licenseTransferDialogViewModel.License.IsActive )
				{
					IsNotLicensed = true;
					Lion.Visibility = Visibility.Hidden;
					return;
				}
			}
			IsNotLicensed = false;
		}

		/// <summary>
		///     Called on loaded.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Parameters.</param>
		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			if ( DataContext is LicenseTransferDialogViewModel )
			{
				var licenseTransferDialogViewModel = DataContext as LicenseTransferDialogViewModel;

				// ShowSuitableScreen stores the type back on the view model, and clearing it right
				// after makes a preset screen apply once. A later Loaded then falls back to the
				// IsLicensed choice.
				if ( licenseTransferDialogViewModel.ViewType != null )
				{
					ShowSuitableScreen( licenseTransferDialogViewModel.ViewType.Value );
					licenseTransferDialogViewModel.ViewType = null;
				}
				else
				{
					// For example, IsLicensed true opens TransferLicense, which shows a page only
					// if the export transfer has left NotInitialized; false opens StartTransfer.
					ShowSuitableScreen( licenseTransferDialogViewModel.IsLicensed
											? ViewType.TransferLicense
											: ViewType.StartTransfer );
				}
			}
		}

		/// <summary>
		///     Shows the suitable screen to the user.
		/// </summary>
		/// <param name="viewType">Screen type.</param>
		private void ShowSuitableScreen( ViewType viewType )
		{
			if ( DataContext is LicenseTransferDialogViewModel )
			{
				var licenseTransferDialogViewModel = DataContext as LicenseTransferDialogViewModel;

				// Stored before the switch, so the view model keeps the requested type even when
				// the transfer branch returns without changing the page.
				licenseTransferDialogViewModel.ViewType = viewType;
				switch ( viewType )
				{
					case ViewType.Completed:
					case ViewType.SelectLicense:
					case ViewType.ReturnBackToLicense:
						TransferDataFormContentControl.Content = new SelectLicensePage
																	 {
																		 DataContext =
																			 licenseTransferDialogViewModel.
																				 LicenseSelectionViewModel
																	 };
						break;
					case ViewType.StartTransfer:
						TransferDataFormContentControl.Content =
							new StartTransferDataPage
								{
									DataContext = licenseTransferDialogViewModel.StartDataTransferViewModel
								};

						break;
					case ViewType.Error:
					case ViewType.TransferLicense:
					case ViewType.TransferCompleted:
					case ViewType.TransferStarted:
					{
						// While the export transfer is still NotInitialized, no page is built and
						// the previous content stays shown.
						if ( licenseTransferDialogViewModel.ExportViewModel.TransferState ==
							 TransferState.NotInitialized )
						{
							return;
						}

						// The same view model goes to the constructor and becomes the DataContext.
						// It is the export view model when its TransferState is Started; any other
						// export state selects the import view model.
						TransferDataFormContentControl.Content =
							new TransferDataPage(
								licenseTransferDialogViewModel.ExportViewModel.TransferState == TransferState.Started
									? licenseTransferDialogViewModel.ExportViewModel as TransferProgressViewModel
									: licenseTransferDialogViewModel.ImportViewModel as TransferProgressViewModel )
								{
									DataContext =
										licenseTransferDialogViewModel.ExportViewModel.
										TransferState ==
										TransferState.
											Started
											? licenseTransferDialogViewModel.ExportViewModel
											: licenseTransferDialogViewModel.ImportViewModel
								};


						break;
					}
				}
			}
		}
	}
}
