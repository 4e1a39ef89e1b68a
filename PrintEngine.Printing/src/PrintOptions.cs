// Written for the build: the options of one print job, set by the print dialog (TORVOVO.Common.Components),
// the batch print app (TORVOVO.BatchPrint.App), SolriVia and the parts app (TORVOVO.ManageParts.App), and
// read by the print processor (PrintEngine.Printing.Direct) and the preview (LabelPreview). Every property raises PropertyChanged.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using PrintEngine.Common;
using PrintEngine.LabelPartsDB;
using PrintEngine.PrinterServices;
using PrintEngine.Renderers;

namespace PrintEngine.Printing
{
    public class PrintOptions : INotifyPropertyChanged, IDisposable
    {
        private bool _allowEndOfJob;
        private Guid? _alternateColorSetId;
        private string _authorName;
        private string _clientId;
        private bool _collate;
        private bool _collateOnPrinter;
        private int _colorQuality;
        private ColorType _colorType;
        private CopiesToPrint _copiesToPrint;
        private double _defaultPrinterPartAdjustmentHorizontal;
        private double _defaultPrinterPartAdjustmentVertical;
        private double _defaultPrinterPartAdjustmentRotation;
        private string _documentName = string.Empty;
        private DrawMode _drawMode;
        private bool _duplicateDataOnSecondSide;
        private EndOfJobCutOption _endOfJobCutOption;
        private string _firmwareVersion;
        private int _flowControlResetTimeoutSeconds;
        private bool _hasCounter;
        private bool _hasPrintOffsetBeenApplied;
        private bool _hasRfidOperations;
        private bool _isCounterInMultipleLabels;
        private bool _isFlashAccessoryOptionsVisible;
        private bool _isLowerPrintHeadDisabled;
        private bool _isPerfCutterPerforationOptionSelected;
        private bool _isPrinterSettingsVisible;
        private bool _isRfidLabel;
        private bool _isRfidPrinter;
        private bool _isSide2Printing;
        private bool _isSubstrateSmart;
        private int _labelCopies = 1;
        private LabelPartInfo _labelPartInfo;
        private int _labelQuantity = 1;
        private int _labelSaverCol = 1;
        private int _labelSaverRow = 1;
        private LabelsToPrint _labelsToPrint;
        private bool _lockPageLayout;
        private bool _lockPrintCopies;
        private bool _lockPrintSorting;
        private bool _mirrorPrint;
        private PostPrintAccessoryInstalled _postPrintAccessoryTypeInstalled;
        private int _postPrintCutAfterRowValue;
        private int _postPrintCutAfterRowValueMin;
        private int _postPrintCutAfterRowValueMax;
        private int _postPrintPerfAfterRowValue;
        private int _postPrintPerfCutAfterRowValue;
        private int _postPrintEnergyValue;
        private string _postPrintPrnHeaderUserOption;
        private int _postPrintSpeedValue;
        private int _postPrintSpeedMin;
        private int _postPrintSpeedMaxValue;
        private int _postPrintSpeedMaxSmartCellValue;
        private bool _postPrintUsePrinterSettings;
        private PostPrintUserSelectedMode _postPrintUserSelectedMode;
        private PostPrintUserSelectedPeelMode _postPrintUserSelectedPeelMode;
        private double _printAdjustmentHorizontal;
        private double _printAdjustmentVertical;
        private string _printFileName;
        private PrintJobType _printJobType;
        private bool _printLabelsInReverse;
        private bool _printPagesInReverse;
        private Side2PrintType _printSide2As;
        private bool _printToFile;
        private bool _rotate180;
        private IPrinter _selectedPrinter;
        private string _setQualityMode;
        private SideToPrint _sideToPrint;
        private bool _supplySaver;
        private SupplySaverPageFillSearchType _supplySaverPageFillSearchType;
        private object _tag;
        private bool _tiling;
        private int _totalLabelCount;
        private int _totalNumberOfPages;
        private bool _useInstalledRibbonColor;
        private bool _useNextGenDriverSettingsOverride;
        private bool _useRowCopies;
        private string _userSpecifiedRanges;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The label ranges to print, in order.</summary>
        public ObservableCollection<PrintRange> PrintRanges { get; private set; } = new ObservableCollection<PrintRange>();

        /// <summary>Zero-based indices of the labels chosen for printing.</summary>
        public List<int> SelectedLabels { get; private set; } = new List<int>();

        public bool AllowEndOfJob { get { return _allowEndOfJob; } set { Set(ref _allowEndOfJob, value); } }

        public Guid? AlternateColorSetId { get { return _alternateColorSetId; } set { Set(ref _alternateColorSetId, value); } }

        public string AuthorName { get { return _authorName; } set { Set(ref _authorName, value); } }

        public string ClientId { get { return _clientId; } set { Set(ref _clientId, value); } }

        public bool Collate { get { return _collate; } set { Set(ref _collate, value); } }

        public bool CollateOnPrinter { get { return _collateOnPrinter; } set { Set(ref _collateOnPrinter, value); } }

        public int ColorQuality { get { return _colorQuality; } set { Set(ref _colorQuality, value); } }

        public ColorType ColorType { get { return _colorType; } set { Set(ref _colorType, value); } }

        public CopiesToPrint CopiesToPrint { get { return _copiesToPrint; } set { Set(ref _copiesToPrint, value); } }

        public double DefaultPrinterPartAdjustmentHorizontal { get { return _defaultPrinterPartAdjustmentHorizontal; } set { Set(ref _defaultPrinterPartAdjustmentHorizontal, value); } }

        public double DefaultPrinterPartAdjustmentVertical { get { return _defaultPrinterPartAdjustmentVertical; } set { Set(ref _defaultPrinterPartAdjustmentVertical, value); } }

        public double DefaultPrinterPartAdjustmentRotation { get { return _defaultPrinterPartAdjustmentRotation; } set { Set(ref _defaultPrinterPartAdjustmentRotation, value); } }

        public string DocumentName { get { return _documentName; } set { Set(ref _documentName, value); } }

        /// <summary>What the label is drawn for (set to Print by the print dialog; the print processor switches it between label and cut data).</summary>
        public DrawMode DrawMode { get { return _drawMode; } set { Set(ref _drawMode, value); } }

        public bool DuplicateDataOnSecondSide { get { return _duplicateDataOnSecondSide; } set { Set(ref _duplicateDataOnSecondSide, value); } }

        public EndOfJobCutOption EndOfJobCutOption { get { return _endOfJobCutOption; } set { Set(ref _endOfJobCutOption, value); } }

        public string FirmwareVersion { get { return _firmwareVersion; } set { Set(ref _firmwareVersion, value); } }

        public int FlowControlResetTimeoutSeconds { get { return _flowControlResetTimeoutSeconds; } set { Set(ref _flowControlResetTimeoutSeconds, value); } }

        public bool HasCounter { get { return _hasCounter; } set { Set(ref _hasCounter, value); } }

        public bool HasPrintOffsetBeenApplied { get { return _hasPrintOffsetBeenApplied; } set { Set(ref _hasPrintOffsetBeenApplied, value); } }

        public bool HasRfidOperations { get { return _hasRfidOperations; } set { Set(ref _hasRfidOperations, value); } }

        public bool IsCounterInMultipleLabels { get { return _isCounterInMultipleLabels; } set { Set(ref _isCounterInMultipleLabels, value); } }

        public bool IsFlashAccessoryOptionsVisible { get { return _isFlashAccessoryOptionsVisible; } set { Set(ref _isFlashAccessoryOptionsVisible, value); } }

        public bool IsLowerPrintHeadDisabled { get { return _isLowerPrintHeadDisabled; } set { Set(ref _isLowerPrintHeadDisabled, value); } }

        public bool IsPerfCutterPerforationOptionSelected { get { return _isPerfCutterPerforationOptionSelected; } set { Set(ref _isPerfCutterPerforationOptionSelected, value); } }

        public bool IsPrinterSettingsVisible { get { return _isPrinterSettingsVisible; } set { Set(ref _isPrinterSettingsVisible, value); } }

        public bool IsRfidLabel { get { return _isRfidLabel; } set { Set(ref _isRfidLabel, value); } }

        public bool IsRfidPrinter { get { return _isRfidPrinter; } set { Set(ref _isRfidPrinter, value); } }

        public bool IsSide2Printing { get { return _isSide2Printing; } set { Set(ref _isSide2Printing, value); } }

        public bool IsSubstrateSmart { get { return _isSubstrateSmart; } set { Set(ref _isSubstrateSmart, value); } }

        public int LabelCopies { get { return _labelCopies; } set { Set(ref _labelCopies, value); } }

        public LabelPartInfo LabelPartInfo { get { return _labelPartInfo; } set { Set(ref _labelPartInfo, value); } }

        public int LabelQuantity { get { return _labelQuantity; } set { Set(ref _labelQuantity, value); } }

        public int LabelSaverCol { get { return _labelSaverCol; } set { Set(ref _labelSaverCol, value); } }

        public int LabelSaverRow { get { return _labelSaverRow; } set { Set(ref _labelSaverRow, value); } }

        public LabelsToPrint LabelsToPrint { get { return _labelsToPrint; } set { Set(ref _labelsToPrint, value); } }

        public bool LockPageLayout { get { return _lockPageLayout; } set { Set(ref _lockPageLayout, value); } }

        public bool LockPrintCopies { get { return _lockPrintCopies; } set { Set(ref _lockPrintCopies, value); } }

        public bool LockPrintSorting { get { return _lockPrintSorting; } set { Set(ref _lockPrintSorting, value); } }

        public bool MirrorPrint { get { return _mirrorPrint; } set { Set(ref _mirrorPrint, value); } }

        public PostPrintAccessoryInstalled PostPrintAccessoryTypeInstalled { get { return _postPrintAccessoryTypeInstalled; } set { Set(ref _postPrintAccessoryTypeInstalled, value); } }

        public int PostPrintCutAfterRowValue { get { return _postPrintCutAfterRowValue; } set { Set(ref _postPrintCutAfterRowValue, value); } }

        public int PostPrintCutAfterRowValueMin { get { return _postPrintCutAfterRowValueMin; } set { Set(ref _postPrintCutAfterRowValueMin, value); } }

        public int PostPrintCutAfterRowValueMax { get { return _postPrintCutAfterRowValueMax; } set { Set(ref _postPrintCutAfterRowValueMax, value); } }

        public int PostPrintPerfAfterRowValue { get { return _postPrintPerfAfterRowValue; } set { Set(ref _postPrintPerfAfterRowValue, value); } }

        public int PostPrintPerfCutAfterRowValue { get { return _postPrintPerfCutAfterRowValue; } set { Set(ref _postPrintPerfCutAfterRowValue, value); } }

        public int PostPrintEnergyValue { get { return _postPrintEnergyValue; } set { Set(ref _postPrintEnergyValue, value); } }

        public string PostPrintPrnHeaderUserOption { get { return _postPrintPrnHeaderUserOption; } set { Set(ref _postPrintPrnHeaderUserOption, value); } }

        public int PostPrintSpeedValue { get { return _postPrintSpeedValue; } set { Set(ref _postPrintSpeedValue, value); } }

        public int PostPrintSpeedMin { get { return _postPrintSpeedMin; } set { Set(ref _postPrintSpeedMin, value); } }

        public int PostPrintSpeedMaxValue { get { return _postPrintSpeedMaxValue; } set { Set(ref _postPrintSpeedMaxValue, value); } }

        public int PostPrintSpeedMaxSmartCellValue { get { return _postPrintSpeedMaxSmartCellValue; } set { Set(ref _postPrintSpeedMaxSmartCellValue, value); } }

        public bool PostPrintUsePrinterSettings { get { return _postPrintUsePrinterSettings; } set { Set(ref _postPrintUsePrinterSettings, value); } }

        public PostPrintUserSelectedMode PostPrintUserSelectedMode { get { return _postPrintUserSelectedMode; } set { Set(ref _postPrintUserSelectedMode, value); } }

        public PostPrintUserSelectedPeelMode PostPrintUserSelectedPeelMode { get { return _postPrintUserSelectedPeelMode; } set { Set(ref _postPrintUserSelectedPeelMode, value); } }

        public double PrintAdjustmentHorizontal { get { return _printAdjustmentHorizontal; } set { Set(ref _printAdjustmentHorizontal, value); } }

        public double PrintAdjustmentVertical { get { return _printAdjustmentVertical; } set { Set(ref _printAdjustmentVertical, value); } }

        public string PrintFileName { get { return _printFileName; } set { Set(ref _printFileName, value); } }

        public PrintJobType PrintJobType { get { return _printJobType; } set { Set(ref _printJobType, value); } }

        public bool PrintLabelsInReverse { get { return _printLabelsInReverse; } set { Set(ref _printLabelsInReverse, value); } }

        public bool PrintPagesInReverse { get { return _printPagesInReverse; } set { Set(ref _printPagesInReverse, value); } }

        public Side2PrintType PrintSide2As { get { return _printSide2As; } set { Set(ref _printSide2As, value); } }

        public bool PrintToFile { get { return _printToFile; } set { Set(ref _printToFile, value); } }

        public bool Rotate180 { get { return _rotate180; } set { Set(ref _rotate180, value); } }

        public IPrinter SelectedPrinter { get { return _selectedPrinter; } set { Set(ref _selectedPrinter, value); } }

        public string SetQualityMode { get { return _setQualityMode; } set { Set(ref _setQualityMode, value); } }

        public SideToPrint SideToPrint { get { return _sideToPrint; } set { Set(ref _sideToPrint, value); } }

        public bool SupplySaver { get { return _supplySaver; } set { Set(ref _supplySaver, value); } }

        public SupplySaverPageFillSearchType SupplySaverPageFillSearchType { get { return _supplySaverPageFillSearchType; } set { Set(ref _supplySaverPageFillSearchType, value); } }

        public object Tag { get { return _tag; } set { Set(ref _tag, value); } }

        public bool Tiling { get { return _tiling; } set { Set(ref _tiling, value); } }

        public int TotalLabelCount { get { return _totalLabelCount; } set { Set(ref _totalLabelCount, value); } }

        public int TotalNumberOfPages { get { return _totalNumberOfPages; } set { Set(ref _totalNumberOfPages, value); } }

        public bool UseInstalledRibbonColor { get { return _useInstalledRibbonColor; } set { Set(ref _useInstalledRibbonColor, value); } }

        public bool UseNextGenDriverSettingsOverride { get { return _useNextGenDriverSettingsOverride; } set { Set(ref _useNextGenDriverSettingsOverride, value); } }

        public bool UseRowCopies { get { return _useRowCopies; } set { Set(ref _useRowCopies, value); } }

        public string UserSpecifiedRanges { get { return _userSpecifiedRanges; } set { Set(ref _userSpecifiedRanges, value); } }

        /// <summary>
        /// A copy that shares no ranges, selection or part with this one, and no PropertyChanged
        /// subscribers.
        /// </summary>
        public PrintOptions Clone()
        {
            var clone = (PrintOptions)MemberwiseClone();
            clone.PropertyChanged = null;
            clone.PrintRanges = new ObservableCollection<PrintRange>(PrintRanges.Select(r => r.Clone()));
            clone.SelectedLabels = new List<int>(SelectedLabels);
            clone._labelPartInfo = _labelPartInfo?.Clone();
            return clone;
        }

        /// <summary>
        /// Sets each public settable property of <paramref name="target"/> to this one's value, so
        /// that whatever is bound to the target keeps its instance and sees the new values.
        /// </summary>
        public void CopyTo(PrintOptions target)
        {
            foreach (var property in typeof(PrintOptions).GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                property.SetValue(target, property.GetValue(this));
            }
        }

        /// <summary>True when every post-print (finishing) setting equals that of <paramref name="other"/>.</summary>
        public bool ArePostPrintSettingsUnchangedFrom(PrintOptions other)
        {
            return other != null
                && PostPrintUserSelectedMode == other.PostPrintUserSelectedMode
                && PostPrintUserSelectedPeelMode == other.PostPrintUserSelectedPeelMode
                && PostPrintUsePrinterSettings == other.PostPrintUsePrinterSettings
                && PostPrintCutAfterRowValue == other.PostPrintCutAfterRowValue
                && PostPrintPerfAfterRowValue == other.PostPrintPerfAfterRowValue
                && PostPrintSpeedValue == other.PostPrintSpeedValue
                && PostPrintEnergyValue == other.PostPrintEnergyValue
                && PostPrintPrnHeaderUserOption == other.PostPrintPrnHeaderUserOption
                && EndOfJobCutOption == other.EndOfJobCutOption;
        }

        /// <summary>The settings locked for a job stored on the printer, e.g. "Copies, Sorting", or "None".</summary>
        public string GetLockedOptions()
        {
            var locked = new List<string>();
            if (LockPrintCopies) locked.Add("Copies");
            if (LockPrintSorting) locked.Add("Sorting");
            if (LockPageLayout) locked.Add("Page layout");
            return locked.Count == 0 ? "None" : string.Join(", ", locked);
        }

        /// <summary>Lets go of the listeners, once the label file that kept these options is closed.</summary>
        public void Dispose()
        {
            PropertyChanged = null;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
