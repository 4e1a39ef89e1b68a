/*
 * Hosts the missing-printer warning as modal dialog content. Its DataContext is exposed as a typed
 * MissingPrinterNameWarningModel, and the host dialog is reached through Dialog.
 */
namespace TORVOVO.DataPipeline.App.DataMapping
{
	using System.Windows.Controls;
	using Presentation;

	/// <summary>
	/// Interaction logic for MissingPrinterNameWarningDialog.xaml
	/// </summary>
	public partial class MissingPrinterNameWarningDialog : UserControl, IModalDialogContent
	{
		#region IModalDialogContent Members

		public IModalDialog Dialog { get; set; }

		#endregion

		public MissingPrinterNameWarningDialog()
		{
			this.InitializeComponent();
			this.SetDialogTitle();
		}

		#region ViewModel

		public MissingPrinterNameWarningModel ViewModel
		{
			get
			{
				// Returns null when DataContext holds anything other than a
				// MissingPrinterNameWarningModel.
				return this.DataContext as MissingPrinterNameWarningModel;
			}
			set
			{
				this.DataContext = value;
			}
		}

		#endregion

		private void SetDialogTitle()
		{
			// Without a host dialog there is no title to set, so this returns without change.
			if (null == this.Dialog)
			{
				return;
			}

			this.Dialog.Title = string.Format(Properties.Resources.DataPipeline_Title);
		}
	}
}
