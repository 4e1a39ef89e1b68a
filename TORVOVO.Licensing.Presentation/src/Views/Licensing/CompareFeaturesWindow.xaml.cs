/*
 * Feature comparison window with a localized title. When closed it calls CloseNotify on an
 * IDialogActions DataContext, and while shown modally it turns Escape into that view model's
 * BackCommand.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Licensing.Presentation.Events;
using TORVOVO.Licensing.Presentation.Properties;

namespace TORVOVO.Licensing.Presentation.Views.Licensing
{
    /// <summary>
    /// Interaction logic for CompareFeaturesWindow.xaml
    /// </summary>
    public partial class CompareFeaturesWindow
    {
        public CompareFeaturesWindow()
        {
            InitializeComponent();
            Title = Textify.GetLocalized(Properties.Resources.Licensing_CompareWindow_FeatureComparison);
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
            // Non-modal windows and other keys skip this branch and go straight to the base
            // handler. If the DataContext lacks IDialogActions, the key is left unhandled.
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
