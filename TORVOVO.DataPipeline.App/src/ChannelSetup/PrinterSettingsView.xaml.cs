/*
 * Provides a printer-selection page for a modal dialog and the view model behind it. The caller
 * sets ViewModel, which is just the DataContext, and Dialog. The save and discard commands take
 * the page as their IModalDialogContent parameter, so they can reach Dialog, set its DialogResult
 * to true or false and close it. RefreshAvailablePrinters fills the printer list.
 * SelectedPrinterName or SelectedPrinter picks one, and the picked driver name decides
 * PrinterDoubleSidedPossible. Saving is enabled only while a printer with a non-empty name is
 * selected.
 */
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace TORVOVO.DataPipeline.App.ChannelSetup;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using PrintEngine.PrinterServices;
using TORVOVO.DataPipeline.App;
using System.Management;
using PrintEngine.Common;
using System.Configuration;
using PrintEngine.Common.Framework;
/// <summary>
/// Interaction logic for PrinterSettingsView.xaml
/// </summary>
public partial class PrinterSettingsView : Page, IModalDialogContent
{
    /// <summary>
    /// Defaults to 10000 when neither markup nor code sets it.
    /// </summary>
    public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(int), 
        typeof(PrinterSettingsView), new PropertyMetadata(10000));
    public static DependencyProperty IsQuantitySpinnerEnabledProperty = DependencyProperty.Register("IsQuantitySpinnerEnabled", typeof(bool),
            typeof(PrinterSettingsView), new PropertyMetadata(true));

    public int MaxValue
    {
        get { return (int)GetValue(MaxValueProperty); }
        set { SetValue(MaxValueProperty, value); }
    }

    public bool IsQuantitySpinnerEnabled
    {
        get { return (bool)GetValue(IsQuantitySpinnerEnabledProperty); }
        set { SetValue(IsQuantitySpinnerEnabledProperty, value); }
    }

    //This is a callback used after the printer list has refreshed
    public Action OnPrinterListUpdated { get; set; }

    public PrinterSettingsView()
    {
        InitializeComponent();
    }

    public IModalDialog Dialog { get; set; }

    /// <summary>
    /// Reads back null when DataContext holds anything other than a PrinterSettingsViewModel.
    /// </summary>
    public PrinterSettingsViewModel ViewModel
    {
        get { return this.DataContext as PrinterSettingsViewModel; }
        set { this.DataContext = value; }
    }

}

/// <summary>
/// This class is the ViewModel for the printer settings.
/// It implements the INotifyPropertyChanged interface to allow for property changes to be detected.
/// </summary>
public partial class PrinterSettingsViewModel : Mvvm.ViewModel, INotifyPropertyChanged
{
    private bool _reverseOrder;
    private bool _printerDoubleSidedPossible;
    private bool _separatorAtStart;
    private bool _separatorAtEnd;
    private bool _verifyInstalledPart;
    private bool _shouldGenerateReprints;
    private bool _shouldShowPrintCopiesAndCheckboxes;
    private bool? _printerDuplicateData;
    private bool? _printerSide2Reverse;
    private ObservableCollection<PrinterComboBoxModel> _printers;
    private string _selectedPrinterName;
    private PrinterComboBoxModel _selectedPrinter;

    /// <summary>
    /// The setter only swaps the field and raises no notification; RefreshAvailablePrinters raises
    /// it itself after rebuilding.
    /// </summary>
    public ObservableCollection<PrinterComboBoxModel> Printers
    {
        get => _printers;
        set => _printers = value;
    }

    /// <summary>
    /// Assigning a name looks it up in Printers by exact, case-sensitive match and hands the result
    /// to SelectedPrinter, which overwrites the stored name again. A name not in the list ends up
    /// as an empty string with no selection. Printers must be filled first, since FirstOrDefault on
    /// a null list throws.
    /// </summary>
    public string SelectedPrinterName
    {
        get
        {
            return _selectedPrinterName;
        }
        set
        {
            _selectedPrinterName = value;
            SelectedPrinter = Printers.FirstOrDefault(p => p.PrinterName == value);
        }
    }

    /// <summary>
    /// Writes the name field directly rather than through SelectedPrinterName, so the two stay in
    /// step without another lookup.
    /// </summary>
    public PrinterComboBoxModel SelectedPrinter
    {
        get => _selectedPrinter;
        set
        {
            _selectedPrinter = value;
            if (_selectedPrinter != null)
            {
                _selectedPrinterName = _selectedPrinter.PrinterName;

                // The driver name is upper-cased before matching, so both fixed patterns match
                // regardless of case, and a null driver name becomes empty and matches neither.
                // The first pattern counts only at the start of the name; the second counts
                // anywhere in it.
                var driver = (_selectedPrinter.DriverName ?? string.Empty).ToUpperInvariant();
                PrinterDoubleSidedPossible = driver.StartsWith("CAB XD4M") || driver.Contains("BBP72");
            }
            else
            {
                _selectedPrinterName = string.Empty;
                PrinterDoubleSidedPossible = false;
            }

            // Raised on every assignment, including null, because CanSaveChanges depends only on
            // the selected printer.
            SaveChangesCommand.RaiseCanExecuteChanged();
        }
    }

    public bool ReverseOrder
    {
        get { return _reverseOrder; }
        set { SetProperty(ref _reverseOrder, value); }
    }

    public bool SeparatorAtStart
    {
        get { return _separatorAtStart; }
        set { SetProperty(ref _separatorAtStart, value); }
    }

    public bool SeparatorAtEnd
    {
        get { return _separatorAtEnd; }
        set { SetProperty(ref _separatorAtEnd, value); }
    }

    public bool VerifyInstalledPart
    {
        get { return _verifyInstalledPart; }
        set { SetProperty(ref _verifyInstalledPart, value); }
    }

    public bool ShouldGenerateReprints
    {
        get { return _shouldGenerateReprints; }
        set { SetProperty(ref _shouldGenerateReprints, value); }
    }
    
    public bool PrinterDoubleSidedPossible
    {
        get { return _printerDoubleSidedPossible; }
        set { SetProperty(ref _printerDoubleSidedPossible, value); }
    }

    public bool? PrinterDuplicateData
    {
        get { return _printerDuplicateData; }
        set { SetProperty(ref _printerDuplicateData, value); }
    }

    public bool? PrinterSide2Reverse
    {
        get { return _printerSide2Reverse; }
        set { SetProperty(ref _printerSide2Reverse, value); }
    }

    /// <summary>
    /// Starts at one copy.
    /// </summary>
    private int _labelCopies = 1;

    /// <summary>
    /// Raises change notification on every assignment, even when the value is unchanged, and
    /// applies no range check here.
    /// </summary>
    public int LabelCopies
    {
        get => _labelCopies;
        set
        {
            _labelCopies = value;
            NotifyPropertyChanged(nameof(LabelCopies));
        }

    }


    public bool ShouldShowPrintCopiesAndCheckboxes
    {
        get => _shouldShowPrintCopiesAndCheckboxes;
        set
        {
            _shouldShowPrintCopiesAndCheckboxes = value;
            NotifyPropertyChanged(nameof(ShouldShowPrintCopiesAndCheckboxes));
        }
    }

    /// <summary>
    /// The commands are created before anything else, because the SelectedPrinter setter calls
    /// SaveChangesCommand and would fail if it were still null.
    /// </summary>
    public PrinterSettingsViewModel() : base()
    {
        SaveChangesCommand = new Mvvm.Prism5.DelegateCommand<IModalDialogContent>(SaveChanges, CanSaveChanges);
        DiscardChangesCommand = new Mvvm.Prism5.DelegateCommand<IModalDialogContent>(DiscardChanges);
    }

    public Mvvm.Prism5.DelegateCommand<IModalDialogContent> SaveChangesCommand
    {
        get;
        private set;
    }

    public Mvvm.Prism5.DelegateCommand<IModalDialogContent> DiscardChangesCommand
    {
        get;
        private set;
    }

    /// <summary>
    /// A null content or dialog makes this a no-op and leaves the dialog open.
    /// </summary>
    private static void DiscardChanges(IModalDialogContent dlgContent)
    {
        if (dlgContent == null || dlgContent.Dialog == null)
        {
            return;
        }
        IModalDialog dialog = dlgContent.Dialog;
        dialog.DialogResult = false;
        dialog.Close();
    }

    /// <summary>
    /// Ignores its argument; a null selection or one with an empty name keeps Save disabled.
    /// </summary>
    private bool CanSaveChanges(IModalDialogContent dlgContent)
    {
        return this.SelectedPrinter != null && !String.IsNullOrEmpty(this.SelectedPrinter.PrinterName);
    }

    private void SaveChanges(IModalDialogContent dlgContent)
    {
        if (dlgContent == null || dlgContent.Dialog == null)
        {
            return;
        }
        try
        {
            // The copy count is sent as text, and any failure in the analytics call is swallowed,
            // so tracking cannot stop the dialog from closing.
            BWServiceLocator.Current.GetAnalyticsService()?.TrackEvent("Printer. Default Print Copies", LabelCopies.ToString(), null);
        }
        catch
        {
        }

        var dialog = dlgContent.Dialog;
        dialog.DialogResult = true;
        dialog.Close();
    }


    /// <summary>
    /// The printer's picture, as the shared printer services wrapper holds it for the driver name.
    /// </summary>
    private static byte[] GetPrinterImage(string driverName)
    {
        return BWServiceLocator.Current.GetInstance<TORVOVO.Common.Components.PrinterServicesWrapper>().GetPrinterImage(driverName);
    }

    public void RefreshAvailablePrinters()
    {
        RefreshAvailablePrinters(null, null);
    }
    /// <summary>
    /// Rebuilds the list into a new collection through the field, then raises change notification
    /// for Printers so bindings pick up the new list.
    /// </summary>
    public void RefreshAvailablePrinters(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
    {
        // A fresh collection is built each time, so no items from earlier refreshes are kept.
        this._printers = new ObservableCollection<PrinterComboBoxModel>();

        Printers printers = new Printers();
        Dictionary<string, object> dicOptions = new Dictionary<string, object>
        { { "IgnoreDriversWithDirectPrintSupport", IgnoreDriversWithDirectPrintSupport.Yes } };

        printers.RefreshInstalledPrinters(dicOptions, 0, 0);

        // The setting must read as true or false, since bool.Parse throws on a missing or other
        // value. When it is true, print-to-PDF drivers are kept as well.
        bool isPrinterToPdfIncludedByDefault = bool.Parse(ConfigurationSettings.AppSettings.Get("IncludePrintToPDF"));
        foreach (var printer in printers.InstalledPrinterNames)
        {
            // Don't contaminate the pipeline with Print to PDF printers.
            if (isPrinterToPdfIncludedByDefault || printers.GetPrintDriverName(printer) != "Microsoft Print To PDF")
            {
                var model = new PrinterComboBoxModel { PrinterName = printer };
                try
                {
                    // If the driver or image lookup throws, the model is still added with its
                    // printer name and whatever was set before the failure, such as a driver name
                    // with no image.
                    model.DriverName = printers.GetPrintDriverName(printer, dicOptions, 0, false);
                    model.ImageData = GetPrinterImage(model.DriverName);
                }
                catch
                {
                    // values will default
                }

                this._printers.Add(model);
            }
        }

        NotifyPropertyChanged(nameof(Printers));
    }

    /// <summary>
    /// Loads the image inside one BeginInit/EndInit block, because UriSource takes effect only when
    /// initialization ends.
    /// </summary>
    private static BitmapImage GetAsImage(Uri uri)
    {
        var bitmapImage = new BitmapImage();
        bitmapImage.BeginInit();
        bitmapImage.UriSource = uri;
        bitmapImage.EndInit();
        return bitmapImage;
    }

    /// <summary>
    /// Re-encodes the bitmap as PNG; a null bitmap yields an empty array rather than an exception.
    /// </summary>
    private static byte[] GetAsByteArray(BitmapImage bitmapImage)
    {
        if (bitmapImage == null)
        {
            return new byte[] { };
        }
        var imageBytes = new byte[] { };
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
        using (var memoryStream = new MemoryStream())
        {
            encoder.Save(memoryStream);
            imageBytes = memoryStream.ToArray();
        }
        return imageBytes;
    }

    /// <summary>
    /// NonSerialized on the backing field keeps subscribers out of any serialization of the view
    /// model.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Used by LabelCopies and ShouldShowPrintCopiesAndCheckboxes. The other properties notify
    /// through the base SetProperty instead of this event.
    /// </summary>
    protected void NotifyPropertyChanged(string propName)
    {
        if (this.PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propName));
    }


}
