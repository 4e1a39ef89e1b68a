// Written for the build: the files of a printer group that print on one label part in one tape
// colour (or, with Supply Saver, all the group's files on the supply installed in the printer). It
// carries the supply checks made before printing, whether it was printed, and opens the advanced
// settings of one of its files.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using PrintEngine.Common;
using PrintEngine.LabelEditor;
using PrintEngine.LabelPartsDB;
using PrintEngine.Printing;
using PrintEngine.UDF;
using TORVOVO.Common.Components;
using TORVOVO.Presentation;
using CommonResources = TORVOVO.Common.Components.Properties.Resources;

namespace TORVOVO.BatchPrint.App
{
    public class LabelPartGroup : ModelBase, IDisposable
    {
        private const double MinLabelLengthForCutOptionInches = 0.4;
        private const double MinLabelLengthForCutOptionMillimeters = 10.16;

        private bool _isPrinted;
        private bool _isPrintQuantityEnabled = true;
        private bool _isSupplySaverGroup;
        private bool _isColorModeMismatch;
        private bool _isCutError;
        private bool _printerNotAvailable;
        private bool _isInvalidPartInstalled;
        private bool _isInvalidRibbonInstalled;
        private bool _isFlashManualPartInstalled;
        private bool _isCartridgeBidiNotAvailable;

        public LabelPartGroup(JobGroup parentJobGroup, JobFileItem firstFile, bool isSupplySaverGroup)
        {
            ParentJobGroup = parentJobGroup;
            Files = new ObservableCollection<JobFileItem>();
            Files.CollectionChanged += (s, e) => RaisePropertyChanged(nameof(HasFiles));
            LabelPart = firstFile.PrintOptions?.LabelPartInfo ?? firstFile.LabelDesignFile.PartInfo;
            Color = firstFile.LabelDesignFile.UDFDesign.Regions[0].BackColor;
            ColorType = LabelPart.ColorType;
            if (!string.IsNullOrWhiteSpace(firstFile.PrintOptions?.SetQualityMode))
            {
                SelectedPrintModeOption = new PrintModeOptionViewModel(firstFile.PrintOptions.SetQualityMode);
            }

            _isSupplySaverGroup = isSupplySaverGroup;
        }

        public JobGroup ParentJobGroup { get; }

        public ObservableCollection<JobFileItem> Files { get; }

        public bool HasFiles => Files.Count > 0;

        /// <summary>The part the files were designed on (a Supply Saver group prints on the installed supply).</summary>
        public LabelPartInfo LabelPart { get; }

        public string LabelPartName => IsSupplySaverGroup && ParentJobGroup.SupplySaverBidiInfo?.LabelPartInfo != null
            ? ParentJobGroup.SupplySaverBidiInfo.LabelPartInfo.Name
            : LabelPart?.Name;

        /// <summary>The tape colour of the files' labels.</summary>
        public Color Color { get; }

        public ColorType ColorType { get; }

        public PrintModeOptionViewModel SelectedPrintModeOption { get; }

        public ExtendedPrintOptions ExtendedPrintOptions => ExtendedPrintOptionsFactory.MakeExtendedPrintOptionsPrinter(ParentJobGroup.SelectedPrinter);

        public bool IsCutAtEndOfJobSinceLabelTooSmall { get; private set; }

        public bool IsPrinted { get => _isPrinted; set => Set(ref _isPrinted, value, nameof(IsPrinted)); }

        public bool IsPrintQuantityEnabled { get => _isPrintQuantityEnabled; set => Set(ref _isPrintQuantityEnabled, value, nameof(IsPrintQuantityEnabled)); }

        public bool IsSupplySaverGroup { get => _isSupplySaverGroup; set => Set(ref _isSupplySaverGroup, value, nameof(IsSupplySaverGroup)); }

        public bool IsColorModeMismatch { get => _isColorModeMismatch; set => Set(ref _isColorModeMismatch, value, nameof(IsColorModeMismatch)); }

        public bool IsCutError { get => _isCutError; set => Set(ref _isCutError, value, nameof(IsCutError)); }

        public bool PrinterNotAvailable { get => _printerNotAvailable; set => Set(ref _printerNotAvailable, value, nameof(PrinterNotAvailable)); }

        public bool IsInvalidPartInstalled { get => _isInvalidPartInstalled; set => Set(ref _isInvalidPartInstalled, value, nameof(IsInvalidPartInstalled)); }

        public bool IsInvalidRibbonInstalled { get => _isInvalidRibbonInstalled; set => Set(ref _isInvalidRibbonInstalled, value, nameof(IsInvalidRibbonInstalled)); }

        public bool IsFlashManualPartInstalled { get => _isFlashManualPartInstalled; set => Set(ref _isFlashManualPartInstalled, value, nameof(IsFlashManualPartInstalled)); }

        public bool IsCartridgeBidiNotAvailable { get => _isCartridgeBidiNotAvailable; set => Set(ref _isCartridgeBidiNotAvailable, value, nameof(IsCartridgeBidiNotAvailable)); }

        /// <summary>A file belongs here when it has the group's part and colour; a Supply Saver group takes every file.</summary>
        public bool Accepts(JobFileItem jobFileItem)
        {
            if (IsSupplySaverGroup)
            {
                return true;
            }

            var part = jobFileItem.PrintOptions?.LabelPartInfo ?? jobFileItem.LabelDesignFile.PartInfo;
            return part?.Id == LabelPart?.Id && jobFileItem.LabelDesignFile.UDFDesign.Regions[0].BackColor == Color;
        }

        /// <summary>The labels one file prints, laid out as the preview shows them.</summary>
        public ObservableCollection<PrintPreviewItem> GetPrintPreviewItems(JobFileItem jobFileItem)
        {
            var jobViewModel = ParentJobGroup.JobViewModel;
            var printer = jobViewModel.GetPrinterObject(ParentJobGroup.PrinterName);
            return jobViewModel.GetRegularPreview(new Dictionary<LabelDesignFile, PrintOptions>
            {
                { jobFileItem.LabelDesignFile, jobFileItem.PreparePrintOptions(printer) }
            });
        }

        /// <summary>Whether the printed labels are too short for the printer to cut after them (IsCutAtEndOfJobSinceLabelTooSmall).</summary>
        public void CheckCutOptionSettingWithPrintJobLength(JobFileItem jobFileItem, ObservableCollection<PrintPreviewItem> printPreviewItems)
        {
            var unitOfMeasure = RulerUnit.Inches;
            Enum.TryParse(ApplicationBase.EnvironmentForSingleton?.UnitOfMeasure ?? string.Empty, out unitOfMeasure);
            bool isInches = unitOfMeasure == RulerUnit.Inches;

            var result = ExtendedPrintOptionsHelper.IsCutOptionTooSmall(
                printPreviewItems.Select(item => item.LabelContent).ToList(),
                jobFileItem.LabelDesignFile.UDFDesign.Regions[0].Height,
                jobFileItem.PrintOptions,
                ExtendedPrintOptions.GetMinLabelLengthForCutOptionInches(),
                isInches ? MinLabelLengthForCutOptionInches : MinLabelLengthForCutOptionMillimeters,
                isInches ? CommonResources.UnitsIndicationLabel_InchesShortForm : CommonResources.UnitsIndicationLabel_MillimetersShortForm);
            IsCutAtEndOfJobSinceLabelTooSmall = result.IsCutAtEndOfJobSinceLabelTooSmall;
        }

        /// <summary>
        /// Opens the advanced settings of one file; when they are saved the file takes the new options
        /// and range, it is mapped to the printer shown there, and the job regroups its files by their
        /// mapped printer and previews the group.
        /// </summary>
        public void OnChangeFileSettings(JobFileItem jobFileItem)
        {
            var model = new BPAdvancedSettingsModel
            {
                JobFileItem = jobFileItem,
                PrintRange = jobFileItem.PrintRange.Clone(),
                PrinterName = ParentJobGroup.PrinterName,
                DriverName = ParentJobGroup.DriverName,
                PrintOptions = jobFileItem.PrintOptions.Clone(),
                PartInfo = LabelPart,
                ExtendedPrintOptions = ExtendedPrintOptions
            };

            var viewModel = new BPAdvancedSettingsViewModel(model);
            try
            {
                var dialog = ModalDialogHelper.CreateDialog(jobFileItem.FileName, new BPAdvancedSettingsUserControl(viewModel), true);
                if (dialog.ShowDialog() != true)
                {
                    return;
                }

                jobFileItem.PrintOptions = model.PrintOptions;
                PrinterMappingExtensions.UpdatePrinterMapping(jobFileItem.LabelDesignFile, model.PrinterName, model.DriverName);
                jobFileItem.PrintRange = viewModel.PrintRange;
                if (viewModel.SelectedPrintModeOption != null)
                {
                    jobFileItem.PrintOptions.SetQualityMode = viewModel.SelectedPrintModeOption.OriginalPrintModeName;
                }

                var design = jobFileItem.LabelDesignFile.UDFDesign;
                new PrintRangeHelper(jobFileItem.PrintOptions, jobFileItem.PrintRange, design.Regions[0],
                    design.Regions.Max(r => r.LabelContents.GetPrintableLabelQty()), null).GeneratePrintRanges();
                ParentJobGroup.JobViewModel.AfterPrintSettingsChangedInGroup(this);
            }
            finally
            {
                viewModel.Dispose();
            }
        }

        public void Dispose()
        {
            Files.Clear();
        }

        private void Set(ref bool field, bool value, string propertyName)
        {
            if (field == value)
            {
                return;
            }

            field = value;
            RaisePropertyChanged(propertyName);
        }
    }
}
