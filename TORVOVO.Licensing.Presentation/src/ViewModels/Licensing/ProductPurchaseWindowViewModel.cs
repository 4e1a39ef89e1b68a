using System;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Licensing.Presentation.Events;
using TORVOVO.Licensing.Presentation.Properties;
using TORVOVO.Presentation;
using Prism.Commands;
using Prism.Events;

namespace TORVOVO.Licensing.Presentation.ViewModels.Licensing
{
    public partial class ProductPurchaseWindowViewModel : ViewModelBase, IDialogActions
    {
		#region Constructors

		/// <summary>
		/// Constructor of ProductPurchaseWindowViewModel
		/// </summary>
		public ProductPurchaseWindowViewModel()
		{
			// Activation and evaluation both end the same way: they notify LicenseChecked and then
			// close.
			ActivationCommand = new DelegateCommand( OnActivation );
			EvaluateCommand = new DelegateCommand<bool?>( OnEvaluate );
		}

		#endregion

		#region Command Properties

	    public EventHandler CloseAction { get; set; }


		/// <summary>
		///     Gets activation command.
		/// </summary>
		public ICommand ActivationCommand { get; private set; }

		/// <summary>
		///     Gets evaluation command.
		/// </summary>
		public ICommand EvaluateCommand { get; private set; }

		#endregion

		/// <summary>
		///     Called when activation happens.
		/// </summary>
		private void OnActivation()
		{
            NotifyColleagues(ApplicationMessages.LicenseChecked);
			CloseAction?.Invoke( this, new EventArgs() );
		}

		/// <summary>
		/// Called when evaluating happens.
		/// </summary>
		/// <param name="dontShow">Notification.DontShow param. Will be set it true if user selects 'do not remind' flag.</param>
		private void OnEvaluate( bool? dontShow )
		{
            // dontShow is not read, so both answers act the same.
            NotifyColleagues( ApplicationMessages.LicenseChecked);
			
			CloseAction?.Invoke( this, new EventArgs() );
		}
	}
}
