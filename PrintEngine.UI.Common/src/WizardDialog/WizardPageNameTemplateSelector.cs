/*
 * Picks the template for each page name in the wizard list: current page, available page, or
 * unavailable page for anything else, including non-wrapper items and a missing state. With no
 * style it returns null.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrintEngine.UI.Common.WizardDialog
{
	internal class WizardPageNameTemplateSelector : DataTemplateSelector
	{
		public WizardDialogStyle Style { get; set; }
		public WizardState State { get; set; }
		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			if (Style == null) return null;
			if (State == null) return Style.UnavailablePageTemplate;
			if ((item is WizardDialogPageWrapper) == false) return Style.UnavailablePageTemplate;
			var page = (item as WizardDialogPageWrapper).Page;
			if (page == State.CurrentPage) return Style.CurrentPageTemplate;
			if (State.IsPageAvailable(page)) return Style.AvailablePageTemplate;

			return Style.UnavailablePageTemplate;
		}
	}
}
