/*
 * Holds the state of one printer shown in the printer information views: names, a status block, a
 * job list, four check models and two cached supply and ribbon checks. The constructor creates
 * every sub-model up front, so callers can set their fields without null checks, and Clone copies
 * them field by field into such a fresh instance. Setting PrinterName recomputes IsEnabled, which
 * depends on whether SyranexPrintUtilityHelper recognizes the printer and reports its utility as
 * installed. PrinterInfoStatusModel, the status block, is defined here too.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using TORVOVO.Common;
using PrintEngine.Printing;
using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace TORVOVO.Common.Components
{
    public class PrinterInfoModel : ModelBase, ICloneable
    {
        private string _printerName;
        private string _displayPrinterName;
        private string _printerDriverName;
        private PrinterInfoStatusModel _status;
        private ObservableCollection<PrinterInfoJobsModel> _jobList;
        private bool _isEnabled = true;

        public PrinterInfoModel()
        {
            // Every sub-model is created here with its Type fixed, so a new instance never has a
            // null Status, JobList or check.
            Status = new PrinterInfoStatusModel();
            JobList = new ObservableCollection<PrinterInfoJobsModel>();
            SupplyCheck = new PrinterInfoCheckModel() { Type = PrinterInfoCheckType.Supply };
            BatteryCheck = new PrinterInfoCheckModel() { Type = PrinterInfoCheckType.Battery };
            RibbonCheck = new PrinterInfoCheckModel() { Type = PrinterInfoCheckType.Ribbon };
            WirelessCheck = new PrinterInfoCheckModel() { Type = PrinterInfoCheckType.Wireless };
            SupplyCheckCache = new PrinterInfoCheckModel() { Type = PrinterInfoCheckType.Supply };
            RibbonCheckCache = new PrinterInfoCheckModel() { Type = PrinterInfoCheckType.Ribbon };
        }

        public string PrinterName
        {
            get { return _printerName; }
            set
            {
                // Only a real change raises the notification and recomputes IsEnabled; assigning
                // the same name leaves IsEnabled as it was.
                if (_printerName != value)
                {
                    _printerName = value;
                    RaisePropertyChanged("PrinterName");
                    DetermineIfButtonIsEnabled();
                }
            }
        }

        public string DisplayPrinterName
        {
            get { return _displayPrinterName; }
            set
            {
                if (_displayPrinterName != value)
                {
                    _displayPrinterName = value;
                    RaisePropertyChanged("DisplayPrinterName");
                }
            }
        }

        public string PrinterDriverName
        {
            get { return _printerDriverName; }
            set
            {
                // Raises PropertyChanged on every set, even when the driver name is unchanged.
                _printerDriverName = value;
                RaisePropertyChanged("PrinterDriverName");
            }
        }

        public PrinterInfoStatusModel Status
        {
            get { return _status; }
            set
            {
                _status = value;
                RaisePropertyChanged("Status");
            }
        }

        public ObservableCollection<PrinterInfoJobsModel> JobList
        {
            get { return _jobList; }
            set
            {
                _jobList = value;
                // Replacing the list raises a JobList change; adding or removing jobs goes through
                // the ObservableCollection's own notifications instead.
                RaisePropertyChanged(() => JobList);
            }
        }

        public List<PrinterInfoJobsModel> JobListSorted
        {
            get
            {
                // Builds a new list on every get, ordered by Submitted from oldest to newest;
                // OrderBy keeps jobs with equal times in their current order, and no notification
                // is raised for this property.
                return _jobList.OrderBy(j => j.Submitted).ToList();
            }
        }

        /// <summary>
        /// The check properties are plain auto-properties: swapping in another instance raises no
        /// PropertyChanged.
        /// </summary>
        public PrinterInfoCheckModel SupplyCheck { get; set; }

        public PrinterInfoCheckModel RibbonCheck { get; set; }

        public PrinterInfoCheckModel WirelessCheck { get; set; }

        public PrinterInfoCheckModel BatteryCheck { get; set; }

        public PrinterInfoCheckModel SupplyCheckCache { get; set; }
        public PrinterInfoCheckModel RibbonCheckCache { get; set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaisePropertyChanged("IsEnabled");
                }
            }
        }

        /// <summary>
        /// Determine if action buttons should be enabled or disabled.
        /// </summary>
        private bool DetermineIfButtonIsEnabled()
        { 
            // A printer the helper does not recognize is always enabled; a recognized one is
            // enabled only when the first item of the helper's installed-check tuple is true.
            if (SyranexPrintUtilityHelper.IsSyranexPrintUtilityPrinter(PrinterName))
            {
                if (SyranexPrintUtilityHelper.IsSyranexPrintUtilityInstalled().Item1)
                {
                    // Each branch assigns through the IsEnabled setter, so PropertyChanged fires
                    // only if the state flips, and returns the new value.
                    return IsEnabled = true;
                }
                else
                {
                    return IsEnabled = false;
                }
            }

            return IsEnabled = true;
        }

        public object Clone()
        {
            PrinterInfoModel printerInfoModelClone = new PrinterInfoModel();

            // Printer name
            printerInfoModelClone.PrinterName = PrinterName;
            // A null, empty or whitespace display name falls back to PrinterName, so the clone has
            // a name to show whenever PrinterName is set.
            printerInfoModelClone.DisplayPrinterName = string.IsNullOrWhiteSpace(DisplayPrinterName) ? PrinterName : DisplayPrinterName;
            printerInfoModelClone.PrinterDriverName = PrinterDriverName;

            // Battery check
            printerInfoModelClone.BatteryCheck.DeviceName = this.BatteryCheck.DeviceName;
            // Each check is copied field by field into the clone's own instance, so later edits to
            // the source's checks do not reach the clone.
            printerInfoModelClone.BatteryCheck.HasInstalledDevice = this.BatteryCheck.HasInstalledDevice;
            printerInfoModelClone.BatteryCheck.PartDimensions = this.BatteryCheck.PartDimensions;
            printerInfoModelClone.BatteryCheck.Type = this.BatteryCheck.Type;
            printerInfoModelClone.BatteryCheck.Value = this.BatteryCheck.Value;

            // Jobs
            foreach (PrinterInfoJobsModel job in this.JobList)
            {
                // Each job is rebuilt as a new PrinterInfoJobsModel and added to the clone's own
                // list, so the two JobLists hold separate objects.
                PrinterInfoJobsModel jobClone = new PrinterInfoJobsModel();

                jobClone.Name = job.Name;
                jobClone.NumberOfLabels = job.NumberOfLabels;
                jobClone.Owner = job.Owner;
                jobClone.Status = job.Status;
                jobClone.Submitted = job.Submitted;

                printerInfoModelClone.JobList.Add(jobClone);
            }

            // Supply check
            printerInfoModelClone.SupplyCheck.DeviceName = this.SupplyCheck.DeviceName;
            printerInfoModelClone.SupplyCheck.HasInstalledDevice = this.SupplyCheck.HasInstalledDevice;
            printerInfoModelClone.SupplyCheck.PartDimensions = this.SupplyCheck.PartDimensions;
            printerInfoModelClone.SupplyCheck.Type = this.SupplyCheck.Type;
            printerInfoModelClone.SupplyCheck.Value = this.SupplyCheck.Value;

            // Ribbon check
            printerInfoModelClone.RibbonCheck.DeviceName = this.RibbonCheck.DeviceName;
            printerInfoModelClone.RibbonCheck.HasInstalledDevice = this.RibbonCheck.HasInstalledDevice;
            printerInfoModelClone.RibbonCheck.PartDimensions = this.RibbonCheck.PartDimensions;
            printerInfoModelClone.RibbonCheck.Type = this.RibbonCheck.Type;
            printerInfoModelClone.RibbonCheck.Value = this.RibbonCheck.Value;

            // Wireless check
            printerInfoModelClone.WirelessCheck.DeviceName = this.WirelessCheck.DeviceName;
            printerInfoModelClone.WirelessCheck.HasInstalledDevice = this.WirelessCheck.HasInstalledDevice;
            printerInfoModelClone.WirelessCheck.PartDimensions = this.WirelessCheck.PartDimensions;
            printerInfoModelClone.WirelessCheck.Type = this.WirelessCheck.Type;
            printerInfoModelClone.WirelessCheck.Value = this.WirelessCheck.Value;

            // Status
            printerInfoModelClone.Status.Description = this.Status.Description;
            printerInfoModelClone.Status.Title = this.Status.Title;
            printerInfoModelClone.Status.Type = this.Status.Type;

            // Status caches
            printerInfoModelClone.RibbonCheckCache = this.RibbonCheckCache;
            // Unlike the checks above, the caches are passed across by reference, so the clone and
            // its source share the same two cache objects.
            printerInfoModelClone.SupplyCheckCache = this.SupplyCheckCache;

            return printerInfoModelClone;
        }
    }

    /// <summary>
    /// Title, type and description of a printer's status. Each setter raises PropertyChanged on
    /// every assignment, even when the value is unchanged, so setting the same value again still
    /// refreshes bindings.
    /// </summary>
    public class PrinterInfoStatusModel : ModelBase
    {
        private PrinterInfoStatusType _type;
        private string _title;
        private string _description;

        public PrinterInfoStatusType Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                }
                RaisePropertyChanged("Type");
            }
        }

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                }
                RaisePropertyChanged("Title");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value)
                {
                    _description = value;
                }
                RaisePropertyChanged("Description");
            }
        }
    }
}
