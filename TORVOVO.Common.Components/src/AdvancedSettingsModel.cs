/*
 * Holds the printer and label settings that the advanced settings view binds to: printer names,
 * driver, print options, region choice, preview list, selected part and several flags. Each
 * property writes its backing field and then notifies through RaisePropertyChanged from ModelBase,
 * so bound controls refresh. Most setters notify on every write, even when the value is the same.
 * IsTearOff and the three flags after it notify only when the value actually changes.
 * ExtendedPrintOptions is an auto-property and sends no notification. No property updates another,
 * so callers must set related values, such as PrinterName and PrinterNameWithIndex, themselves.
 */
using LabelPreview;
using PrintEngine.LabelPartsDB;
using PrintEngine.Logging;
using PrintEngine.Printing;
using PrintEngine.UDF.Logic;
using PrintEngine.UDF;

using System.Collections.Generic;
using System.Windows;

namespace TORVOVO.Common.Components
{
	/// <summary>
    /// Advanced settings view model
    /// </summary>
	public class AdvancedSettingsModel : ModelBase
    {
       
        #region ctor / dtor
        /// <summary>
        /// ctor
        /// </summary>
        public AdvancedSettingsModel()
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Backs PrinterNameWithIndex and is set separately from _printerName; nothing here keeps
        /// the two in step.
        /// </summary>
        private string _printerNameWithIndex;
        private string _printerName;
        /// <summary>
        /// Printer name
        /// </summary>
        public string PrinterName
        {
            get => _printerName;
            set
            {
                // Setters of this form notify even when the value is unchanged, so writing the
                // same name again still makes bindings refresh.
                _printerName = value;
                RaisePropertyChanged(nameof(PrinterName));
            }
        }
        /// <summary>
        /// Printer name with index 
        /// </summary>
        public string PrinterNameWithIndex
        {
            get => _printerNameWithIndex;
            set
            {
                _printerNameWithIndex = value;
                RaisePropertyChanged(nameof(PrinterNameWithIndex));
            }
        }

        private string _driverName;
        /// <summary>
        /// Driver Name
        /// </summary>
        public string DriverName
        {
            get => _driverName;
            set
            {
                _driverName = value;
                RaisePropertyChanged(nameof(DriverName));
            }
        }

        private bool _isDirectPrinter;
        /// <summary>
        /// Is Direct printer
        /// </summary>
        public bool IsDirectPrinter
        {
            get => _isDirectPrinter;
            set
            {
                _isDirectPrinter = value;
                RaisePropertyChanged(nameof(IsDirectPrinter));
            }
        }

        private PrintOptions _printOptions;
        /// <summary>
        /// Print options
        /// </summary>
        public PrintOptions PrintOptions
        {
            get => _printOptions;
            set
            {
                _printOptions = value;
                RaisePropertyChanged(nameof(PrintOptions));
            }
        }

        /// <summary>
        /// Backs the RegionCollection property, while _region holds the single item exposed as
        /// Region; setting one does not update the other.
        /// </summary>
        private RegionCollection _regions;
        /// <summary>
        /// Region collection
        /// </summary>
        public RegionCollection RegionCollection
        {
            get => _regions;
            set
            {
                _regions = value;
                RaisePropertyChanged(nameof(RegionCollection));
            }
        }

        private Region _region;
        /// <summary>
        /// Selected Region
        /// </summary>
        public Region Region
        {
            get => _region;
            set
            {
                _region = value;
                RaisePropertyChanged(nameof(Region));
            }
        }

        /// <summary>
        /// Each write replaces the whole list and notifies once; adding items to the existing list
        /// sends no notification.
        /// </summary>
        private List<PrintLabelPreview> _printPreviewList;
        public List<PrintLabelPreview> PrintPreviewList
        {
            get => _printPreviewList;
            set
            {
                _printPreviewList = value;
                RaisePropertyChanged(nameof(PrintPreviewList));
            }
        }

        private LabelPartInfo _partInfo;
		public LabelPartInfo PartInfo
		{
			get => _partInfo;
			set
			{
				_partInfo = value;
				RaisePropertyChanged(nameof(PartInfo));
			}
		}

		private bool _hasCutEntities;
        public bool HasCutEntities
        {
            get => _hasCutEntities;
            set
            {
                _hasCutEntities = value;
                RaisePropertyChanged(nameof(HasCutEntities));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether IsTearOff.
        /// </summary>
        private bool _isTearOff;
        public bool IsTearOff
        {
            get
            {
                return _isTearOff;
            }

            set
            {
                // The equality guard means writing the current value again does not raise
                // PropertyChanged, unlike the setters above.
                if (_isTearOff != value)
                {
                    _isTearOff = value;
                    RaisePropertyChanged(nameof(IsTearOff));
                }
            }
        }

        private bool _isCutAtEndOfJobSinceLabelTooSmall;
        public bool IsCutAtEndOfJobSinceLabelTooSmall
        {
            get => _isCutAtEndOfJobSinceLabelTooSmall;
            set
            {
                if (_isCutAtEndOfJobSinceLabelTooSmall != value)
                {
                    _isCutAtEndOfJobSinceLabelTooSmall = value;
                    RaisePropertyChanged(nameof(IsCutAtEndOfJobSinceLabelTooSmall));
                }
            }
        }

        private bool _isPostPrintOptionsComboBoxEnabled;
        public bool IsPostPrintOptionsComboBoxEnabled
        {
            get => _isPostPrintOptionsComboBoxEnabled;
            set
            {
                if (_isPostPrintOptionsComboBoxEnabled != value)
                {
                    _isPostPrintOptionsComboBoxEnabled = value;
                    RaisePropertyChanged(nameof(IsPostPrintOptionsComboBoxEnabled));
                }
            }
        }

        /// <summary>
        /// The field name differs in word order from the DisplayDisabledEndofJobTooltip property it
        /// backs, and the property notifies under its own name.
        /// </summary>
        private bool _displayEndofJobDisabledTooltip;
        public bool DisplayDisabledEndofJobTooltip
        {
            get => _displayEndofJobDisabledTooltip;
            set
            {
                if (_displayEndofJobDisabledTooltip != value)
                {
                    _displayEndofJobDisabledTooltip = value;
                    RaisePropertyChanged(nameof(DisplayDisabledEndofJobTooltip));
                }
            }
        }

        /// <summary>
        /// Being an auto-property, a new ExtendedPrintOptions object is not announced to bindings,
        /// so views read it only when they next look it up.
        /// </summary>
        public ExtendedPrintOptions ExtendedPrintOptions { get; set; }

        #endregion
    }
}
