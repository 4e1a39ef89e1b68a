/*
 * Holds one wizard page, fixed at construction and read-only afterwards.
 */
using System.Windows;

namespace PrintEngine.UI.Common.WizardDialog
{
	public class WizardDialogPageWrapper
	{
		public BaseWizardDialogPage Page { get; private set; }

		public WizardDialogPageWrapper(BaseWizardDialogPage page)
		{
			Page = page;
		}
	}
}
