// Written for the build: the files of a job that go to one printer. They are split into label part
// groups, one per part and tape colour (one group for all files when the printer prints them with
// Supply Saver on its installed supply). Picking another printer maps every file of the group to it,
// and the job regroups its files by their mapped printer.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ME.MonitoringEngineShared;
using PrintEngine.Common.Framework.Extensions;
using PrintEngine.PrinterServices;
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.Presentation;

namespace TORVOVO.BatchPrint.App
{
    public class JobGroup : ModelBase, IDisposable
    {
        private readonly JobViewModel _jobViewModel;
        private PrinterComboBoxModel _selectedPrinter;
        private SupplyInfo _supplySaverBidiInfo;
        private bool _isPrinterSupportPiclMonitoring;

        public JobGroup(JobViewModel jobViewModel)
        {
            _jobViewModel = jobViewModel;
            LabelPartGroups = new ObservableCollection<LabelPartGroup>();
            PrinterInfoViewModel = new PrinterInfoViewModel { Model = new PrinterInfoModel() };
        }

        public event EventHandler<JobPrinterChangedEventArgs> SelectedPrinterChanged;

        public JobViewModel JobViewModel => _jobViewModel;

        public string PrinterName { get; set; }

        public string DriverName { get; set; }

        public string DisplayPrinterName => SelectedPrinter?.PrinterNameWithIndex ?? PrinterName;

        public ObservableCollection<LabelPartGroup> LabelPartGroups { get; }

        public bool IsEmpty => LabelPartGroups.All(x => x.Files.Count == 0);

        public PrinterInfoViewModel PrinterInfoViewModel { get; }

        public MonitoringEngineServiceSession MonitoringEngineServiceSession { get; set; }

        public bool IsPrinterSupportPiclMonitoring
        {
            get { return _isPrinterSupportPiclMonitoring; }
            set
            {
                _isPrinterSupportPiclMonitoring = value;
                RaisePropertyChanged(nameof(IsPrinterSupportPiclMonitoring));
            }
        }

        /// <summary>The supplies the printer had when Supply Saver was switched on; null while it is off.</summary>
        public SupplyInfo SupplySaverBidiInfo
        {
            get { return _supplySaverBidiInfo; }
            set
            {
                _supplySaverBidiInfo = value;
                RaisePropertyChanged(nameof(SupplySaverBidiInfo));
            }
        }

        /// <summary>
        /// The printer the group prints to. Setting another printer maps the group's files to it and
        /// raises SelectedPrinterChanged (a change made by the user).
        /// </summary>
        public PrinterComboBoxModel SelectedPrinter
        {
            get { return _selectedPrinter; }
            set
            {
                if (Equals(_selectedPrinter, value))
                {
                    return;
                }

                var oldPrinter = _selectedPrinter;
                _selectedPrinter = value;
                if (oldPrinter != null && value != null)
                {
                    foreach (var file in LabelPartGroups.SelectMany(x => x.Files))
                    {
                        PrinterNameMappingUtility.UpdateFileMapping(file.LabelDesignFile.FilePath, value.PrinterName, value.DriverName);
                    }

                    PrinterName = value.PrinterName;
                    DriverName = value.DriverName;
                }

                RaisePropertyChanged(nameof(SelectedPrinter));
                RaisePropertyChanged(nameof(DisplayPrinterName));
                SelectedPrinterChanged?.Invoke(this, new JobPrinterChangedEventArgs(oldPrinter, value, true));
            }
        }

        public LabelPartGroup GetLabelPartGroupForFile(JobFileItem file)
        {
            return LabelPartGroups.FirstOrDefault(x => x.Files.Any(f => f.LabelDesignFile.FilePath == file.LabelDesignFile.FilePath));
        }

        public void AddFileToLabelPartGroup(JobFileItem jobFileItem, bool refreshData)
        {
            AddFilesToLabelPartGroup(new List<JobFileItem> { jobFileItem }, refreshData);
        }

        /// <summary>Puts each file into the group of its part and colour, making the group when there is none yet.</summary>
        public void AddFilesToLabelPartGroup(List<JobFileItem> jobFileItems, bool refreshData)
        {
            foreach (var jobFileItem in jobFileItems)
            {
                var group = LabelPartGroups.FirstOrDefault(x => x.Accepts(jobFileItem));
                if (group == null)
                {
                    group = new LabelPartGroup(this, jobFileItem, SupplySaverBidiInfo != null);
                    LabelPartGroups.Add(group);
                }

                group.Files.Add(jobFileItem);
            }

            RaisePropertyChanged(nameof(IsEmpty));
        }

        /// <summary>
        /// Applies the offsets stored for the file's part on this printer (custom parts database),
        /// unless the file's options already carry an offset.
        /// </summary>
        public void AddFilePrintAdjustmentsForSelectedPrinter(JobFileItem jobFileItem)
        {
            var customPartsDatabase = BWServiceLocator.Current.GetCustomPartsDatabase();
            var printOptions = jobFileItem.PrintOptions;
            if (customPartsDatabase == null || SelectedPrinter == null || printOptions?.LabelPartInfo == null || printOptions.HasPrintOffsetBeenApplied)
            {
                return;
            }

            var adjustment = customPartsDatabase.StandardPartsAdjustments
                .Where(a => a.PartId == printOptions.LabelPartInfo.Id)
                .OrderBy(a => a.Priority)
                .FirstOrDefault(a => a.PrinterName == SelectedPrinter.PrinterName || a.PrinterName == SelectedPrinter.DriverName);
            if (adjustment == null)
            {
                return;
            }

            printOptions.PrintAdjustmentHorizontal = adjustment.HorizontalAdjustment.PartDimensionInInches();
            printOptions.PrintAdjustmentVertical = adjustment.VerticalAdjustment.PartDimensionInInches();
        }

        /// <summary>With Supply Saver on the group's files print as one Supply Saver group; off, each group is a plain one.</summary>
        public void VerifySupplySaverGroupsAppearence()
        {
            foreach (var group in LabelPartGroups)
            {
                group.IsSupplySaverGroup = SupplySaverBidiInfo != null;
            }
        }

        /// <summary>The files of a Supply Saver group print as one job: they take the first file's end-of-job cut.</summary>
        public void ResetSharedPrintOptionsInSupplySaverGroups()
        {
            foreach (var group in LabelPartGroups.Where(x => x.IsSupplySaverGroup && x.Files.Count > 0))
            {
                var cutOption = group.Files[0].PrintOptions.EndOfJobCutOption;
                foreach (var file in group.Files)
                {
                    file.PrintOptions.EndOfJobCutOption = cutOption;
                }
            }
        }

        public void Dispose()
        {
            MonitoringEngineServiceSession?.Stop();
            MonitoringEngineServiceSession = null;
        }
    }
}
