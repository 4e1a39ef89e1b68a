/*
 * Holds the wizard's ordered page list and current page, and decides which pages can be reached: a
 * page is reachable only when it is included and every page before it is filled. Setting
 * CurrentPage goes through coercion, which may step through intermediate pages, calling their
 * leave hooks, and can stop short of the target. PageStateChanged reports page or current-page
 * changes, DataFlowChanged a replaced list, and NavigatedForward or NavigatedBackward a move
 * between pages.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace PrintEngine.UI.Common.WizardDialog
{
	internal class WizardState : DependencyObject
	{
		public static readonly DependencyProperty CurrentPageProperty = DependencyProperty.Register(
			"CurrentPage",
			typeof(BaseWizardDialogPage), typeof(WizardState),
			new PropertyMetadata(null, OnCurrentPageChange, CoerceCurrrentPageChange));

		public event EventHandler PageStateChanged;
		private void OnPageStateChanged()
		{
			if (PageStateChanged != null)
				PageStateChanged(this, EventArgs.Empty);
		}


		public event EventHandler DataFlowChanged;
		private void OnDataFlowChanged()
		{
			if (DataFlowChanged != null)
				DataFlowChanged(this, EventArgs.Empty);
		}

		public event EventHandler NavigatedForward;
		private void OnNavigatedForward()
		{
			if (NavigatedForward != null)
				NavigatedForward(this, EventArgs.Empty);
		}

		public event EventHandler NavigatedBackward;
		private void OnNavigatedBackward()
		{
			if (NavigatedBackward != null)
				NavigatedBackward(this, EventArgs.Empty);
		}

		private readonly List<BaseWizardDialogPage> _dialogFlow = new List<BaseWizardDialogPage>();
		private readonly ReadOnlyCollection<BaseWizardDialogPage> _readonlyDialogFlow;

		public WizardState()
		{
			_readonlyDialogFlow = new ReadOnlyCollection<BaseWizardDialogPage>(_dialogFlow);
		}

		/// <summary>
		/// Example: with flow A,B,C, A current and C requested, A's leave hook must return true.
		/// NextPage is then B, not C, so CurrentPage is set to B, which runs this coercion again
		/// for that single step, and B's hook is asked next. If it agrees, NextPage is C and C is
		/// returned. If a hook refuses, the page reached so far is kept.
		/// </summary>
		private static object CoerceCurrrentPageChange(DependencyObject wizardStateObj, object baseValue)
		{
			var ws = (WizardState)wizardStateObj;
			var currentPage = (BaseWizardDialogPage)ws.GetValue(CurrentPageProperty);
			var newPage = (BaseWizardDialogPage)baseValue;

			if (!ws.IsPageAvailable(newPage)) return currentPage;
			if (newPage == currentPage) return currentPage;
			// Moves from or to no page, or from a page that has left the flow, skip the leave
			// hooks.
			if (currentPage == null || newPage == null) return newPage;
			var df = ws._readonlyDialogFlow;
			if (!df.Contains(currentPage)) return newPage;

			bool forward = IsNavigatingForward(ws, currentPage, newPage);
			while (forward ? ws.CurrentPage.OnLeaveToNextPage() : ws.CurrentPage.OnLeaveToPreviousPage())
			{
				BaseWizardDialogPage nextPageToCheck = forward ? ws.NextPage : ws.PreviousPage;
				if (nextPageToCheck == null) break;
				if (nextPageToCheck == newPage) return newPage;
				ws.CurrentPage = nextPageToCheck;
			}
			return ws.CurrentPage;
		}

		/// <summary>
		/// Navigation events are not raised while DialogFlow is being replaced or for the first
		/// page shown, but OnShowPage and PageStateChanged still fire; a null page only raises
		/// PageStateChanged.
		/// </summary>
		private static void OnCurrentPageChange(object wizardStateObj, DependencyPropertyChangedEventArgs args)
		{
			var wizardState = (WizardState)wizardStateObj;
			if (args.NewValue != null)
			{
				var page = (BaseWizardDialogPage)args.NewValue;
				if (wizardState._isChangingDataflow == false && args.OldValue != null)
				{
					var oldPage = (BaseWizardDialogPage)args.OldValue;
					if (oldPage == page) return;
					if (IsNavigatingForward(wizardState, oldPage, page))
						wizardState.OnNavigatedForward();
					else
						wizardState.OnNavigatedBackward();
				}
				page.OnShowPage();
			}
			wizardState.OnPageStateChanged();
		}

		/// <summary>
		/// Forward means oldPage lies before newPage. In A,B,C, going from B to C scans A,B and
		/// finds B, so true; going from C to B scans only A, so false. If newPage is not in the
		/// list, the whole list is scanned.
		/// </summary>
		private static bool IsNavigatingForward(WizardState wizardState, BaseWizardDialogPage oldPage, BaseWizardDialogPage newPage)
		{
			return wizardState._dialogFlow.TakeWhile(page => page != newPage).Contains(oldPage);
		}

		public BaseWizardDialogPage CurrentPage
		{
			get
			{
				return (BaseWizardDialogPage)GetValue(CurrentPageProperty);
			}
			set
			{
				SetValue(CurrentPageProperty, value);
			}
		}

		/// <summary>
		/// Returns the first included page after the current one, but every page before it,
		/// excluded ones too, must be filled. An unfilled page on the way gives null, as does a
		/// current page that is not in the flow.
		/// </summary>
		public BaseWizardDialogPage NextPage
		{
			get
			{
				var found = false;
				foreach (var page in DialogFlow)
				{
					if (found && page.IsIncluded)
						return page;
					if (page.IsFilled == false)
						return null;
					if (page == CurrentPage)
						found = true;
				}
				return null;
			}
		}

		/// <summary>
		/// The last included, reachable page before the current one; null when the current page is
		/// first or not in the flow.
		/// </summary>
		public BaseWizardDialogPage PreviousPage
		{
			get
			{
				BaseWizardDialogPage previousAvailablePage = null;
				foreach (var page in DialogFlow)
				{
					if (page == CurrentPage) return previousAvailablePage;
					if (page.IsIncluded && IsPageAvailable(page))
						previousAvailablePage = page;
				}
				return null;
			}
		}

		/// <summary>
		/// Excluded pages are ignored, so a flow with no included pages counts as all filled.
		/// </summary>
		public bool AllIsFilled
		{
			get
			{
				return _dialogFlow
					.Where(p => p.IsIncluded)
					.All(p => p.IsFilled == true);
			}
		}

		private void HandlePageStateChanged(object o, EventArgs e)
		{
			OnPageStateChanged();
		}

		public int PagesCount
		{
			get
			{
				return _dialogFlow.Count;
			}
		}

		private bool _isChangingDataflow;

		public IEnumerable<BaseWizardDialogPage> DialogFlow
		{
			get
			{
				return _readonlyDialogFlow;
			}
			// Moves page StateChanged subscriptions to the new list. It keeps the current page if
			// that page is still in the list, otherwise falls back to the first page, or null for
			// an empty list.
			set
			{
				foreach (var page in this._dialogFlow)
					page.StateChanged -= HandlePageStateChanged;
				this._dialogFlow.Clear();
				if (value != null)
				{
					foreach (var page in value)
					{
						page.StateChanged += HandlePageStateChanged;
						this._dialogFlow.Add(page);
					}
				}
				var newCurrentPage = (BaseWizardDialogPage)null;
				if (_dialogFlow.Contains(this.CurrentPage))
					newCurrentPage = this.CurrentPage;
				else if (_dialogFlow.Count > 0)
					newCurrentPage = this._dialogFlow[0];
				OnDataFlowChanged();

				// The flag keeps this reassignment from raising navigation events; it still passes
				// through coercion.
				this._isChangingDataflow = true;
				this.CurrentPage = newCurrentPage;
				this._isChangingDataflow = false;
			}
		}

		/// <summary>
		/// The page itself need not be filled, only every page before it in the flow.
		/// </summary>
		public bool IsPageAvailable(BaseWizardDialogPage page)
		{
			if (page == null) return false;
			if (!this._dialogFlow.Contains(page) || !page.IsIncluded) return false;
			foreach (var p in this._dialogFlow)
			{
				if (p == page) return true;
				if (p.IsFilled == false) return false;
			}
			return false;
		}
	}
}
