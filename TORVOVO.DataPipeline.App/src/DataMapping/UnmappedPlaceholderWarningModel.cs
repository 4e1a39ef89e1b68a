/*
 * Backs the unmapped-placeholder warning. OkCommand and CancelCommand each take the dialog content
 * and close its host dialog, with result true for OK and false for Cancel.
 */
namespace TORVOVO.DataPipeline.App.DataMapping
{
	using Mvvm;
	using Mvvm.Prism5;
	using Presentation;

	public class UnmappedPlaceholderWarningModel
	{
		public DelegateCommand<IModalDialogContent> CancelCommand { get; private set; }

		public DelegateCommand<IModalDialogContent> OkCommand { get; private set; }

		public bool result;

		public UnmappedPlaceholderWarningModel()
		{
			this.OkCommand = new DelegateCommand<IModalDialogContent>(OkButtonPressed);
			this.CancelCommand = new DelegateCommand<IModalDialogContent>(CancelButtonPressed);
		}

		private static void OkButtonPressed(IModalDialogContent dlgContent)
		{
			// Does nothing when the content or its host dialog is missing.
			if (null == dlgContent || null == dlgContent.Dialog)
			{
				return;
			}

			var window = dlgContent.Dialog;
			// The result is set before Close so it is already in place when the dialog closes.
			window.DialogResult = true;
			window.Close();
		}

		private static void CancelButtonPressed(IModalDialogContent dlgContent)
		{
			if (null == dlgContent || null == dlgContent.Dialog)
			{
				return;
			}

			var window = dlgContent.Dialog;
			// False marks the warning as cancelled, unlike OK's true.
			window.DialogResult = false;
			window.Close();
		}
	}
}
