namespace TORVOVO.Presentation
{
	/// <summary>A dialog window as its content and callers see it.</summary>
	public interface IModalDialog
	{
		string Title { get; set; }

		bool? DialogResult { get; set; }

		bool? ShowDialog();

		void Close();
	}

	/// <summary>The dialog handed out by ModalDialogHelper.CreateDialog for IModalDialogContent.</summary>
	public interface IModalDialog2 : IModalDialog
	{
		/// <summary>Detaches the content from the dialog, so that the content and its view model can be released.</summary>
		void ClearContent();
	}

	/// <summary>Content shown in a modal dialog; the dialog sets itself as Dialog when it takes the content.</summary>
	public interface IModalDialogContent
	{
		IModalDialog Dialog { get; set; }
	}
}
