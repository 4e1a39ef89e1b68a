/*
 * Window hosting the welcome license wizard. Its title is the localized welcome header filled with
 * the localized product name. Closing calls CloseNotify on an IDialogActions DataContext, and
 * Escape in a modal window runs its BackCommand.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Licensing.Presentation.Events;
using TORVOVO.Licensing.Presentation.Properties;

namespace TORVOVO.Licensing.Presentation.Views.Licensing
{
    /// <summary>
    /// Interaction logic for LicenseWizard.xaml
    /// </summary>
    public partial class LicenseWizard
    {
        public LicenseWizard()
        {
            InitializeComponent();
            Title = string.Format(Textify.GetLocalized( Properties.Resources.MainShell_WelcomeDialog_Header ), Textify.GetLocalized("SOLO"));
        }

        protected override void OnClosed( EventArgs e )
        {
            if ( DataContext is IDialogActions )
            {
                ( DataContext as IDialogActions ).CloseNotify();
            }
            base.OnClosed( e );
        }

        protected override void OnKeyDown( KeyEventArgs e )
        {
            // Escape is marked handled only when the DataContext implements IDialogActions;
            // otherwise it goes on to the base handler unchanged.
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
    }
}
