/*
 * Models one file entry in a print job: its identity and source details, a copy quantity, its
 * print options and a derived total of labels to print. Each setter raises PropertyChanged through
 * NotifyPropertyChanged, and a few setters skip the event when the value is unchanged. The item
 * listens to its PrintOptions object, to that object's PrintRanges collection and to its own
 * PropertyChanged event. All three paths end in GenerateTotalPrintedLabelCount, which sums range
 * subtotals into TotalLabelsToPrint. Dispose removes those subscriptions and disposes any attached
 * LabelDesignFile.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using PrintEngine.Common;
using PrintEngine.Printing;

namespace TORVOVO.Common.Components
{
    [Serializable]
    public class JobFileItem : INotifyPropertyChanged, IDisposable, IComparable<JobFileItem>
    {
        private Guid _id;
        private string _fileName;
        private string _originalFilePath;
        private string _applicationName;
        private byte[] _appIcon;
        private LabelDesignFile _labelDesignFile;
        private int _quantity;
        private PrintOptions _printOptions;
        private ReversablePrintRange _printRange;
        private int _totalLabelsToPrint;
        private bool _showWindowLabelWarningMessage;
        private bool _driverPrintMirrorFlag;
        /// <summary>
        /// Starts as null; the lifted == in the setter treats null == null as equal, so assigning
        /// null again raises nothing.
        /// </summary>
        private bool? _isJ7300DriverMirroredPrint;
        private EndOfJobCutOption? _j7300DriverCutOption;

        /* File information fields */

        [XmlAttribute("ID")]
        public Guid ID
        {
            get { return _id; }
            set
            {
                _id = value;
                NotifyPropertyChanged();
            }
        }

        [XmlAttribute("FileName")]
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// XmlIgnore only affects reflection-based XmlSerializer; JobMetadata.WriteXml still writes
        /// this value as the OriginalFilePath attribute, and ReadXml reads it back.
        /// </summary>
        [XmlIgnore]
        public string OriginalFilePath
        {
            get { return _originalFilePath; }
            set
            {
                _originalFilePath = value;
                NotifyPropertyChanged();
            }
        }

        [XmlAttribute("ApplicationName")]
        public string ApplicationName
        {
            get { return _applicationName; }
            set
            {
                _applicationName = value;
                NotifyPropertyChanged();
            }
        }

        [XmlIgnore]
        public byte[] AppIcon
        {
            get { return _appIcon; }
            set
            {
                _appIcon = value;
                NotifyPropertyChanged();
            }
        }

        [XmlIgnore]
        public LabelDesignFile LabelDesignFile
        {
            get { return _labelDesignFile; }
            set
            {
                _labelDesignFile = value;
                NotifyPropertyChanged();
            }
        }

        [XmlIgnore]
        public bool ShowWindowLabelWarningMessage
        {
            get { return _showWindowLabelWarningMessage; }
            set
            {
                // Returning early on an unchanged value keeps listeners from getting an event when
                // the same flag is set again; setters without this check, such as FileName, notify
                // on every assignment.
                if (_showWindowLabelWarningMessage == value)
                {
                    return;
                }

                _showWindowLabelWarningMessage = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// JobMetadata's hand-written XML neither writes nor reads this flag, so it does not
        /// survive a save and load through that class.
        /// </summary>
        public bool DriverPrintMirrorFlag
        {
            get { return _driverPrintMirrorFlag; }

            set
            {
                if (_driverPrintMirrorFlag == value)
                {
                    return;
                }
                _driverPrintMirrorFlag = value;
                NotifyPropertyChanged();
            }
        }

        [XmlAttribute("Quantity")]
        public int Quantity
        {
            get { return _quantity; }
            set
            {
                _quantity = value;
                NotifyPropertyChanged();
            }
        }

        [XmlIgnore]
        public PrintOptions PrintOptions
        {
            get
            {
                return _printOptions;
            }

            set
            {
                // Unhook events if we are switching PrintOptions
                if (_printOptions != null)
                {
                    _printOptions.PropertyChanged -= OnPrintOptionsPropertyChanged;
                    _printOptions.PrintRanges.CollectionChanged -= OnPrintRangesCollectionChanged;
                }

                // Assign the newly assigned options        
                _printOptions = value;

                if (_printOptions != null)
                {
                    // Hook events for the newly assigned options
                    _printOptions.PropertyChanged += OnPrintOptionsPropertyChanged;
                    _printOptions.PrintRanges.CollectionChanged += OnPrintRangesCollectionChanged;
                }

                // Raising PrintOptions reaches OnJobFileItemPropertyChanged, which recomputes the
                // total from the new options' ranges.
                NotifyPropertyChanged();
            }
        }

        [XmlIgnore]
        public bool? IsJ7300DriverMirroredPrint
        {
            get { return _isJ7300DriverMirroredPrint; }
            set
            {
                if (_isJ7300DriverMirroredPrint == value)
                {
                    return;
                }
                _isJ7300DriverMirroredPrint = value;
                NotifyPropertyChanged();
            }
        }

        [XmlIgnore]
        public EndOfJobCutOption? J7300DriverCutOption
        {
            get { return _j7300DriverCutOption; }
            set
            {
                if (_j7300DriverCutOption == value)
                {
                    return;
                }
                _j7300DriverCutOption = value;
                NotifyPropertyChanged();
            }
        }

        [XmlIgnore]
        public ReversablePrintRange PrintRange
        {
            get { return _printRange; }
            set
            {
                _printRange = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// When different print options exist for each file, the true total labels to print count needs to be calculated based off the printer options.
        /// </summary>
        [XmlIgnore]
        public int TotalLabelsToPrint
        {
            get
            {
                return _totalLabelsToPrint;
            }

            set
            {
                _totalLabelsToPrint = value;

                NotifyPropertyChanged();
                // IsShowTotalLabelsToPrint is computed and has no setter, so its change is
                // announced here whenever the total is assigned.
                NotifyPropertyChanged("IsShowTotalLabelsToPrint");
            }
        }

        [XmlIgnore]
        public bool IsShowTotalLabelsToPrint => TotalLabelsToPrint != Quantity;

        [XmlIgnore]
        public bool IsFileStored => LabelDesignFile.IsStored;

        [XmlIgnore]
        public bool IsFileStoredInWindowsTempFolder
        {
            get
            {
                // Prefix match against the temp directory using string.StartsWith, which compares
                // case-sensitively under the current culture; a null or empty path is never
                // counted as temporary.
                return (!string.IsNullOrEmpty(OriginalFilePath)) && (OriginalFilePath.StartsWith(System.IO.Path.GetTempPath()));
            }
        }

        public bool PrinterPriorityEvaluated { get; set; }

        public JobFileItem()
        {
            // JobMetadata.ReadXml builds items through this constructor and then overwrites these
            // defaults from the saved attributes.
            Quantity = 1;
            ID = Guid.NewGuid();
            PrinterPriorityEvaluated = false;
            PrintOptions = new PrintOptions()
            {
                LabelsToPrint = LabelsToPrint.AllLabels,
                Collate = false,
                LabelCopies = 1,
                PrintLabelsInReverse = false,
            };

            PrintRange = new ReversablePrintRange();

            // This subscription comes after the PrintOptions assignment above, so that first
            // assignment runs no recount, and TotalLabelsToPrint stays 0 until the options or
            // their ranges change.
            this.PropertyChanged += OnJobFileItemPropertyChanged;
        }

        private void OnPrintRangesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
        {
            GenerateTotalPrintedLabelCount();
        }

        private void OnPrintOptionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            GenerateTotalPrintedLabelCount();
        }

        private void OnJobFileItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only replacing the whole PrintOptions object triggers a recount here; changes inside
            // it arrive through OnPrintOptionsPropertyChanged and OnPrintRangesCollectionChanged.
            if (e.PropertyName == nameof(PrintOptions))
            {
                GenerateTotalPrintedLabelCount();
            }
        }

        /// <summary>
        /// Sums Subtotal over PrintOptions.PrintRanges, not over PrintRange; e.g. subtotals 4 and 6
        /// give 10, and an empty collection gives 0. Assigning through the property raises both
        /// total notifications.
        /// </summary>
        private void GenerateTotalPrintedLabelCount()
        {
            var totalLabelsToPrint = 0;
            foreach (PrintEngine.Printing.PrintRange printRange in PrintOptions.PrintRanges)
            {
                totalLabelsToPrint += printRange.Subtotal;
            }
            TotalLabelsToPrint = totalLabelsToPrint;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propName = null)
        {
            // CallerMemberName fills propName with the calling property's name, so setters pass no
            // argument; when there are no subscribers, nothing is raised.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public int CompareTo(JobFileItem compareItem)
        {
            // A null item or a null FileName on the other item returns 1, which sorts this item
            // after it. Otherwise culture-sensitive string.Compare decides, and a null FileName on
            // this item sorts before any non-null name.
            return compareItem?.FileName != null ? string.Compare(FileName, compareItem.FileName) : 1; // if file is null, assume newer
        }

        public void Dispose()
        {
            // Reverses each subscription made by the constructor and the PrintOptions setter.
            PropertyChanged -= OnJobFileItemPropertyChanged;
            if (_printOptions != null)
            {
                _printOptions.PropertyChanged -= OnPrintOptionsPropertyChanged;
                _printOptions.PrintRanges.CollectionChanged -= OnPrintRangesCollectionChanged;
            }

            // The property is not cleared afterwards, so it still returns the disposed object.
            this.LabelDesignFile?.Dispose();
        }
    }
}
