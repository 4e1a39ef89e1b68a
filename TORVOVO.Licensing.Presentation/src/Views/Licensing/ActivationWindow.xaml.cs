/*
 * Activation wizard window that notifies an IDialogActions DataContext on close and maps Escape in
 * modal mode to BackCommand. On load it jumps straight to license entry for a licensee still
 * NotEvaluated.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Licensing.Presentation.Events;
using TORVOVO.Licensing.Presentation.ViewModels.Licensing;

namespace TORVOVO.Licensing.Presentation.Views.Licensing
{
	/// <summary>
	/// Interaction logic for ActivationWindow.xaml
	/// </summary>
	public partial class ActivationWindow
	{
		public ActivationWindow()
		{
			InitializeComponent();
			Loaded += OnLoaded;
		}
		
		protected override void OnClosed( EventArgs e )
		{
			// CloseNotify runs before base.OnClosed, so the view model is told first; other
			// DataContext types are skipped.
			if ( DataContext is IDialogActions )
			{
				( DataContext as IDialogActions ).CloseNotify();
			}
			base.OnClosed( e );
		}

		protected override void OnKeyDown( KeyEventArgs e )
		{
			if ( IsModal && e.Key == Key.Escape)
			{
				if ( DataContext is IDialogActions )
				{
					( DataContext as IDialogActions ).BackCommand.Execute( null );
					e.Handled = true;
				}
			}

			base.OnKeyDown( e );
		}

		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			var activationWizardViewModel = DataContext as ActivationWizardViewModel;
			if ( activationWizardViewModel != null )
			{
				// EnterLicenseCommand runs on each Loaded while the state is NotEvaluated; other
				// states leave the wizard on its current page.
				if ( activationWizardViewModel.AuthorizationData.LicenseeState == LicenseeState.NotEvaluated )
					activationWizardViewModel.EnterLicenseCommand.Execute( null );
			}
		}
	}
}
