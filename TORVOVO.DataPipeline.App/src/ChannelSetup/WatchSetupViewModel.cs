/*
 * Backs a modal dialog that sets up watching: a printer, a file extension from a fixed list and an
 * optional dedicated port. Validation lives in data-annotation attributes, and CanSaveChanges runs
 * them all at once, so each setter that changes a value re-queries whether Save is enabled. Config
 * should be set after Initialize has loaded Printers; with no list, the printer selection becomes
 * null. Cleanup removes the handler Initialize attached to the shared printer services wrapper.
 * Save and Discard only close the dialog with a true or false result.
 */
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.DataPipeline.App.Configuration;
using TORVOVO.DataPipeline.App.Mvvm;
using TORVOVO.DataPipeline.App.Mvvm.Prism5;
using TORVOVO.Presentation;
using PrintEngine.Common.Framework;
using PrintEngine.PrinterServices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace TORVOVO.DataPipeline.App.ChannelSetup;
public class WatchSetupViewModel : ViewModel
{
    private PrinterServicesWrapper _printerServicesWrapper;
    private ObservableCollection<PrinterComboBoxModel> _printers;
    private PrinterComboBoxModel _selectedPrinter;
    private bool _useDedicatedPort;
    /// <summary>
    /// Default shown in the port box; Config keeps it when the stored port is empty.
    /// </summary>
    private string _portNumber = "9104";
    private string _selectedFileExtension;
    /// <summary>
    /// Fixed choices for SelectedFileExtension; matching is exact, so the case must agree.
    /// </summary>
    private readonly List<string> _supportedFileExtensions = new List<string> { "txt", "csv", "tab" };

    public WatchSetupViewModel() : base()
    {
        SaveChangesCommand = new DelegateCommand<IModalDialogContent>(SaveChanges, CanSaveChanges);
        DiscardChangesCommand = new DelegateCommand<IModalDialogContent>(DiscardChanges);
        _printerServicesWrapper = BWServiceLocator.Current.GetInstance<PrinterServicesWrapper>();
    }

    /// <summary>
    /// Set-only. A stored port of "9200" fills PortNumber and ticks UseDedicatedPort; an empty one
    /// leaves PortNumber at its current value and unticks it. A stored extension outside the list,
    /// such as "xml", leaves SelectedFileExtension null, which then fails validation.
    /// </summary>
    internal DataPipelineConfig Config
    {
        set
        {
            if (value == null)
                throw new ArgumentNullException(nameof(Config));
        
            SelectedPrinter = Printers?.FirstOrDefault(p => p.PrinterName == value.WatchSetup.PrinterName);
            SelectedFileExtension = SupportedFileExtensions.FirstOrDefault(e => e == value.WatchSetup.FileExtension);
            if (!string.IsNullOrEmpty(value.WatchSetup.PortNumber))
            {
                PortNumber = value.WatchSetup.PortNumber;
            }
            UseDedicatedPort = !string.IsNullOrEmpty(value.WatchSetup.PortNumber);
        }
    }

    /// <summary>
    /// Whether PortNumber is valid depends on this flag, so a change here must also refresh whether
    /// Save is enabled.
    /// </summary>
    public bool UseDedicatedPort
    {
        get { return _useDedicatedPort; }
        set
        {
            if (SetProperty(ref _useDedicatedPort, value))
            {
                SaveChangesCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public ObservableCollection<PrinterComboBoxModel> Printers
    {
        get { return _printers; }
        set { SetProperty(ref _printers, value); }
    }

    [CustomValidation(typeof(WatchSetupViewModel), nameof(ValidateSelection))]
    public PrinterComboBoxModel SelectedPrinter
    {
        get { return _selectedPrinter; }
        set
        {
            if (SetProperty(ref _selectedPrinter, value))
            {
                SaveChangesCommand.RaiseCanExecuteChanged();
            }
        }
    }

    [CustomValidation(typeof(WatchSetupViewModel), nameof(ValidatePort))]
    public string PortNumber
    {
        get
        {
            return _portNumber;
        }
        set
        {
            if (SetProperty(ref _portNumber, value))
            {
                SaveChangesCommand.RaiseCanExecuteChanged();
            }
        }
    }

    [CustomValidation(typeof(WatchSetupViewModel), nameof(ValidateSelection))]
    public string SelectedFileExtension
    {
        get { return _selectedFileExtension; }
        set
        {
            if (SetProperty(ref _selectedFileExtension, value))
            {
                SaveChangesCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public IEnumerable<string> SupportedFileExtensions
    {
        get
        {
            return _supportedFileExtensions;
        }
    }

    public DelegateCommand<IModalDialogContent> SaveChangesCommand { get; private set; }

    public DelegateCommand<IModalDialogContent> DiscardChangesCommand { get; private set; }

    public void Initialize()
    {
        // Subscribing before reading the list means that a change raised after the read still
        // reaches OnPrinterListChanged.
        _printerServicesWrapper.PrinterListChanged += OnPrinterListChanged;
        Printers = _printerServicesWrapper.PrinterList;
        ValidateProperties();
    }


    /// <summary>
    /// Makes the wrapper rebuild its list, then reads it again; with no wrapper resolved, the
    /// null-conditional calls leave Printers null.
    /// </summary>
    public void RefreshAvailablePrinters(object sender, ExecutedRoutedEventArgs executedRoutedEventArgs)
    {
        _printerServicesWrapper?.RefreshPrinterServicesWrapper(PrinterConnections.All, RefreshInstalledPrintersMode.IncludeConnectedOnly, false);
        Printers = _printerServicesWrapper?.PrinterList;
    }

    /// <summary>
    /// Pairs with Initialize, since the wrapper keeps a reference to this handler until it is
    /// removed.
    /// </summary>
    public void Cleanup()
    {
        if (_printerServicesWrapper != null)
        {
            _printerServicesWrapper.PrinterListChanged -= OnPrinterListChanged;
        }
    }

    private void OnPrinterListChanged(object sender, PrinterChangedEventArgs e)
    {
        // The reassignment is queued on the dispatcher of the thread that raises the event rather
        // than run inline.
        Dispatcher.CurrentDispatcher.BeginInvoke((Action)(() =>
        {
            Printers = _printerServicesWrapper.PrinterList;
        }));
    }

    /// <summary>
    /// Ignores its argument. Passing true makes the validator run the property attributes, and the
    /// collected results are thrown away; only the pass or fail answer is used.
    /// </summary>
    private bool CanSaveChanges(IModalDialogContent dlgContent)
    {
        var context = new ValidationContext(this);
        var results = new List<ValidationResult>();
        return Validator.TryValidateObject(this, context, results, true);
    }

    /// <summary>
    /// A missing content or dialog makes this a no-op.
    /// </summary>
    private static void SaveChanges(IModalDialogContent dialogContent)
    {
        var dialog = dialogContent?.Dialog;

        if (dialog == null)
        {
            return;
        }

        dialog.DialogResult = true;
        dialog.Close();
    }

    private static void DiscardChanges(IModalDialogContent dialogContent)
    {
        IModalDialog dialog = dialogContent?.Dialog;
        if (dialog == null)
        {
            return;
        }

        dialog.DialogResult = false;
        dialog.Close();
    }

    /// <summary>
    /// Shared by the printer and extension properties. It tests value.ToString(), so a printer
    /// model passes unless its text is empty or whitespace.
    /// </summary>
    public static ValidationResult ValidateSelection(object value, ValidationContext context)
    {
        if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
        {
            return new ValidationResult("A selection is required.");
        }
        return ValidationResult.Success;
    }

    /// <summary>
    /// Checks run in order: with no dedicated port everything is skipped, even an empty value; then
    /// empty, non-numeric, the range 1024 to 49151, and a fixed reserved list. For example, "80"
    /// fails the range, "9100" fails as reserved, "9104" passes and "abc" gets the numeric message.
    /// Without a view model instance in the context, the checkbox test is skipped and the port is
    /// always checked.
    /// </summary>
    public static ValidationResult ValidatePort(string port, ValidationContext context)
    {
        var instance = context?.ObjectInstance as WatchSetupViewModel;
        if (instance != null && !instance.UseDedicatedPort)
        {
            return ValidationResult.Success; // Skip validation if the checkbox is not checked
        }

        if (string.IsNullOrEmpty(port))
        {
            return new ValidationResult("Port is required.");
        }

        if (int.TryParse(port, out var portNumber))
        {
            if (portNumber < 1024 || portNumber > 49151)
            {
                return new ValidationResult("Enter a valid port between 1024 and 49151.");
            }
            if (new[] { 8080, 5353, 9100, 9102 }.Contains(portNumber))
            {
                return new ValidationResult($"Port {portNumber} is reserved and cannot be used.");
            }
            return ValidationResult.Success;
        }
        return new ValidationResult("Enter a valid numeric port.");
    }
}
