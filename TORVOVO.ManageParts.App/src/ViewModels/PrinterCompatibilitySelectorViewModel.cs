/*
 * Lets the user choose which supported printers a part is compatible with, and writes that choice
 * back into a shared collection. The constructor keeps only supported Syranex printers. Init must
 * then be given the current collection, whose entries pre-check the matching rows. Each check
 * change recomputes CompletionRequred through the row callback. Commit merges the selection into
 * that same collection and raises GoToPicker or Save, so each event the commands raise needs a
 * subscriber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using TORVOVO.Common.Components;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App.ViewModels
{
  public class PrinterCompatibilitySelectorViewModel : BindableBase
  {
    private string _searchText;
    private bool _completionRequred;
    private PrinterCompatibilitySelectorItemViewModel _highlightedItem;
    private IEnumerable<PrinterComboBoxModel> _wizardModels;

    public event Action GoToPicker;

    public event Action Save;

    public event Action Cancel;

    public string Title { get; set; }

    public ICommand CancelCommand { get; private set; }

    public ICommand CommitCommand { get; private set; }

    public IEnumerable<PrinterCompatibilitySelectorItemViewModel> PrinterItems { get; set; }

    public PrinterCompatibilitySelectorItemViewModel HighlightedItem
    {
      get
      {
        return _highlightedItem;
      }
      set
      {
        if (value != _highlightedItem)
        {
          _highlightedItem = value;
          RaisePropertyChanged("HighlightedItem");
        }
      }
    }

    public bool CompletionRequred
    {
      get { return _completionRequred; }
      set
      {
        if (value != _completionRequred)
        {
          _completionRequred = value;
          RaisePropertyChanged("CompletionRequred");
        }
      }
    }

    public string SearchText
    {
      get
      {
        return _searchText;
      }
      set
      {
        if (value != _searchText)
        {
           // A null search keeps the current highlight; otherwise the first row whose Printer
           // contains the text, ignoring case, is highlighted, or null if none does. An empty
           // string matches at index 0, so it highlights the first row.
           HighlightedItem = value == null ? 
               HighlightedItem : 
               PrinterItems.FirstOrDefault(s => s.Printer.IndexOf(value, StringComparison.OrdinalIgnoreCase) != -1);

          _searchText = value;
          RaisePropertyChanged("SearchText");
        }
      }
    }

    public PrinterCompatibilitySelectorViewModel(ICollection<PrinterComboBoxModel> statements, string title)
    {
      {
        Title = title;

        // Every row gets the same callback; it reads PrinterItems when it runs, so after the
        // reassignment below it sees only the filtered rows.
        PrinterItems = statements.Select(h => new PrinterCompatibilitySelectorItemViewModel(h, NeedCompleationPhraseFound)).ToArray();
        var supportedPrinters = FilteringPrinters.GetSupportedPrinterNames().Where(p=>!p.Contains("J1000")).ToList();

        // Only printers with IsSyranex set whose driver name is in the supported list are kept,
        // sorted by driver name.
        PrinterItems = PrinterItems.
          Where(printer => printer.Model.IsSyranex && supportedPrinters.Contains(printer.DriverName)).OrderBy(x => x.DriverName).ToList();
      }
      CommitCommand = new DelegateCommand(CommitExecute);
      CancelCommand = new DelegateCommand(CancelExecute);
    }

    public void Init(IEnumerable<PrinterComboBoxModel> wizardModels)
    {
      // The collection is kept for UpdateWizardModel, which adds to it and removes from it in
      // place, so it must be an ICollection that accepts changes.
      _wizardModels = wizardModels;
      foreach (var item in PrinterItems)
      {
        // Rows are matched by driver name, and each changed check also fires the row callback.
        item.IsSelected = wizardModels.Any(t => t.DriverName == item.DriverName);
      }
    }

    private void NeedCompleationPhraseFound()
    {
      CompletionRequred = PrinterItems.Any(h => h.IsSelected && h.IsHasSubstitution);
    }

    private void CommitExecute()
    {
      UpdateWizardModel();

      if (CompletionRequred)
      {
        GoToPicker();
        return;
      }

      Save();
    }

    private void CancelExecute()
    {
      Cancel();
    }

    private void UpdateWizardModel()
    {
      var selectedSyranexModels = PrinterItems.Where(statement => statement.IsSelected);
      // For example, with collection {A, B} and checked rows {B, C}, C is added as a copy of its
      // row's model and A is removed, leaving {B, C}.
      foreach (var internalItem in selectedSyranexModels)
      {
        if (!_wizardModels.Any(model => model.DriverName == internalItem.DriverName))
        {
          var addingInternalItem = new PrinterComboBoxModel();

          addingInternalItem.DriverName = internalItem.DriverName;
          addingInternalItem.PrinterFriendlyName = internalItem.Model.PrinterFriendlyName;
          addingInternalItem.PrinterName = internalItem.Model.PrinterName;
          addingInternalItem.IsSyranex = internalItem.Model.IsSyranex;
          addingInternalItem.IsDirectPrinter = internalItem.Model.IsDirectPrinter;
          addingInternalItem.ImageData = internalItem.Model.ImageData;
          addingInternalItem.Location = internalItem.Model.Location;
          addingInternalItem.Status = internalItem.Model.Status;
          addingInternalItem.PrinterId = internalItem.Model.PrinterId;
          ((ICollection<PrinterComboBoxModel>)_wizardModels).Add(addingInternalItem);
        }
      }

      // ToList takes a snapshot of the collection, because removing from it while enumerating it
      // directly would throw.
      foreach (var externalModel in _wizardModels.ToList())
      {
        if (!selectedSyranexModels.Any(md => md.DriverName == externalModel.DriverName))
        {
          ((ICollection<PrinterComboBoxModel>)_wizardModels).Remove(externalModel);
        }
      }
    }
  }
}
