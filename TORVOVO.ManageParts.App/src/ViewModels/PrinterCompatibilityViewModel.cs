/*
 * Base for printer rows, exposing the wrapped PrinterComboBoxModel's names for binding.
 */
using Prism.Mvvm;
using TORVOVO.Presentation;

namespace TORVOVO.ManageParts.App.ViewModels
{
  public abstract class PrinterCompatibilityViewModel : BindableBase
  {
    public PrinterCompatibilityViewModel(PrinterComboBoxModel printer)
    {
      Model = printer;
    }

    public string Printer
    {
      // Formatting turns a null PrinterName into an empty string, whereas Name returns null.
      get { return string.Format("{0}", Model.PrinterName); }
    }

    public string Name
    {
      get { return Model.PrinterName; }
    }

    public string DriverName
    {
      get { return Model.DriverName; }
    }

    internal PrinterComboBoxModel Model { get; private set; }
  }
}
