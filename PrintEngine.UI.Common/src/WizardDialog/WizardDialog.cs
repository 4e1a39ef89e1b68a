/*
 * Drives a modal wizard over a sequence of pages that edit one data object of type T. Show wires
 * the window's button and closing events to handlers that move the shared WizardState's current
 * page, hands the data to each page whose generic base accepts T, runs the OnShowDialog hook, then
 * blocks in ShowDialog. Each call to Show pushes the stored frame size, style and title to the
 * window. Subclasses shape the run through SetDialogFlow, SetPageFrameSize and the virtual
 * OnCancel, OnClosing and OnFinish hooks.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using PrintEngine.Common;
using PrintEngine.UI.Common.Properties;

#endregion

namespace PrintEngine.UI.Common.WizardDialog
{
	public class WizardDialog<T> where T : class
	{
		private Size _pageFrameSize;
		protected T _data;

		protected WizardDialogUI wizardDialogUIObject
		{
			get { return _wizardDialogUI; }
			set { _wizardDialogUI = value; }
		}

		public void Close()
		{
			wizardDialogUIObject.Close();
		}

		public WizardDialogUI WizardDialogUI => _wizardDialogUI;


		/// <summary>
		/// A non-null flow gets the current data pushed into its pages at once; Show repeats this,
		/// so a flow set before any data exists is still filled when shown.
		/// </summary>
		protected void SetDialogFlow(IEnumerable<BaseWizardDialogPage> newDialogFlow)
		{
			State.DialogFlow = newDialogFlow;

			if ( newDialogFlow != null )
				RefreshPagesData();
		}

		protected void SetCurrentPage(BaseWizardDialogPage page)
		{
			State.CurrentPage = page;
		}

		protected MessageBoxResult RequestConfirmation()
		{
			return CommonMessageBox.Show(_wizardDialogUI, Resources.ApplicationTitle, Resources.DataImportTitle,
										Resources.DataImport_SaveConfirmation, MessageBoxButton.YesNo,
										CommonMessageBoxImages.Question);
		}

		private void HandleBackButtonClicked(object o, EventArgs e)
		{
			State.CurrentPage = State.PreviousPage;
		}

		private void HandleNextButtonClicked(object o, EventArgs e)
		{
			State.CurrentPage = State.NextPage;
		}

		private void HandleFinishButtonClicked(object o, EventArgs e)
		{
			OnFinish();
		}

		private void HandlePageSelected(object o, PageSelectedEventArgs e)
		{
			State.CurrentPage = e.SelectedPage;
		}

		private void HandleCancelButtonClicked(object sender, CancelEventArgs e)
		{
			e.Cancel = OnCancel();
		}

		/// <summary>
		/// For each page, finds the first generic type in its class chain and, if T can be assigned
		/// from that type's first type argument, sets the page's DialogData property of that
		/// argument type to the current data. Pages with no generic ancestor are skipped.
		/// </summary>
		private void RefreshPagesData()
		{
			foreach ( var page in State.DialogFlow )
			{
				var basePageType = GetBaseGenericType(page.GetType());

				if ( basePageType == null )
					continue;

				var pageDataType = basePageType.GetGenericArguments()[0];

				if ( typeof(T).IsAssignableFrom(pageDataType) )
				{
					var pageDataProperty = page.GetType().GetProperty("DialogData", pageDataType);
					pageDataProperty.SetValue(page, _data, null);
				}
			}
		}

		/// <summary>
		/// Returns the type itself when it is generic, otherwise walks up base types, giving null
		/// once the chain ends without one.
		/// </summary>
		private static Type GetBaseGenericType(Type pageType)
		{
			if ( pageType.IsGenericType )
				return pageType;

			return pageType.BaseType == null ? null : GetBaseGenericType(pageType.BaseType);
		}

		protected BaseWizardDialogPage GetCurrentPage()
		{
			return State.CurrentPage;
		}


		/// <summary>
		/// Excludes every page that comes before separatorPage in the flow; if separatorPage is not
		/// in the flow, all pages are excluded.
		/// </summary>
		protected void DisablePartFlow(BaseWizardDialogPage separatorPage)
		{
			foreach ( var curPage in State.DialogFlow )
			{
				if ( curPage == separatorPage )
					break;
				curPage.IsIncluded = false;
			}
		}

		public bool Show(Window owner, T dataToEdit)
		{
			_wizardDialogUI.WizardState = State;
			if ( _wizardDialogUI.Owner == null )
				_wizardDialogUI.Owner = owner;
			// Each handler is removed before being added, so repeated calls to Show never
			// subscribe it twice.
			_wizardDialogUI.PageSelected -= HandlePageSelected;
			_wizardDialogUI.PageSelected += HandlePageSelected;
			_wizardDialogUI.BackButtonClicked -= HandleBackButtonClicked;
			_wizardDialogUI.BackButtonClicked += HandleBackButtonClicked;
			_wizardDialogUI.NextButtonClicked -= HandleNextButtonClicked;
			_wizardDialogUI.NextButtonClicked += HandleNextButtonClicked;
			_wizardDialogUI.FinishButtonClicked -= HandleFinishButtonClicked;
			_wizardDialogUI.FinishButtonClicked += HandleFinishButtonClicked;
			_wizardDialogUI.CancelButtonClicked -= HandleCancelButtonClicked;
			_wizardDialogUI.CancelButtonClicked += HandleCancelButtonClicked;
			_wizardDialogUI.Closing -= HandleClosing;
			_wizardDialogUI.Closing += HandleClosing;
			_wizardDialogUI.SetPageFrameSize(_pageFrameSize);
			_wizardDialogUI.DialogStyle = Style;
			_wizardDialogUI.Title = Title;

			_data = dataToEdit;
			RefreshPagesData();

			OnShowDialog();
			if ( State.CurrentPage != null )
			{
				State.CurrentPage.OnShowPage();
			}

			// A null dialog result counts as false.
			bool result = _wizardDialogUI.ShowDialog().GetValueOrDefault();

			// Drops the current page's local value after the window closes, so the page left open
			// is not kept for a later Show.
			State.ClearValue(WizardState.CurrentPageProperty);
			return result;
		}

		private void HandleClosing(object sender, CancelEventArgs e)
		{
			e.Cancel = OnClosing();
		}

		protected virtual bool OnClosing()
		{
			return false;
		}

		protected WizardDialogStyle Style { get; set; }

		protected string Title { get; set; }

		protected void SetPageFrameSize(Size size)
		{
			_pageFrameSize = size;
		}

		/// <summary>
		/// Measures each non-null page with unlimited space and keeps the widest width and tallest
		/// height separately: pages of 300x200 and 250x400 give 300x400. An empty array gives 0x0.
		/// </summary>
		protected void SetPageFrameSize(params BaseWizardDialogPage[] pages)
		{
			ExceptionHelper.EnsureArgumentNotNull(pages, nameof(pages));
			
			double maxWidth = 0;
			double maxHeight = 0;

			foreach ( var page in pages )
			{
				if ( page == null )
					continue;
				page.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				maxWidth = Math.Max(maxWidth, page.DesiredSize.Width);
				maxHeight = Math.Max(maxHeight, page.DesiredSize.Height);
			}
			_pageFrameSize = new Size(maxWidth, maxHeight);
			_wizardDialogUI.SetPageFrameSize(_pageFrameSize);
		}

		protected virtual void OnShowDialog()
		{
		}

		protected virtual bool OnCancel()
		{
			return false;
		}

		protected virtual void OnFinish()
		{
			// Advances page by page while the current page is filled and agrees to leave; reaching
			// a page with no next page sets DialogResult true, which closes the modal window. An
			// unfilled or refusing page stops the loop on that page.
			while ( State.CurrentPage.IsFilled && State.CurrentPage.OnLeaveToNextPage() )
			{
				if ( State.NextPage == null )
				{
					_wizardDialogUI.DialogResult = true;
					break;
				}
				else
				{
					State.CurrentPage = State.NextPage;
				}
			}
		}

		private WizardDialogUI _wizardDialogUI = new WizardDialogUI();
		private readonly WizardState State = new WizardState();
	}
}
