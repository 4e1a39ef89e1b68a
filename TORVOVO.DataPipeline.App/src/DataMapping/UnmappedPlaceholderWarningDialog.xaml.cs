/*
 * Hosts the unmapped-placeholder warning as modal dialog content. Its DataContext is exposed as a
 * typed UnmappedPlaceholderWarningModel, and the host dialog is reached through Dialog.
 */
namespace TORVOVO.DataPipeline.App.DataMapping
{
	using System.Windows;
	using System.Windows.Controls;
	using Presentation;

	/// <summary>
	/// Interaction logic for UnmappedPlaceholderWarningDialog.xaml
	/// </summary>
	public partial class UnmappedPlaceholderWarningDialog : UserControl, IModalDialogContent
	{
		#region IModalDialogContent Members

		public IModalDialog Dialog { get; set; }

		#endregion

		public UnmappedPlaceholderWarningDialog()
		{
			this.InitializeComponent();
			this.SetDialogTitle();
		}

		#region ViewModel

		public UnmappedPlaceholderWarningModel ViewModel
		{
			get
			{
				// Returns null when DataContext holds anything other than an
				// UnmappedPlaceholderWarningModel.
				return this.DataContext as UnmappedPlaceholderWarningModel;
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
