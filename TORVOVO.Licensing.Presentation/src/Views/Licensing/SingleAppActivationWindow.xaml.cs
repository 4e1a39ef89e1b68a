/*
 * Single-app activation wizard window, paired with SingleAppActivationWizardViewModel. It sets a
 * localized caption, notifies an IDialogActions DataContext on close and maps modal Escape to
 * BackCommand. On load it may skip straight to license entry.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Licensing.Presentation.Events;
using TORVOVO.Licensing.Presentation.Properties;
using TORVOVO.Licensing.Presentation.ViewModels.Licensing;

namespace TORVOVO.Licensing.Presentation.Views.Licensing
{
    /// <summary>
    /// Interaction logic for SingleAppActivationWindow.xaml
    /// </summary>
    public partial class SingleAppActivationWindow
    {
        public SingleAppActivationWindow()
        {
            InitializeComponent();
            Title = Textify.GetLocalized(Properties.Resources.Licensing_ActivationWizard_SingleAppLicenseCaption);
            Loaded += OnLoaded;
        }

        protected override void OnClosed( EventArgs e )
        {
            // Skipped for DataContexts that do not implement IDialogActions; base.OnClosed still
            // runs.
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

        #region Event handlers

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A DataContext of another type, or null, makes the cast yield null, and the handler
            // then does nothing.
            var activationWizardViewModel = DataContext as SingleAppActivationWizardViewModel;
            if ( activationWizardViewModel != null )
            {
                // A licensee still NotEvaluated goes straight to license entry:
                // EnterLicenseCommand runs with a null parameter, which invokes the view model's
                // OnEnterLicense.
                if ( activationWizardViewModel.AuthorizationData.LicenseeState == LicenseeState.NotEvaluated )
                    activationWizardViewModel.EnterLicenseCommand.Execute( null );
            }
        }

        #endregion
    }
}
