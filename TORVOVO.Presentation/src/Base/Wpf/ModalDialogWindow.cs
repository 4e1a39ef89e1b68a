using System;
using System.ComponentModel;
using System.Windows;
using TORVOVO.Common;

namespace TORVOVO.Presentation.Base.Wpf
{
	/// <summary>
	/// A modal window that hosts one piece of dialog content. Closeable content ends the dialog
	/// through its Closed event (IsCompleted becomes the dialog result); IModalDialogContent gets
	/// this window as its Dialog and closes it itself.
	/// </summary>
	public class ModalDialogWindow : CustomizableChromeWindow, IModalDialog2
	{
		private readonly ICloseableDialogContent _closeableContent;
		private bool _closingFromContent;

		public ModalDialogWindow(string title, ICloseableDialogContent content, bool isCloseButtonEnabled = true)
			: this((object)content)
		{
			Title = title;
			IsCloseButtonEnabled = isCloseButtonEnabled;
			_closeableContent = content;
			if (content != null) content.Closed += OnContentClosed;
		}

		public ModalDialogWindow(IModalDialogContent content)
			: this((object)content)
		{
			if (content != null) content.Dialog = this;
		}

		private ModalDialogWindow(object content)
		{
			Content = content;
			SizeToContent = SizeToContent.WidthAndHeight;
			ResizeMode = ResizeMode.NoResize;
			ShowInTaskbar = false;
		}

		/// <summary>
		/// False keeps the window from being closed by its title bar: only the content's Closed
		/// event ends it.
		/// </summary>
		public bool IsCloseButtonEnabled { get; } = true;

		public void ClearContent()
		{
			Content = null;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			if (!IsCloseButtonEnabled && !_closingFromContent)
				e.Cancel = true;
			base.OnClosing(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			if (_closeableContent != null) _closeableContent.Closed -= OnContentClosed;
			base.OnClosed(e);
		}

		private void OnContentClosed(object sender, CloseableDialogContentEventArgs e)
		{
			_closingFromContent = true;
			try
			{
				// Setting the result of a modal window closes it.
				DialogResult = e.IsCompleted;
			}
			catch (InvalidOperationException)
			{
				// Not shown modally: there is no result to set.
				Close();
			}
		}
	}
}
