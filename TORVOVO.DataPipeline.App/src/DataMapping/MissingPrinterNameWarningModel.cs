/*
 * Backs the missing-printer warning. OkCommand takes the dialog content, sets its host dialog's
 * result to true and closes that dialog.
 */
namespace TORVOVO.DataPipeline.App.DataMapping
{
	using Mvvm;
	using Mvvm.Prism5;
	using Presentation;

	public class MissingPrinterNameWarningModel
	{
		public DelegateCommand<IModalDialogContent> CancelCommand { get; private set; }
		public DelegateCommand<IModalDialogContent> OkCommand { get; private set; }

		public bool result;

		public MissingPrinterNameWarningModel()
		{
			this.OkCommand = new DelegateCommand<IModalDialogContent>(OkButtonPressed);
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
	}
}
