/*
 * Activation dialog window, owned by the application's main window, that forwards closing and
 * modal Escape presses to an IDialogActions DataContext.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Licensing.Presentation.Events;

namespace TORVOVO.Licensing.Presentation.Views.Licensing
{
	/// <summary>
	/// Interaction logic for ActivationDialog.xaml
	/// </summary>
	public partial class ActivationDialog
	{
		public ActivationDialog()
		{
			InitializeComponent();
			// An owned WPF window stays above its owner and is minimized along with it.
			Owner = Application.Current.MainWindow;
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
			// Escape in a modal dialog runs BackCommand, and marking the key handled stops further
			// routing.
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
