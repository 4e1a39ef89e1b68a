// Written for the build: the page picked in the wizard's page list (WizardDialogUI.PageSelected).
using System;

namespace PrintEngine.UI.Common.WizardDialog
{
    public class PageSelectedEventArgs : EventArgs
    {
        public BaseWizardDialogPage SelectedPage { get; private set; }

        public PageSelectedEventArgs(BaseWizardDialogPage selectedPage)
        {
            SelectedPage = selectedPage;
        }
    }
}
