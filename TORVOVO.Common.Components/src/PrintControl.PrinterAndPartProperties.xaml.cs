/*
 * Holds the bindable state of the print control: the selected printer, the installed supplies and
 * part, and the flags that show or hide its sub-controls, plus the setup entry points. The
 * SelectedPrinter setter does most of the work. On a real change it resets printer-dependent
 * options and, when asked, restores default print adjustments. It then shows or hides the
 * double-sided options, restarts printer monitoring, refreshes button states and the ink cartridge
 * control, and remaps the file before raising its notifications. Most other properties store a
 * backing field and raise PropertyChanged, and some also re-raise a derived Visibility property.
 * InitializeControl assigns the printer services that the setter and BiDiPartInfoVisibility depend
 * on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shell;
using System.Windows.Threading;
using GraphicManager;
using ImageProcessing;
using log4net;
using Microsoft.Win32;
using TORVOVO.Common.Components.Helpers;
using TORVOVO.Enterprise.Contracts;
using TORVOVO.Licensing;
using TORVOVO.MEF;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Helpers;
using Ninject;
using Ninject.Infrastructure.Language;
using PrintEngine.Common.Framework;
using PrintEngine.Common;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.PrinterServices;
using PrintEngine.PrinterServices.Caltenor;
using CartridgeType = PrintEngine.PrinterServices.Caltenor.CartridgeType;
using PrintEngine.PrinterSpecificInfo;
using PrintEngine.Renderers;
using PrintEngine.UDF;
using TORVOVO.Common.Components.AEPPSupport;
using System.Timers;
using TORVOVO.Core;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using TORVOVO.Core.Application;
using TORVOVO.CommonData;
using System.Windows.Controls.Primitives;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for PrintControl.xaml
    /// </summary>
    public partial class PrintControl : VELMENIXUserControl, INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Setting this property runs a fixed sequence of resets and UI updates. Later steps read
        /// flags and options that earlier steps have just written, so the order of the statements
        /// matters.
        /// </summary>
        public PrinterComboBoxModel SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                // Returns early when the same printer (or null again) is assigned, so none of the
                // resets, monitoring restarts or notifications below run. The static
                // Equals(object, object) handles a null on either side.
                if (Equals(_selectedPrinter, value))
                {
                    return;
                }

                // The old driver name must be captured before the field is overwritten so the two
                // reset calls below can compare the old and new printers. It is null when no
                // printer was selected before.
                string oldSelectedPrinterDriverName = _selectedPrinter?.DriverName;
                
                _selectedPrinter = value;
                // Both reset helpers receive the old and new driver names. Either name can be
                // null, for example on the first selection or when the selection is cleared.
                ResetPrintModeOnInkjetFamilyChange(oldSelectedPrinterDriverName, _selectedPrinter?.DriverName);
                ResetCutOptionOnPrinterChange(oldSelectedPrinterDriverName, _selectedPrinter?.DriverName);
                // The factory picks an options handler for the new printer. Any result other than
                // ExtendedPrintOptionsNotSupported marks the printer as an extended-options
                // printer, and later steps (advanced defaults, "use printer settings") depend on
                // that flag.
                ExtendedPrintOptions = ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter(SelectedPrinter);
                _isExtendedPrintOptionsPrinter = !(ExtendedPrintOptions is ExtendedPrintOptionsNotSupported);

                // Restores default print adjustments only when this flag is set. Otherwise the
                // current PrintOptions values carry over to the newly selected printer.
                if (_resetPrintAdjustmentsOnSelectedPrinterChanged)
                {
                    // A fresh PrintOptions supplies the defaults. The part info and
                    // labels-to-print from the current options are carried into it so the reset
                    // does not drop the loaded part or the label selection.
                    PrintOptions defaultPrintOptions = new PrintOptions();
                    // The copy count is reset to 1 in both the landscape and the portrait layouts,
                    // because each layout has its own copies control.
                    printControlLandscape.printCopiesControl.integerUpDown.Value = 1;
                    printControlLandscape.printCopiesControl.PrintCopiesComboBox.SelectedIndex = 1;
                    printControlPortrait.printCopiesControl.integerUpDown.Value = 1;
                    printControlPortrait.printCopiesControl.PrintCopiesComboBox.SelectedItem = 1;

                    defaultPrintOptions.LabelPartInfo = PrintOptions.LabelPartInfo;
                    defaultPrintOptions.LabelsToPrint = PrintOptions.LabelsToPrint;

                    // Extended printers first get their advanced defaults from the printer
                    // services. The current post-print settings (energy, speed, modes, accessory,
                    // cut/perf rows, end-of-job cut and the use-printer-settings flag) are then
                    // copied back over those defaults, so the user's post-print choices survive
                    // the reset.
                    if (_isExtendedPrintOptionsPrinter)
                    {
                        ExtendedPrintOptions.GetAdvancedSettingsPrintOptions(_selectedPrinter, _printerServices, defaultPrintOptions);

                        defaultPrintOptions.PostPrintEnergyValue = PrintOptions.PostPrintEnergyValue;
                        defaultPrintOptions.PostPrintSpeedValue = PrintOptions.PostPrintSpeedValue;
                        defaultPrintOptions.PostPrintUserSelectedMode = PrintOptions.PostPrintUserSelectedMode;
                        defaultPrintOptions.PostPrintUserSelectedPeelMode = PrintOptions.PostPrintUserSelectedPeelMode;
                        defaultPrintOptions.PostPrintAccessoryTypeInstalled = PrintOptions.PostPrintAccessoryTypeInstalled;
                        defaultPrintOptions.PostPrintCutAfterRowValue = PrintOptions.PostPrintCutAfterRowValue;
                        defaultPrintOptions.PostPrintPerfAfterRowValue = PrintOptions.PostPrintPerfAfterRowValue;
                        defaultPrintOptions.EndOfJobCutOption = PrintOptions.EndOfJobCutOption;

                        defaultPrintOptions.PostPrintUsePrinterSettings = PrintOptions.PostPrintUsePrinterSettings;
                    }

                    // The merged defaults are written into the existing PrintOptions instance
                    // rather than assigned through the PrintOptions setter. Holders of that
                    // instance keep the same object, and no PrintOptions change notification is
                    // raised here.
                    defaultPrintOptions.CopyTo(PrintOptions);
                }

                // Both flags are recomputed from the new driver name on every change. When no
                // printer is selected, the helpers receive a null driver name.
                IsJ7300Printer = PrintEngine.Printing.Common.IsSyranexJ7300Printer(_selectedPrinter?.DriverName);
                IsEnhancedInkjetPrinter = PrintEngine.Printing.Common.IsEnhancedColorFeatureInkjetPrinter(_selectedPrinter?.DriverName);

                // The warning icon is shown only for a J7300 that is selected as a direct printer.
                ShowJ7300DriverWarningIcon = _selectedPrinter != null && IsJ7300Printer && _selectedPrinter.IsDirectPrinter;

                // J7300 driver defaults are loaded only when no common settings exist and the
                // J7300 goes through the Windows spooler. In every other case the cached J7300
                // driver values are cleared to null so values from a previous printer do not leak
                // into this one.
                if (_commonSettings == null && IsJ7300Printer && !_selectedPrinter.IsDirectPrinter)
                {
                    LoadJ7300DriverDefaults(PrintOptions);
                }
                else
                {
                    _isJ7300DriverMirroredPrint = null;
                    _isJ7300DriverRotated180 = null;
                    _j7300DriverCutOption = null;
                }

                // A printer entry with no driver name and an empty id, while a design is loaded,
                // triggers a lookup of the design's own printer. If that printer supports offline
                // print-to-file and the user has used that feature before, the selection is
                // replaced with the "Print to File" entry. From here on, code that reads
                // _selectedPrinter sees that replacement, while code that reads value still sees
                // the entry that was passed in.
                if (value != null && value.DriverName == null)
                {
                    if (value.PrinterId.Equals(Guid.Empty) && LabelDesignFile != null)
                    {
                        PrinterComboBoxModel designAssignedPrinter = PrintersSource.FindMatchingPrinter(LabelDesignFile.PrinterName, LabelDesignFile.PrinterDriverName);

                        if (_printerServices.IsSupportOfflinePrintToFile(designAssignedPrinter) && _commonSettings.HasUsedOfflinePrintToFile)
                        {
                            _selectedPrinter = PrintersSource.FindMatchingPrinter("Print to File", "Print to File");
                        }
                    }
                }

                // The print-to-both-sides options are shown in both layouts only for the listed
                // printer families. They are hidden when no printer is selected or its driver name
                // is null.
                if (_selectedPrinter != null && _selectedPrinter.DriverName != null)
                {
                    if (PrintEngine.Printing.Common.IsBBP72FamilyPrinter(_selectedPrinter.DriverName) || PrintEngine.Printing.Common.IsBradyi5300Printer(_selectedPrinter.DriverName) 
                        || PrintEngine.Printing.Common.IsBradyi3311Printer(_selectedPrinter.DriverName)
                        || PrintEngine.Printing.Common.IsBradyi4311Printer(_selectedPrinter.DriverName)
                        || PrintEngine.Printing.Common.IsBradyi5311Printer(_selectedPrinter.DriverName)
                        || PrintEngine.Printing.Common.IsBradyi7500Printer(_selectedPrinter.DriverName))
                    {
                        printControlPortrait.sideToPrintControl.ShowPrintToBothSideOptions();
                        printControlLandscape.sideToPrintControl.ShowPrintToBothSideOptions();
                    }
                    else
                    {
                        printControlPortrait.sideToPrintControl.HidePrintToBothSideOptions();
                        printControlLandscape.sideToPrintControl.HidePrintToBothSideOptions();
                    }
                }
                else
                {
                    printControlPortrait.sideToPrintControl.HidePrintToBothSideOptions();
                    printControlLandscape.sideToPrintControl.HidePrintToBothSideOptions();
                }

                if (_selectedPrinter != null)
                {
                    string driverName = _selectedPrinter.DriverName;

                    if (driverName != null)
                    {
                        // These values are applied only for extended-options printers whose
                        // options currently say "use printer settings".
                        if (_isExtendedPrintOptionsPrinter && PrintOptions.PostPrintUsePrinterSettings)
                        {
                            // if the printer preferences is "Use Printer Setting" then 
                            // set default value instead of unchecking the checkbox which causes other events register to the event handler to be affected.
                            PrintOptions.PostPrintPrnHeaderUserOption = "SetByPrinter";
                            PrintOptions.PostPrintEnergyValue = 255;
                            PrintOptions.PostPrintSpeedValue = 0;
                        }

                        // The lower-print-head checkbox is shown only for the BBP72 Plus. When
                        // there is no printer or no driver name, this flag is not touched and
                        // keeps its previous value.
                        if (PrintEngine.Printing.Common.IsBBP72PlusPrinter(driverName))
                        {
                            ShowLowerPrintHeadDisabledCheckbox = true;
                        }
                        else
                        {
                            ShowLowerPrintHeadDisabledCheckbox = false;
                        }
                    }
                }

                // Receives value, which is the entry passed in, even if the "Print to File"
                // substitution above replaced _selectedPrinter.
                UpdatePrinterInfoButtonVisibility(value);

                // An existing monitoring session is kept only when the new printer has the same
                // printer name. Otherwise, including when the selection is cleared, the session is
                // stopped and dropped so that a new one can start below.
                if (_monitoringEngineServiceSession != null)
                {
                    if (value == null || _monitoringEngineServiceSession.PrinterName != value.PrinterName)
                    {
                        _monitoringEngineServiceSession.Stop();
                        _monitoringEngineServiceSession = null;
                    }
                }

                // A new session starts only when none is running and the services report that this
                // printer can be monitored. The WinUSB driver check is queued on the current
                // thread's dispatcher at Normal priority, so it runs after this setter has
                // returned. Offline status is initialised on the landscape layout's info button
                // before monitoring starts.
                if (_monitoringEngineServiceSession == null && value != null &&
                    _printerServices.CanThisPrinterBeMonitored(value.PrinterName))
                {
                    Dispatcher.CurrentDispatcher.BeginInvoke(new Action(
                        () => _printerServices.CheckForWinUSBDriverInstallation(value.PrinterName, _uiService)),
                        DispatcherPriority.Normal);
                    printControlLandscape.printerSelectionControl.PrinterInfoButton.ViewModel
                        .InitializeOfflinePrinterStatus(value.PrinterName, value.PrinterNameWithIndex);
                    _monitoringEngineServiceSession = _printerServices.StartMonitoringThisPrinter(value.PrinterName);
                }

                // Reset the 'Force BiDi Part Info hide' flag to allow the BiDi Info button IsEnabled to be updated in BidiInfo_DataChanged.
                ForceBiDiPartInfoCollapsed = false;

                // Reflect the "enable" state of some controls on the selection of a printer.
                sentToBatchPrintBtn.IsEnabled = GetBatchPrintButtonEnabledFlag();
                // Advanced settings are disabled only for the print-to-file printer id. See
                // GetAdvancedSettingsButtonEnabledFlag.
                advancedSettingsButton.IsEnabled = GetAdvancedSettingsButtonEnabledFlag();

                // The design's alternate colour id is applied only when the helper accepts it for
                // the current ColorType. new Guid(string) throws FormatException if the stored id
                // is not a valid Guid string.
                if (LabelDesignFile != null && AlternateColorHelper.UseAlternateColorSet(ColorType, LabelDesignFile.AlternateColorId))
                {
                    PrintOptions.AlternateColorSetId = new Guid(LabelDesignFile.AlternateColorId);
                }

                // The previous IsUpdatingPrintControl value is saved and restored instead of being
                // set back to false. If this setter runs inside UpdateControl, which has already
                // set the flag to true, the flag stays true for the rest of that update.
                var previousIsUpdatingPrintControl = IsUpdatingPrintControl;
                IsUpdatingPrintControl = true;
                // If no printer is selected, the design's driver name is used, or null when no
                // design is loaded.
                SetupInkCartridgeControl(_selectedPrinter == null ? LabelDesignFile?.PrinterDriverName : _selectedPrinter.DriverName, ColorType, PrintOptions.AlternateColorSetId);
                IsUpdatingPrintControl = previousIsUpdatingPrintControl;

                // File mappings are updated only when this flag is set, and never for the "Print
                // to File" driver. A null printer or null driver name still leads to an update.
                if (_updatePrinterMappingsOnSelectedPrinterChanged)
                {
                    if (_selectedPrinter?.DriverName == null || !_selectedPrinter.DriverName.Equals("Print to File"))
                    {
                        UpdateMappingForFile();
                    }
                }

                // check if the printer shares a supply item with the other installed printers and disable print if it does.
                ProcessInstalledPrinterSupply();

                // Runs after the printer fields and BiDi state are in place, because it reads
                // SelectedPrinter and BiDiInfo.
                SetLabelDesignFileI7500Dpi();

                SetInkjectPrintQualityControlVisibility();

                // Caches print-engine version and font support for the current SelectedPrinter,
                // which may be the "Print to File" substitute.
                AEPPSupportHelper.CacheAeppPrintEngineVersionAndSupportedFonts(SelectedPrinter, _printerServices);

                // Notifications are raised last so that bound controls read the fully updated
                // state. BiDiPartInfoVisibility is raised as well because its getter depends on
                // SelectedPrinter.
                NotifyPropertyChanged(nameof(SelectedPrinter));
                NotifyPropertyChanged(nameof(BiDiPartInfoVisibility));
            }
        }

        /// <summary>
        /// Writes the printer-reported resolution into the loaded design only for an i7500 with
        /// BiDi info available. A DotsPerInch of 0, or no design loaded, leaves the design's
        /// PrinterDPI unchanged.
        /// </summary>
        private void SetLabelDesignFileI7500Dpi()
        {
            if (PrintEngine.Printing.Common.IsBradyi7500Printer(SelectedPrinter?.DriverName)
                && BiDiInfo != null && BiDiInfo.DotsPerInch != 0 && LabelDesignFile != null)
            {
                LabelDesignFile.PrinterDPI = BiDiInfo.DotsPerInch;
            }
        }

        /// This flag determine if direct printing to windows printer is enabled to show J7300 driver warning. This does
        /// not mean that it is not a windows spooler printer, just that user will have option to print direct or not.
        public bool ShowJ7300DriverWarningIcon
        {
            get { return _showJ7300DriverWarningIcon; }
            set
            {
                if (value == _showJ7300DriverWarningIcon)
                    return;

                _showJ7300DriverWarningIcon = value;
                NotifyPropertyChanged(nameof(ShowJ7300DriverWarningIcon));
            }
        }
        /// <summary>
        /// Bound open state of the J7300 driver warning popup. Notification is raised only on an
        /// actual change.
        /// </summary>
        public bool J7300DriverWarningPopupOpen
        {
            get { return _j7300DriverWarningPopupOpen; }
            set
            {
                if (value == _j7300DriverWarningPopupOpen)
                    return;

                _j7300DriverWarningPopupOpen = value;
                NotifyPropertyChanged(nameof(J7300DriverWarningPopupOpen));
            }
        }

        /// <summary>
        /// The printer list source is replaced by InitializeControl. This setter notifies even when
        /// the same instance is assigned again.
        /// </summary>
        public PrinterListSource PrintersSource
        {
            get { return _printersSource; }
            set
            {
                _printersSource = value;
                NotifyPropertyChanged(nameof(PrintersSource));
            }
        }

        /// <summary>
        /// Event raised before the print action is invoked. This gives the creator a chance to respond before the printing process
        /// begins.
        /// </summary>
        public event CancelEventHandler OnBeforePrint;

        /// <summary>
        /// Event raised after the print action is invoked and all print processes have been completed.
        /// </summary>
        public event EventHandler OnAfterPrint;

        /// <summary>
        /// Skips the notification when the same options object (by ==) is assigned again. The
        /// SelectedPrinter setter changes this object's contents in place and does not go through
        /// this setter.
        /// </summary>
        public PrintEngine.Printing.PrintOptions PrintOptions
        {
            get { return _printOptions; }
            set
            {
                if (_printOptions == value)
                    return;
                _printOptions = value;
                NotifyPropertyChanged(nameof(PrintOptions));
            }
        }

        public PrintControlOrientation ControlOrientation
        {
            get { return _controlOrientation; }
            set
            {
                _controlOrientation = value;
                NotifyPropertyChanged(nameof(ControlOrientation));
            }
        }

        public ReversablePrintRange PrintRange
        {
            get { return _printRange; }
            set
            {
                _printRange = value;
                NotifyPropertyChanged(nameof(PrintRange));
            }
        }

        public List<ReversablePrintRange> CustomPrintRanges
        {
            get { return _customPrintRanges; }
            set
            {
                if (_customPrintRanges == value)
                    return;

                _customPrintRanges = value;
                NotifyPropertyChanged(nameof(CustomPrintRanges));
            }
        }

        /// <summary>
        /// Always stores the value, re-applies the side-to-print options and notifies, even if the
        /// value is unchanged.
        /// </summary>
        public SideToPrintCombination SelectedSideToPrintCombination
        {
            get => _selectedSideToPrintCombination;
            set
            {
                _selectedSideToPrintCombination = value;

                // The choice is persisted to common settings only for the double-sided-capable
                // families listed here, and only when the current part is double-sided. For other
                // printers or parts, the value stays in memory only.
                if (_selectedPrinter != null && _selectedPrinter.DriverName != null)
                {
                    if (PrintEngine.Printing.Common.IsBBP72FamilyPrinter(_selectedPrinter.DriverName) || 
                        PrintEngine.Printing.Common.IsBradyi5300Printer(_selectedPrinter.DriverName) ||
                        PrintEngine.Printing.Common.IsBradyi3311Printer(_selectedPrinter.DriverName) ||
                        PrintEngine.Printing.Common.IsBradyi4311Printer(_selectedPrinter.DriverName) ||
                        PrintEngine.Printing.Common.IsBradyi5311Printer(_selectedPrinter.DriverName) ||
                        PrintEngine.Printing.Common.IsBradyi7500Printer(_selectedPrinter.DriverName))
                    {
                        // This requires PrintOptions and its LabelPartInfo to be non-null whenever
                        // a double-sided-capable printer is selected.
                        if (PrintOptions.LabelPartInfo.IsDoubleSided)
                        {
                            _commonSettings.SideToPrintCombination = value;
                            _commonSettings.SaveToStorage();
                        }
                    }
                }

                // Runs after the field is set, so SetSideToPrintOptions reads the new combination.
                SetSideToPrintOptions();
                NotifyPropertyChanged(nameof(SelectedSideToPrintCombination));
            }
        }

        public LabelPartInfo InstalledPart
        {
            get { return _installedPart; }
            set
            {
                _installedPart = value;
                NotifyPropertyChanged(nameof(InstalledPart));
            }
        }

        public RibbonInfo InstalledRibbon
        {
            get { return _installedRibbon; }
            set
            {
                if (_installedRibbon == value)
                    return;

                _installedRibbon = value;
                NotifyPropertyChanged(nameof(InstalledRibbon));
            }
        }

        /// <summary>
        /// Notifies only when the cut capability actually changes.
        /// </summary>
        public ECutCapability InstalledCutCapability
        {
            get { return installedCutCapability; }
            set
            {
                if (installedCutCapability != value)
                {
                    installedCutCapability = value;
                    NotifyPropertyChanged(nameof(InstalledCutCapability));
                }
            }
        }

        /// <summary>
        /// Setting this also swaps the combo box text between the "just what you selected" and "no
        /// labels selected" resources, which raises that property's own notification.
        /// </summary>
        public bool PrintSelectionEnabled
        {
            get { return _printSelectionEnabled; }
            set
            {
                _printSelectionEnabled = value;
                NotifyPropertyChanged(nameof(PrintSelectionEnabled));
                PrintSelectionComboBoxText = (value) ? Properties.Resources.PrintControl_PrintSelectionEnabled_JustWhatYouSelected : Properties.Resources.PrintControl_PrintSelectionEnabled_NoLabelsSelected;
            }
        }

        public CounterInTemplateXML CounterInTemplateXML
        {
            get { return _counterInTemplateXML; }
            set
            {
                if (_counterInTemplateXML == value)
                    return;
                _counterInTemplateXML = value;
                NotifyPropertyChanged(nameof(CounterInTemplateXML));
            }
        }

        /// <summary>
        /// If set to true the LabelsToPrintControl will be hidden. This is independant from the LabelsToPrintControlVisibility property.
        /// </summary>
        public bool ForceLabelsToPrintControlCollapsed
        {
            get { return _forceLabelsToPrintControlCollapsed; }
            set
            {
                // The flag notifies LabelsToPrintControlVisibility as well, because that getter
                // reads it.
                _forceLabelsToPrintControlCollapsed = value;
                NotifyPropertyChanged(nameof(ForceLabelsToPrintControlCollapsed));
                NotifyPropertyChanged(nameof(LabelsToPrintControlVisibility));
            }
        }

        /// <summary>
        /// Overrides the LabelsToPrintControlVisibility property if set by the user.
        /// </summary>
        public Visibility LabelsToPrintControlVisibility
        {
            // The force flag takes priority. While it is true, the getter returns Collapsed
            // whatever was stored. The setter still stores the underlying value, so that value
            // reappears once the flag is cleared.
            get { return _forceLabelsToPrintControlCollapsed == false ? _labelsToPrintControlVisibility : Visibility.Collapsed; }
            set
            {
                _labelsToPrintControlVisibility = value;
                NotifyPropertyChanged(nameof(LabelsToPrintControlVisibility));
            }
        }

        /// <summary>
        /// if this property has a value the visibility of Supply Saver checkbox is overridden.
        /// </summary>
        public bool? ForceSupplySaverControlCollapsed
        {
            get { return _forceSupplySaverControlCollapsed; }
            set
            {
                // Also notifies SupplySaverControlVisibility, because that getter reads this
                // override.
                _forceSupplySaverControlCollapsed = value;
                NotifyPropertyChanged(nameof(ForceSupplySaverControlCollapsed));
                NotifyPropertyChanged(nameof(SupplySaverControlVisibility));
            }
        }

        /// <summary>
        /// The override wins when it has a value: true gives Collapsed and false gives Visible.
        /// With no override (null), the stored visibility is returned.
        /// </summary>
        public Visibility SupplySaverControlVisibility
        {
            get
            {
                if (_forceSupplySaverControlCollapsed != null)
                {
                    return _forceSupplySaverControlCollapsed.Value ? Visibility.Collapsed : Visibility.Visible;
                }

                return _supplySaverControlVisibility;
            }
            set
            {
                // The early return applies only while an override is set and the value is
                // unchanged. With no override, every assignment stores the value and notifies,
                // even if it equals the current one.
                if (_forceSupplySaverControlCollapsed != null && _supplySaverControlVisibility == value)
                {
                    return;
                }

                _supplySaverControlVisibility = value;

                NotifyPropertyChanged(nameof(SupplySaverControlVisibility));
            }
        }

        /// <summary>
        /// Notifies only on an actual change. SetupInkCartridgeControl is the likely writer, but
        /// that is not visible here.
        /// </summary>
        public Visibility InkCartridgeControlVisibility
        {
            get { return _inkCartridgeControlVisibility; }
            set
            {
                if (_inkCartridgeControlVisibility != value)
                {
                    _inkCartridgeControlVisibility = value;
                    NotifyPropertyChanged(nameof(InkCartridgeControlVisibility));
                }
            }
        }

        public Visibility InkjetQualityControlVisibility
        {
            get { return _inkjetQualityControlVisibility; }
            set
            {
                if (_inkjetQualityControlVisibility != value)
                {
                    _inkjetQualityControlVisibility = value;
                    NotifyPropertyChanged(nameof(InkjetQualityControlVisibility));
                }
            }
        }

        /// <summary>
        /// If set to true the BiDiPartInfoControl will be hidden. This is independant from the BiDiPartInfoControlVisibility property.
        /// </summary>
        public bool ForceBiDiPartInfoCollapsed
        {
            // The BiDiPartInfoVisibility getter does not read this flag. Setting it only re-raises
            // that property's notification alongside its own.
            get => _forceBiDiPartInfoCollapsed;
            set
            {
                _forceBiDiPartInfoCollapsed = value;
                NotifyPropertyChanged(nameof(ForceBiDiPartInfoCollapsed));
                // this only specifically affects the BiDiPartInfoControlVisibility property
                NotifyPropertyChanged(nameof(BiDiPartInfoVisibility));
            }
        }

        /// <summary>
        /// Visibility is derived from the services' smart-printer list. A null list gives Visible
        /// for every printer. Otherwise the part info is Visible only when a printer is selected
        /// and its PrinterId is in the list. For example, a selected printer whose id is not in a
        /// non-null list gives Collapsed.
        /// </summary>
        public Visibility BiDiPartInfoVisibility
        {
            get
            {
                if (_printerServices.SmartPrinterIds == null)
                {
                    // added for backward compatibility purpose to support legacy integrated application that doesn't support smart printers.
                    return Visibility.Visible;
                }

                if (SelectedPrinter == null)
                {
                    return Visibility.Collapsed;
                }

                if (!_printerServices.SmartPrinterIds.Contains(SelectedPrinter.PrinterId))
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// If set to true the PrintCopiesControl will be hidden.
        /// </summary>
        public bool ForcePrintCopiesControlCollapsed
        {
            get => _forcePrintCopiesControlCollapsed;
            set
            {
                _forcePrintCopiesControlCollapsed = value;
                NotifyPropertyChanged(nameof(ForcePrintCopiesControlCollapsed));
                NotifyPropertyChanged(nameof(PrintCopiesControlVisibility));
            }
        }

        /// <summary>
        /// Computed on every read. The change notification comes from the
        /// ForcePrintCopiesControlCollapsed setter.
        /// </summary>
        public Visibility PrintCopiesControlVisibility => _forcePrintCopiesControlCollapsed == false
            ? Visibility.Visible
            : Visibility.Collapsed;

        /// <summary>
        /// If set to true the CheckForErrorsControl will be hidden.
        /// </summary>
        public bool ForceCheckForErrorsControlCollapsed
        {
            get { return _forceCheckForErrorsControlCollapsed; }
            set
            {
                _forceCheckForErrorsControlCollapsed = value;
                NotifyPropertyChanged(nameof(ForceCheckForErrorsControlCollapsed));
                NotifyPropertyChanged(nameof(CheckForErrorsControlVisibility));
            }
        }

        /// <summary>
        /// This flag will indicate if the printer selection controls is enabled or disabled. If enabled, printer details section is also enabled
        /// that includes cassettes, lamination, and ink cartridge options.
        /// </summary>
        public bool PrinterControlEnabled
        {
            // Stores and notifies without an equality check.
            get { return _printerControlEnabled; }
            set
            {
                _printerControlEnabled = value;
                NotifyPropertyChanged(nameof(PrinterControlEnabled));
            }
        }

        /// <summary>
        /// Computed on every read. It is notified by the ForceCheckForErrorsControlCollapsed
        /// setter.
        /// </summary>
        public Visibility CheckForErrorsControlVisibility => _forceCheckForErrorsControlCollapsed == false
            ? Visibility.Visible
            : Visibility.Collapsed;

        public bool DontRemovePrintersThatHaveWindowsDriver
        {
            get => _dontRemovePrintersThatHaveWindowsDriver;
            set
            {
                _dontRemovePrintersThatHaveWindowsDriver = value;
                NotifyPropertyChanged(nameof(DontRemovePrintersThatHaveWindowsDriver));
            }
        }

        /// <summary>
        /// Notifies only when the enabled state actually changes.
        /// </summary>
        public bool IsReversePrintingOptionEnabled
        {
            get => _isReversePrintingOptionEnabled;
            set
            {
                if (_isReversePrintingOptionEnabled == value)
                    return;

                _isReversePrintingOptionEnabled = value;
                NotifyPropertyChanged(nameof(IsReversePrintingOptionEnabled));
            }
        }

        public bool IsCollateOptionEnabled
        {
            get => _isCollateOptionEnabled;
            set
            {
                if (_isCollateOptionEnabled == value)
                    return;

                _isCollateOptionEnabled = value;
                NotifyPropertyChanged(nameof(IsCollateOptionEnabled));
            }
        }

        public Visibility SendToBatchPrintButtonVisibility
        {
            get { return _sendToBatchPrintButtonVisibility; }
            set
            {
                _sendToBatchPrintButtonVisibility = value;
                NotifyPropertyChanged(nameof(SendToBatchPrintButtonVisibility));
            }
        }

        public string PrintSelectionComboBoxText
        {
            get { return _printSelectionComboBoxText; }
            set
            {
                _printSelectionComboBoxText = value;
                NotifyPropertyChanged(nameof(PrintSelectionComboBoxText));
            }
        }

        public LabelDesignFile LabelDesignFile { get; set; }

        public PrintEngine.UDF.Region PrintRegion { get; set; }
        public ColorType ColorType { get; set; }
        public int PrintableLabelsCount { get; set; }
        public List<int> SelectedLabelsList { get; set; }
        public Design UDFDesign { get; set; }
        public double MaxLabelLength { get; set; }
        public double MinLabelLength { get; set; }

        [Obsolete]
        public bool UseDefaultPrintingDialogs { get; set; }

        /// <summary>
        /// Any change of tape recomputes the batch-print button state, because rigid tape disables
        /// that button.
        /// </summary>
        public LabelPartInfo LabelPartTape
        {
            get { return _labelPartTape; }
            set
            {
                if (_labelPartTape != value)
                {

                    _labelPartTape = value;

                    // Reflect the "enable" state of tool button(s) on the current label tape/ribbon.
                    sentToBatchPrintBtn.IsEnabled = GetBatchPrintButtonEnabledFlag();

                    NotifyPropertyChanged(nameof(LabelPartTape));
                }
            }
        }

        /// <summary>
        /// Batch print is disabled when the current tape is rigid or the selected printer is a
        /// print-to-file printer. A null tape or null printer does not disable it.
        /// </summary>
        private bool GetBatchPrintButtonEnabledFlag()
        {
            if ((LabelPartTape != null && LabelPartTape.IsRigid) ||
                (SelectedPrinter != null && SelectedPrinter.IsPrintToFilePrinter()))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Advanced settings are disabled only when the selected printer's id equals the
        /// print-to-file Guid. With no printer selected, the button stays enabled.
        /// </summary>
        private bool GetAdvancedSettingsButtonEnabledFlag()
        {
            if (SelectedPrinter != null && SelectedPrinter.PrinterId == PrinterComboBoxModel.PRINTTOFILE_GUID)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The localized name is looked up with the current UI culture name. When that lookup
        /// returns null or empty, the colour's Name is used instead. The name is set before the
        /// LabelPartTapeColor notification, so listeners of that notification already see the new
        /// name.
        /// </summary>
        public TapeColor LabelPartTapeColor
        {
            get { return _labelPartTapeColor; }
            set
            {
                _labelPartTapeColor = value;

                var currentCultureName = Thread.CurrentThread.CurrentUICulture.Name;

                LabelPartTapeColorLocalizedName = string.IsNullOrEmpty(value.GetLocalizedColor(currentCultureName))
                    ? value.Name
                    : value.GetLocalizedColor(currentCultureName);
                NotifyPropertyChanged(nameof(LabelPartTapeColor));
            }
        }

        public string LabelPartTapeColorLocalizedName
        {
            get { return _labelPartTapeColorLocalizedName; }
            private set
            {
                _labelPartTapeColorLocalizedName = value;
                NotifyPropertyChanged(nameof(LabelPartTapeColorLocalizedName));
            }
        }

        /// <summary>
        /// Same localization rule as LabelPartTapeColor, applied to the installed part's colour and
        /// written to InstalledLabelPartTapeColorLocalizedName.
        /// </summary>
        public TapeColor InstalledPartTapeColor
        {
            get { return _installedPartTapeColor; }
            set
            {
                _installedPartTapeColor = value;

                var currentCultureName = Thread.CurrentThread.CurrentUICulture.Name;

                InstalledLabelPartTapeColorLocalizedName = string.IsNullOrEmpty(value.GetLocalizedColor(currentCultureName))
                    ? value.Name
                    : value.GetLocalizedColor(currentCultureName);
                NotifyPropertyChanged(nameof(InstalledPartTapeColor));
            }
        }

        public string InstalledLabelPartTapeColorLocalizedName
        {
            get { return _installedLabelPartTapeColorLocalizedName; }
            private set
            {
                _installedLabelPartTapeColorLocalizedName = value;
                NotifyPropertyChanged(nameof(InstalledLabelPartTapeColorLocalizedName));
            }
        }

        public FileMetadataManager FileManager { get; set; }

        /// <summary>
        /// Backed by the UnitOfMeasureProperty dependency property, so bindings and change tracking
        /// go through the WPF property system instead of NotifyPropertyChanged.
        /// </summary>
        public RulerUnit UnitOfMeasure
        {
            get { return (RulerUnit)GetValue(UnitOfMeasureProperty); }
            set { SetValue(UnitOfMeasureProperty, value); }
        }

        public AdvancedSettingsUserControl SettingsUserControl { get; private set; }

        /// <summary>
        /// On an actual change, notifies and then calls RefreshPreview, so the preview switches
        /// sides right away.
        /// </summary>
        public bool IsDisplaySide2Preview
        {
            get { return _isDisplaySide2Preview; }
            set
            {
                if (value != _isDisplaySide2Preview)
                {
                    _isDisplaySide2Preview = value;
                    NotifyPropertyChanged(nameof(IsDisplaySide2Preview));
                    RefreshPreview();
                }
            }
        }
        private string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
            }
        }

        private bool PrinterNameWasMappedAtLeastOnce { get; set; }
        public Func<bool> BeforePrintAction { get; private set; }

        public ICheckInstalledPart CheckInstalledPart { get; set; }
        public bool IsLayoutAcrossTerminalStripZones { get; set; }

        /// <summary>
        /// The print range is recalculated from the new label count before the notification, so
        /// listeners see a range that matches the count.
        /// </summary>
        public int CounterNumberOfLabels
        {
            get => _counterNumberOfLabels;
            set
            {
                if (_counterNumberOfLabels == value)
                {
                    return;
                }

                _counterNumberOfLabels = value;

                SetPrintRangeBasedInCounterLabelNumber(_counterNumberOfLabels);

                NotifyPropertyChanged(nameof(CounterNumberOfLabels));
            }
        }

        /// <summary>
        /// IDataErrorInfo indexer. WPF validation calls it with a bound property name and shows the
        /// returned text as that property's error.
        /// </summary>
        public virtual string this[string columnName]
        {
            get { return Validate(columnName); }
        }

        /// <summary>
        /// Derived classes can set this object-level error text.
        /// </summary>
        public string Error { get; protected set; }


        /// <summary>
        /// Notifies only when the installed cartridge type actually changes.
        /// </summary>
        public CartridgeType InstalledCartridgeType
        {
            get { return _installedCartridgeType; }
            set
            {
                if (_installedCartridgeType != value)
                {
                    _installedCartridgeType = value;
                    NotifyPropertyChanged(nameof(InstalledCartridgeType));
                }
            }
        }
        /// <summary>
        /// This is used to keep back up of user selected ribbon type when ink cartridge control UI should be over ridden so that there is not
        /// Error displayed on UI because of ribbon type update due to Flex it!, title update etc.
        /// </summary>
        public CartridgeType DisplayedCartridgeType
        {
            get { return _displayedCartridgeType; }
            set
            {
                if (_displayedCartridgeType != value)
                {
                    _displayedCartridgeType = value;
                    NotifyPropertyChanged(nameof(DisplayedCartridgeType));
                }
            }
        }

        public CounterPrintingHelper CounterHelper
        {
            get { return _counterHelper; }
            set
            {
                if (_counterHelper == value)
                    return;
                _counterHelper = value;
                NotifyPropertyChanged(nameof(CounterHelper));
            }
        }


        public CounterHistoryManager CounterHistoryManager
        {
            get { return _counterHistoryManager; }
            set
            {
                if (_counterHistoryManager == value)
                    return;

                _counterHistoryManager = value;
                NotifyPropertyChanged(nameof(CounterHistoryManager));
            }
        }

        /// <summary>
        /// OnSplashScreenClose runs only when the value changes from true to false. No
        /// PropertyChanged is raised for this property.
        /// </summary>
        public bool IsShowSplashScreenHelper
        {
            get { return _isShowSplashScreenHelper; }
            set
            {
                if (_isShowSplashScreenHelper != value)
                {
                    _isShowSplashScreenHelper = value;
                    if (!_isShowSplashScreenHelper)
                    {
                        OnSplashScreenClose();
                    }
                }
            }
        }

        /// <summary>
        /// Printed UDF design with counters being expanded into the labels
        /// </summary>
        public Design UDFDesignBackup { get; set; }

        /// <summary>
        /// Designates when reprinting a label with counters being expanded into the labels
        /// </summary>
        public bool IsReprintingCounterLabels { get { return UDFDesignBackup != null; } }

        /// <summary>
        /// Plain flag with no change notification.
        /// </summary>
        public bool isPrinterSettingsDialogFirstInstance
        {
            get { return _isPrinterSettingsDialogFirstInstance; }
            set { _isPrinterSettingsDialogFirstInstance = value; }
        }

        #region Methods

        /// <summary>
        /// Must run before a printer is selected, because the SelectedPrinter setter and
        /// BiDiPartInfoVisibility call into _printerServices. It reads _commonSettings directly, so
        /// that field must already be set.
        /// </summary>
        public void InitializeControl(PrinterServicesWrapper printerServicesWrapper, IAnalyticsService analyticsService = null)
        {
            _printerServices = printerServicesWrapper;

            CheckForErrorsBeforePrintingChecked = _commonSettings.CheckForErrorsBeforePrintingChecked;

            // The list source receives the services, the GetPrintersList callback and the name of
            // the supported-printers override file.
            PrintersSource = new PrinterListSource(
                _printerServices,
                GetPrintersList,
                OverriddenSupportedPrintersFileName);

            _uiService = this.GetUiService();
            // When no analytics service is passed in, the one from the service locator is used.
            _analyticsService = analyticsService ?? BWServiceLocator.Current.GetAnalyticsService();
        }

        /// <summary>
        /// Tracks printer info errors and warnings in analytics.
        /// </summary>
        public void HandlePrinterInfoStatusAnalytics(PrinterInfoStatusAnalyticsData printerStatusData)
        {
            // Only Error and Warning statuses are tracked. Every other status type is ignored.
            if (printerStatusData.StatusType != PrinterInfoStatusType.Error &&
                printerStatusData.StatusType != PrinterInfoStatusType.Warning)
            {
                return;
            }

            // Blank titles and a "Ready" title (compared after trimming, ignoring case) are not
            // reported.
            if (string.IsNullOrWhiteSpace(printerStatusData.StatusTitle) ||
                printerStatusData.StatusTitle.Trim().Equals("Ready",
                    StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            var isRibbonLabelMismatchError = false;

            // A ribbon/label mismatch is reported as a warning even when its status type is Error.
            if (printerStatusData.StatusTitle.Trim().Equals("Ribbon & Label Mismatch",
                    StringComparison.OrdinalIgnoreCase))
            {
                isRibbonLabelMismatchError = true;
            }

            // Monitoring Engine will send multiple messages to UI every second, we need to check different
            // then just send each MW_APP_201_Printer_info_error
            if (_lastSentPrinterStatusAnalyticsData.HasPrinterInfoStatusAnalyticsDataChanged(printerStatusData))
            {
                // For example, Error with the title "Ribbon & Label Mismatch" is sent as "Printer
                // info warning", Error with any other title is sent as "Printer info error", and
                // any Warning is sent as "Printer info warning".
                var analyticsName = printerStatusData.StatusType == PrinterInfoStatusType.Error &&
                                    isRibbonLabelMismatchError == false
                    ? "Printer info error"
                    : "Printer info warning";

                _analyticsService.TrackEvent(analyticsName,
                    printerStatusData.StatusTitle);

                // Only the title, type and printer name of the last sent event are remembered. The
                // next message is tracked only if it differs from these, so repeated identical
                // statuses are not sent again.
                _lastSentPrinterStatusAnalyticsData.StatusTitle = printerStatusData.StatusTitle;
                _lastSentPrinterStatusAnalyticsData.StatusType = printerStatusData.StatusType;
                _lastSentPrinterStatusAnalyticsData.PrinterName = printerStatusData.PrinterName;
            }
        }

        /// <summary>
        /// Builds a LabelDesignFile from the given options and design and passes it to the other
        /// UpdateControl overload. The printer and driver names and the file path are attached to
        /// the new design file.
        /// </summary>
        public void UpdateControl(PrintOptions printOptions,
            PrintEngine.UDF.Region region, ColorType colorType,
            int printableLabelsCount,
            List<int> selectedLabelsList,
            Design design,
            string printerName,
            string driverName,
            string filePath,
            double minLabelLength, double maxLabelLength, string originalPrinterName = null)
        {
            // The flag is set to true for the whole update, so handlers that run during it can
            // tell it is a programmatic refresh.
            IsUpdatingPrintControl = true;
            // The design file is built from LabelPartInfo.Clone() and keeps printOptions as its
            // persisted options.
            var newLabelDesignFile = new LabelDesignFile(printOptions.LabelPartInfo.Clone(), design, true, false)
            {
                FilePath = filePath,
                PrinterName = printerName,
                PrinterDriverName = driverName,
                PersistedPrintOptions = printOptions
            };
            // The colour type is applied to the new design file's part info, not to
            // printOptions.LabelPartInfo.
            newLabelDesignFile.PartInfo.ColorType = colorType;

            // When the design file has no name, the options' DocumentName is used instead.
            if (string.IsNullOrEmpty(newLabelDesignFile.Name))
            {
                newLabelDesignFile.Name = printOptions.DocumentName;
            }

            this.UpdateControl(newLabelDesignFile, printOptions, region, printableLabelsCount,
                selectedLabelsList, minLabelLength, maxLabelLength);
            // Resets the flag to false instead of restoring its earlier value, unlike the
            // SelectedPrinter setter, which saves and restores it.
            IsUpdatingPrintControl = false;
        }
        #endregion
    }
}
