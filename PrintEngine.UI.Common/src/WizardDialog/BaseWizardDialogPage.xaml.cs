/*
 * A wizard page base that tracks two flags, filled and included, raises StateChanged only when
 * either flag actually changes, and offers overridable hooks for leaving and showing the page.
 */
#region

using System;
using System.Windows.Controls;

#endregion

namespace PrintEngine.UI.Common.WizardDialog
{
	public class BaseWizardDialogPage : UserControl
	{
		public string Caption { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Backs IsIncluded; it starts true, so every page is included until told otherwise.
		/// </summary>
		private bool _isUnlocked = true;
		private bool _isFilled;

		public bool IsFilled
		{
			get { return _isFilled; }
			set
			{
				if ( _isFilled == value )
					return;

				_isFilled = value;
				OnStateChanged();
			}
		}

		public bool IsIncluded
		{
			get { return _isUnlocked; }
			protected internal set
			{
				if ( _isUnlocked == value )
					return;
				_isUnlocked = value;
				OnStateChanged();
			}
		}

		public event EventHandler StateChanged;

		protected void OnStateChanged()
		{
			if ( StateChanged != null )
				StateChanged(this, new EventArgs());
		}

		public virtual bool OnLeaveToPreviousPage()
		{
			return true;
		}

		/// <summary>
		/// OnFinish stops advancing when this returns false.
		/// </summary>
		public virtual bool OnLeaveToNextPage()
		{
			return true;
		}

		public virtual void OnShowPage()
		{
		}
	}
}
