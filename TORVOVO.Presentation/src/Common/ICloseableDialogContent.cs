using System;

namespace TORVOVO.Common
{
	/// <summary>Dialog content that ends its dialog by raising Closed.</summary>
	public interface ICloseableDialogContent
	{
		event EventHandler<CloseableDialogContentEventArgs> Closed;
	}

	/// <summary>IsCompleted true means the user finished the dialog (OK), false that it was cancelled.</summary>
	public class CloseableDialogContentEventArgs : EventArgs
	{
		public bool IsCompleted { get; set; }
	}
}
