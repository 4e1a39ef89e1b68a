/*
 * Wraps a printer combo-box entry as a compatibility row with an Exclude command. Running the
 * command passes this row to the callback supplied at construction, and that callback performs the
 * exclusion.
 */
using System;
using System.Windows.Input;
using TORVOVO.Presentation;
using Prism.Commands;

namespace TORVOVO.ManageParts.App.ViewModels
{
    public class TagPrinterCompatibilityViewModel : PrinterCompatibilityViewModel
    {
        private readonly Action<TagPrinterCompatibilityViewModel> _excludeAction;

        public TagPrinterCompatibilityViewModel(PrinterComboBoxModel statement, Action<TagPrinterCompatibilityViewModel> excludeAction)
            : base(statement)
        {
            _excludeAction = excludeAction;
            ExcludeCommand = new DelegateCommand(ExcludeCommandExecute);
        }

        public ICommand ExcludeCommand { get; private set; }

        private void ExcludeCommandExecute()
        {
            _excludeAction.Invoke(this);
        }
    }
}
