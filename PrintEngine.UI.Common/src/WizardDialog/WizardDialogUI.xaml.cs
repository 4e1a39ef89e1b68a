/*
 * Hosts a wizard: a list of page names, a frame showing the current page, and Back, Next, Finish,
 * Cancel and Help buttons. The dialog does no navigation itself; button clicks and list selections
 * are raised as events for an owner to act on. Assigning a WizardState subscribes the dialog to
 * that state's page and data-flow events. Each notification re-evaluates the page list, shows the
 * current page and works out again which buttons are enabled. The shared template selector
 * resource is kept pointed at the current state and style, so list items can be drawn as current,
 * available or unavailable.
 */
using PrintEngine.UI.Common.Helpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace PrintEngine.UI.Common.WizardDialog
{
	/// <summary>
	/// Interaction logic for WizardDialogUI.xaml
	/// </summary>
	public partial class WizardDialogUI : Window
	{
		internal WizardPageNameTemplateSelector PageNameTemplateSelector
		{
			get
			{
				return (WizardPageNameTemplateSelector)this.Resources["PageNameStyleSelector"];
			}
		}

		public static readonly DependencyProperty WizardStateProperty = DependencyProperty.Register(
			"WizardState",
			typeof(WizardState), typeof(WizardDialogUI),
			new PropertyMetadata(OnWizardStateChange));

		/// <summary>
		/// Moves the event subscriptions from the old state to the new one, so a replaced state no
		/// longer drives this dialog, then refreshes everything because the page list itself may
		/// differ.
		/// </summary>
		private static void OnWizardStateChange(object o, DependencyPropertyChangedEventArgs e)
		{
			var dialog = (WizardDialogUI)o;
			var pageNameTemplateSelector = (WizardPageNameTemplateSelector)dialog.Resources["PageNameStyleSelector"];
			// The selector is updated before the refresh below, so the items it re-templates are
			// judged against the new state.
			pageNameTemplateSelector.State = dialog.WizardState;

			if (e.OldValue != null)
			{
				var state = (WizardState)e.OldValue;
				state.PageStateChanged -= dialog.HandlePageStateChanged;
				state.DataFlowChanged -= dialog.HandleDataFlowChanged;
			}
			if (e.NewValue != null)
			{
				var state = (WizardState)e.NewValue;
				state.PageStateChanged += dialog.HandlePageStateChanged;
				state.DataFlowChanged += dialog.HandleDataFlowChanged;
			}
			dialog.RefreshViewAndDataFlow();
		}
		internal WizardState WizardState
		{
			get { return (WizardState)GetValue(WizardStateProperty); }
			set { SetValue(WizardStateProperty, value); }
		}

		/// <summary>
		/// Wraps each page again on every enumeration, so each call yields new wrapper objects;
		/// with no state the sequence is empty.
		/// </summary>
		public IEnumerable<WizardDialogPageWrapper> DialogFlowWrap
		{
			get
			{
				if (WizardState == null) yield break;
				foreach (var wrap in WizardState.DialogFlow.Select(page => new WizardDialogPageWrapper(page)))
					yield return wrap;
			}
		}

		public static readonly DependencyProperty DialogStyleProperty = DependencyProperty.Register(
			"DialogStyle",
			typeof(WizardDialogStyle), typeof(WizardDialogUI),
			new PropertyMetadata((o, e) => OnDialogStyleChange(o)));

		/// <summary>
		/// The null check covers calls made before InitializeComponent has loaded the selector
		/// resource.
		/// </summary>
		private static void OnDialogStyleChange(object o)
		{
			var dialog = (WizardDialogUI)o;
			var pageNameTemplateSelector = dialog.PageNameTemplateSelector;
			if (pageNameTemplateSelector != null)
				pageNameTemplateSelector.Style = dialog.DialogStyle;
		}
		public WizardDialogStyle DialogStyle
		{
			get { return (WizardDialogStyle)GetValue(DialogStyleProperty); }
			set { SetValue(DialogStyleProperty, value); }
		}

		public event CancelEventHandler CancelButtonClicked;
		/// <summary>
		/// Returns the Cancel value the handlers leave in the shared arguments; with no subscribers
		/// nothing is cancelled.
		/// </summary>
		private bool OnCancelButtonClicked()
		{
			if (CancelButtonClicked != null)
			{
				var args = new CancelEventArgs();
				CancelButtonClicked(this, args);
				return args.Cancel;
			}
			else
				return false;
		}

		public event EventHandler BackButtonClicked;
		private void OnBackButtonClicked()
		{
			if (BackButtonClicked != null)
				BackButtonClicked(this, EventArgs.Empty);
		}

		public event EventHandler NextButtonClicked;
		private void OnNextButtonClicked()
		{
			if (NextButtonClicked != null)
				NextButtonClicked(this, EventArgs.Empty);
		}

		public event EventHandler FinishButtonClicked;
		private void OnFinishButtonClicked()
		{
			if (FinishButtonClicked != null)
				FinishButtonClicked(this, EventArgs.Empty);
		}

		internal event EventHandler<PageSelectedEventArgs> PageSelected;
		private void OnPageSelected(BaseWizardDialogPage selectedPage)
		{
			if (PageSelected != null)
				PageSelected(this, new PageSelectedEventArgs(selectedPage));
		}

		private void HandlePageStateChanged(object o, EventArgs e)
		{
			RefreshView();
		}

		private void HandleDataFlowChanged(object o, EventArgs e)
		{
			RefreshViewAndDataFlow();
		}

		/// <summary>
		/// Clearing and re-assigning each item's ContentTemplateSelector makes WPF choose its
		/// template again, so items change between current, available and unavailable looks when
		/// page states change. Items whose container has not been generated are skipped.
		/// </summary>
		private void RefreshView()
		{
			foreach (WizardDialogPageWrapper pageWrap in itmPagesList.Items)
			{
				var listBoxItem = (ListBoxItem)itmPagesList.ItemContainerGenerator.ContainerFromItem(pageWrap);
				if (listBoxItem == null) continue;
				if (listBoxItem.ContentTemplateSelector == null) continue;
				var selector = listBoxItem.ContentTemplateSelector;
				listBoxItem.ClearValue(ListBoxItem.ContentTemplateSelectorProperty);
				listBoxItem.ContentTemplateSelector = selector;
			}

			MainFrame.Content = WizardState?.CurrentPage;
			RefreshButtons();
		}

		/// <summary>
		/// Pulls the ItemsSource and SelectedValue bindings from their sources again, because the
		/// page list or current page may have been replaced; the null check covers a list that does
		/// not exist yet.
		/// </summary>
		private void RefreshViewAndDataFlow()
		{
			if (itmPagesList != null)
			{
				var bindingExpr = BindingOperations.GetBindingExpressionBase(itmPagesList, ItemsControl.ItemsSourceProperty);
				if (bindingExpr != null)
					bindingExpr.UpdateTarget();

				bindingExpr = BindingOperations.GetBindingExpressionBase(itmPagesList, ListBox.SelectedValueProperty);
				if (bindingExpr != null)
					bindingExpr.UpdateTarget();
			}

			MainFrame.Content = WizardState?.CurrentPage;
			RefreshButtons();
		}

		/// <summary>
		/// Back and Next follow PreviousPage and NextPage, which are null when no neighbouring page
		/// can be reached; Finish needs every included page filled. Cancel is never touched here.
		/// </summary>
		private void RefreshButtons()
		{
			if (WizardState == null || WizardState.CurrentPage == null || WizardState.PagesCount == 0)
			{
				btnBack.IsEnabled = btnNext.IsEnabled = btnFinish.IsEnabled = false;
				return;
			}

			btnBack.IsEnabled = WizardState.PreviousPage != null;
			btnNext.IsEnabled = WizardState.NextPage != null;
			btnFinish.IsEnabled = WizardState.AllIsFilled;
		}

		public string HelpFilePath { get; set; }
		public string HelpTopic { get; set; }

		internal WizardDialogUI()
		{
			// DialogStyle is set while the selector resource does not exist yet, so the style is
			// handed to the selector again after InitializeComponent.
			DialogStyle = new WizardDialogStyle();
			InitializeComponent();
			PageNameTemplateSelector.Style = DialogStyle;

			HelpTopic = string.Empty;
			HelpFilePath = string.Empty;
		}

		/// <summary>
		/// Setting equal minimum and maximum fixes the frame at exactly this size, whatever the
		/// content of each page.
		/// </summary>
		internal void SetPageFrameSize(Size frameSize)
		{
			MainFrame.MaxHeight = MainFrame.MinHeight = frameSize.Height;
			MainFrame.MaxWidth = MainFrame.MinWidth = frameSize.Width;
		}

		/// <summary>
		/// Only a selection of a page other than the current one is reported, so a selection that
		/// just mirrors CurrentPage raises nothing. Scrolling to the item is tried only once
		/// containers exist.
		/// </summary>
		private void itmPagesList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count == 0) return;
			var selectedWrap = e.AddedItems[0] as WizardDialogPageWrapper;
			if (selectedWrap != null && WizardState != null && selectedWrap.Page != WizardState.CurrentPage)
				OnPageSelected(selectedWrap.Page);
			if (itmPagesList.ItemContainerGenerator.Status ==
	GeneratorStatus.ContainersGenerated)
			{
				var lbi = itmPagesList.ItemContainerGenerator.ContainerFromItem(e.AddedItems[0]);
				(lbi as FrameworkElement)?.BringIntoView();
			}
		}

		private void btnBack_Click(object sender, RoutedEventArgs e)
		{
			OnBackButtonClicked();
		}

		private void btnNext_Click(object sender, RoutedEventArgs e)
		{
			OnNextButtonClicked();
		}

		private void btnFinish_Click(object sender, RoutedEventArgs e)
		{
			OnFinishButtonClicked();
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			// A CancelButtonClicked handler that sets Cancel keeps the dialog open.
			if (!OnCancelButtonClicked())
				DialogResult = false;
		}

		private void HelpCommand_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(HelpFilePath) || string.IsNullOrEmpty(HelpTopic)) return;
			System.Windows.Forms.Help.ShowHelp(null, HelpFilePath, System.Windows.Forms.HelpNavigator.Topic, HelpTopic);
		}

		/// <summary>
		/// Help stays disabled until both HelpFilePath and HelpTopic are non-empty; the constructor
		/// sets both to empty strings.
		/// </summary>
		private void HelpCommand_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
		{
			if (string.IsNullOrEmpty(HelpFilePath) || string.IsNullOrEmpty(HelpTopic))
			{
				e.CanExecute = false;
				return;
			}
			e.CanExecute = true;
		}

		private void WizardDialogUI_Loaded(object sender, RoutedEventArgs e)
		{
			if (DialogStyle.FlowBarIsVisible == false)
				pnlDialogFlow.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// After the base handling, e.Cancel is replaced by the result of this class's own Closing
		/// event, which hides Window.Closing; with no handlers attached the window closes.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			e.Cancel = OnClosing();
		}

		public event CancelEventHandler Closing;
		private bool OnClosing()
		{
			if (Closing != null)
			{
				var args = new CancelEventArgs();
				Closing(this, args);
				return args.Cancel;
			}
			else
				return false;
		}
	}
}
