/*
 * Second wizard step, listing the chosen printers sorted by driver name; Commit raises Save and
 * Back raises GoToSelector for the owner to handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App.ViewModels
{
  public class PrinterCompatibilitySubstitutionPickerViewModel : BindableBase
  {
    private ICollection<PrinterComboBoxModel> _statementsPhrases;

    public event Action GoToSelector;

    public event Action Save;

    public ICommand CommitCommand { get; private set; }

    public string Title { get; private set; }

    public ICommand BackCommad { get; private set; }

    public ICollection<PrinterComboBoxModel> StatementPhrases
    {
      get { return _statementsPhrases; }
      set
      {
        _statementsPhrases = value;
        RaisePropertyChanged("StatementPhrases");
      }
    }

    public PrinterCompatibilitySubstitutionPickerViewModel(string title)
    {
      Title = title;
      CommitCommand = new DelegateCommand(Commit);
      BackCommad = new DelegateCommand(GoToPrevious);
    }

    public void Init(IEnumerable<PrinterComboBoxModel> wizardModels)
    {
      // ToList builds a new list, so rebinding or editing StatementPhrases does not change which
      // entries the passed collection holds; the entries themselves are shared.
      StatementPhrases = wizardModels.OrderBy(x => x.DriverName).ToList();
    }

    private void Commit()
    {
      Save();
    }

    private void GoToPrevious()
    {
      GoToSelector();
    }
  }
}
