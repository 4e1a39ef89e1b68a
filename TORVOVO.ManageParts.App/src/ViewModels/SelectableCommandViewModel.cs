/*
 * A titled command entry that can be selected and carries arbitrary content.
 */
using System;

namespace TORVOVO.ManageParts.App.ViewModels
{
  public class SelectableCommandViewModel : ApplicationViewModel
  {
    private bool _isSelected;

    public SelectableCommandViewModel(string title, string automationId) : base(title, automationId) {}

    public bool IsSelected
    {
      get { return _isSelected; }
      set
      {
        if (_isSelected != value)
        {
          _isSelected = value;
          RaisePropertyChanged("IsSelected");
        }
      }
    }

    public object Content { get; set; }

    public int AsInteger(double? value)
    {
      // Math.Round rounds halves to even, so 2.5 part units become 2 and 3.5 become 4.
      return (int)Math.Round(value.ToPartUnits(UnitOfMeasure));
    }
  }
}
