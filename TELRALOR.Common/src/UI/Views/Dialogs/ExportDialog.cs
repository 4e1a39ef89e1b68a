// Written for the build (the dialog's XAML is not in the code): the print history export window.
// Its view model (an IInitializer over IPrintHistoryService, picked by the original XAML) is not
// in the code, so the window opens without one.
using System.Windows;

namespace TELRALOR.Common.UI.Views.Dialogs
{
    public class ExportDialog : Window
    {
        public ExportDialog()
        {
            Title = "Export print history";
            Width = 400;
            Height = 300;
        }
    }
}
