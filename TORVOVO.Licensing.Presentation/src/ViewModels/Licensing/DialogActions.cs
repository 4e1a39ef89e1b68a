using System;
using System.Windows.Input;
using Prism.Commands;

namespace TORVOVO.Licensing.Presentation.ViewModels.Licensing
{
    // The IDialogActions members of the licensing dialogs' view models. A one-page dialog has no
    // page to go back to: its BackCommand (Escape) closes the window, as its close button does.

    public partial class LicenseWizardViewModel
    {
        private ICommand _backCommand;

        public ICommand BackCommand => _backCommand ?? (_backCommand = new DelegateCommand(() => CloseAction?.Invoke(this, EventArgs.Empty)));

        /// <summary>Raised when the window showing this view model has closed.</summary>
        public event EventHandler Closed;

        public void CloseNotify() => Closed?.Invoke(this, EventArgs.Empty);
    }

    public partial class ProductPurchaseWindowViewModel
    {
        private ICommand _backCommand;

        public ICommand BackCommand => _backCommand ?? (_backCommand = new DelegateCommand(() => CloseAction?.Invoke(this, EventArgs.Empty)));

        /// <summary>Raised when the window showing this view model has closed.</summary>
        public event EventHandler Closed;

        public void CloseNotify() => Closed?.Invoke(this, EventArgs.Empty);
    }

    public partial class SingleAppActivationWizardViewModel
    {
        /// <summary>Raised when the window showing this view model has closed.</summary>
        public event EventHandler Closed;

        public void CloseNotify() => Closed?.Invoke(this, EventArgs.Empty);
    }
}
