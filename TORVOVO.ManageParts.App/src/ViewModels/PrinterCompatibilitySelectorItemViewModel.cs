/*
 * Wraps one printer as a checkable row of the compatibility selector and calls back to its owner
 * whenever the check state changes.
 */
using System;
using TORVOVO.Presentation;
using TORVOVO.ManageParts.App.Resources;

namespace TORVOVO.ManageParts.App.ViewModels
{
  public class PrinterCompatibilitySelectorItemViewModel : PrinterCompatibilityViewModel
  {
    private bool _isSelected;
    private Action _isSelectedCallBaclk;

    public PrinterCompatibilitySelectorItemViewModel(PrinterComboBoxModel model, Action isSelectedCallBack)
        : base(model)
    {
      _isSelectedCallBaclk = isSelectedCallBack;
    }

    public string DriverName => Model.DriverName;

    public string Category => LocalizedResources.PrinterCompatibilitySelectorView_SubTitle;

    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        // The callback runs only on a real change and before PropertyChanged, so the owner's state
        // is already updated when the binding refreshes.
        if (value != _isSelected)
        {
          _isSelected = value;
          if (_isSelectedCallBaclk != null)
          {
            _isSelectedCallBaclk.Invoke();
          }

          RaisePropertyChanged("IsSelected");
        }
      }
    }

    public bool IsHasSubstitution => false;
  }
}
