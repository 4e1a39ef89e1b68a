/*
 * Lets the user choose which labels to print (all, current range, revision, counter or previously
 * printed) and shows the settings panel for that mode. Choosing an item through
 * LabelsToPrintComboBoxItem or SetLabelsToPrintSelection writes the mode into the PrintControl
 * held in DataContext and calls LabelsToPrintSelectionChanged. That method swaps the panels,
 * refreshes the counter preview, and backs up or restores the user design. Typed range text is
 * limited to digits, commas and hyphens. Apply parses the text into CustomPrintRange items, raises
 * the bubbling PrintRangeChanged event and passes the ranges to the PrintControl. Previously
 * printed labels are picked in a modal CounterReprintLabelsDialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using PrintEngine.Printing;
using PrintEngine.Common;
using System.Windows.Input;
using TORVOVO.Core;
using TORVOVO.Core.Services;
using System.Linq;
using TORVOVO.Common.Components.Commands;
using PrintEngine.UDF.Databinding;
using PrintEngine.UDF;
using PrintEngine.UDF.Controls;

namespace TORVOVO.Common.Components
{
    /// <summary>
    /// Interaction logic for LabelsToPrintControl.xaml
    /// </summary>
    public partial class LabelsToPrintControl : UserControl, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Characters accepted by PrintRangeText_PreviewTextInput; typed text holding anything else
        /// is blocked. Spaces are not in the list, so a space can't be typed into the range box.
        /// </summary>
        public static readonly List<char> validChars = new List<char>
        {
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ',', '-'
        };

        #region Events
        /// <summary>
        /// Bubbling routed event raised by ApplyPrintRangeButton_Click once a range string parses,
        /// so handlers on ancestor elements receive the parsed ranges.
        /// </summary>
        public static readonly RoutedEvent PrintRangeChangedEvent = EventManager.RegisterRoutedEvent("PrintRangeChanged",
            RoutingStrategy.Bubble, typeof(EventHandler<PrintRangeChangedEventArgs>), typeof(PrintRangeChangedEventArgs));

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Members

        /// <summary>
        /// Both ranges are created in the constructor, and SetPrintRange later updates them in
        /// place instead of replacing them.
        /// </summary>
        private ReversablePrintRange _printRange;
        private ReversablePrintRange _originalPrintRange;
        private LabelsToPrintComboBoxItem _labelsToPrintComboBoxItem;

        private string _printRangeValue;
        private bool _printRangeApplyButtonEnabled;

        #endregion

        #endregion

        public LabelsToPrintControl()
        {
            // Created before InitializeComponent, so both ranges exist when the XAML is loaded.
            _printRange = new ReversablePrintRange();
            _originalPrintRange = new ReversablePrintRange();
            InitializeComponent();
            
            // The range panel starts hidden; LabelsToPrintSelectionChanged shows it only for the
            // Current mode.
            printRangeSettings.Visibility = Visibility.Collapsed;
            MessageService = BWServiceLocator.Current.GetUserInteractionService();

            // Runs from the previously-printed button and when that mode is selected; opens the
            // reprint selection dialog.
            GetPreviouslyPrintedLabelsCommand = new RelayCommand(obj =>
            {
                SetupPreviouslyPrintedLabelsDialog();
            });
        }
        
        #region ICommands Properties
        public ICommand GetPreviouslyPrintedLabelsCommand { get; set; }
        #endregion

        #region Properties

        protected IUserInteractionService MessageService { get; }

        public ReversablePrintRange PrintRange
        {
            set
            {
                _printRange = value;
                NotifyPropertyChanged("PrintRange");
            }
            get
            {
                return _printRange;
            }
        }

        public ReversablePrintRange OriginalPrintRange
        {
            set
            {
                _originalPrintRange = value;
                NotifyPropertyChanged("OriginalPrintRange");
            }
            get
            {
                return _originalPrintRange;
            }
        }

        private bool _isShowSelection = true;

        public bool IsShowSelection
        {
            get { return _isShowSelection; }
            set
            {
                _isShowSelection = value;
                NotifyPropertyChanged("IsShowSelection");
            }
        }

        /// <summary>
        /// A non-null item stores its mode in PrintOptions.LabelsToPrint when DataContext is a
        /// PrintControl, and updates the panels in either case. Setting null only raises the change
        /// notification.
        /// </summary>
        public LabelsToPrintComboBoxItem LabelsToPrintComboBoxItem
        {
            set
            {
                _labelsToPrintComboBoxItem = value;
                if (_labelsToPrintComboBoxItem != null &&
                    DataContext is PrintControl printControl)
                {
                    printControl.PrintOptions.LabelsToPrint = _labelsToPrintComboBoxItem.labelsToPrint;
                    LabelsToPrintSelectionChanged(_labelsToPrintComboBoxItem.labelsToPrint);
                }
                else if (_labelsToPrintComboBoxItem != null)
                {
                    LabelsToPrintSelectionChanged(_labelsToPrintComboBoxItem.labelsToPrint);
                }
                NotifyPropertyChanged("LabelsToPrintComboBoxItem");
            }
            get
            {
                return _labelsToPrintComboBoxItem;
            }
        }

        /// <summary>
        /// Raw text of the range box, parsed only when Apply is clicked. An equal value is ignored,
        /// so no redundant notification is raised.
        /// </summary>
        public string PrintRangeValue
        {
            get { return _printRangeValue; }
            set
            {
                if (_printRangeValue == value) return;

                _printRangeValue = value;
                NotifyPropertyChanged("PrintRangeValue");
            }
        }

        private Visibility _showPrintRangeErrorVisibility = Visibility.Collapsed;
        /// <summary>
        /// Gets or sets the visibility of the print range error.
        /// </summary>
        public Visibility ShowPrintRangeErrorVisibility
        {
            get { return _showPrintRangeErrorVisibility; }
            set
            {
                if (_showPrintRangeErrorVisibility != value)
                {
                    _showPrintRangeErrorVisibility = value;
                    NotifyPropertyChanged("ShowPrintRangeErrorVisibility");
                }
            }
        }

        /// <summary>
        /// Turned on by PrintRangeText_PreviewTextInput after accepted input; nothing in this class
        /// turns it off.
        /// </summary>
        public bool PrintRangeApplyButtonEnabled
        {
            get { return _printRangeApplyButtonEnabled; }
            set
            {
                if (_printRangeApplyButtonEnabled == value) return;
                _printRangeApplyButtonEnabled = value;
                NotifyPropertyChanged("PrintRangeApplyButtonEnabled");
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Copies start and end into the two ranges already held instead of storing the argument.
        /// Only a PrintRange notification is raised, so the OriginalPrintRange values change
        /// without one.
        /// </summary>
        public void SetPrintRange(ReversablePrintRange printRange)
        {
            OriginalPrintRange.StartLabel = printRange.StartLabel;
            OriginalPrintRange.EndLabel = printRange.EndLabel;

            _printRange.StartLabel = printRange.StartLabel;
            _printRange.EndLabel = printRange.EndLabel;

            NotifyPropertyChanged("PrintRange");
        }

        internal void RestorePrintRange()
        {
            // Only empties the range text box; the held ranges are not touched.
            txtRangeText.Clear();
        }

        /// <summary>
        /// Takes the first combo item whose mode matches and assigns it through the
        /// LabelsToPrintComboBoxItem setter, so the panels and PrintOptions update too. Returns
        /// false and changes nothing if no item matches. Every item in ItemsSource must be a
        /// LabelsToPrintComboBoxItem, or the cast throws.
        /// </summary>
        public bool SetLabelsToPrintSelection(LabelsToPrint labelsToPrintSelection)
        {
            var valueFound = false;
            foreach (var item in LabelsToPrintComboBox.ItemsSource)
            {
                var labelToPrint = (LabelsToPrintComboBoxItem) item;
                if (labelToPrint.labelsToPrint == labelsToPrintSelection)
                {
                    LabelsToPrintComboBoxItem = labelToPrint;
                    valueFound = true;
                    break;
                }
            }

            return valueFound;
        }
        #endregion

        private void NotifyPropertyChanged(String propName)
        {
            // Also invalidates the visual, so the control re-renders after every property change.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));

            this.InvalidateVisual();
        }

        private void ApplyPrintRangeButton_Click(object sender, RoutedEventArgs e)
        {
            // On a parse error the error text is shown and the method stops, so no event is raised
            // and PrintOptions is left as it was.
            var parserResult = PrintRangeParser(PrintRangeValue);
            if (parserResult.HasRangeError)
            {
                ShowPrintRangeErrorVisibility = Visibility.Visible;
                return;
            }

            // Fire parent event
            var args = new PrintRangeChangedEventArgs(LabelsToPrintControl.PrintRangeChangedEvent);
            // The event carries an empty ReversablePrintRange; the parsed ranges travel in
            // CustomPrintRanges.
            args.PrintRange = new ReversablePrintRange();
            args.CustomPrintRanges = parserResult.PrintRange;
            RaiseEvent(args);

            if (DataContext is PrintControl printControl)
            {
                // Stores the raw text, not the parsed list.
                printControl.PrintOptions.UserSpecifiedRanges = PrintRangeValue;
                if (printControl.PrintOptions.HasCounter)
                {
                    // A successful parse always yields at least one range, so FirstOrDefault
                    // returns an item here. The counter preview spans the lowest start and the
                    // highest end: for "5-8,1-3" that is 1 to 8.
                    var minStart = args.CustomPrintRanges.OrderBy(r => r.StartLabel).FirstOrDefault().StartLabel;
                    var maxEnd = args.CustomPrintRanges.OrderByDescending(r => r.EndLabel).FirstOrDefault().EndLabel;
                    printControl.SetPrintRangeBasedInCounterLabelNumber(minStart, maxEnd);
                }

                printControl.CheckCutOptionSettingWithPrintJobLength();
            }
        }

        private void CounterPreviouslyPrintedSelect_Click(object sender, RoutedEventArgs e)
        {
            GetPreviouslyPrintedLabelsCommand?.Execute(null);
        }

        /// <summary>
        /// Every mode except PreviouslyPrintedLabels first restores a backed-up design, so leaving
        /// that mode brings the user design back. At most one of the three panels is visible, and
        /// none for All and Revision.
        /// </summary>
        private void LabelsToPrintSelectionChanged(LabelsToPrint labelsToPrint)
        {
            switch (labelsToPrint)
            {
                case LabelsToPrint.All:
                    RestoreUDFDesign();
                    printRangeSettings.Visibility = Visibility.Collapsed;
                    counterRangeSettings.Visibility = Visibility.Collapsed;
                    counterPreviouslyPrintedLabelsSettings.Visibility = Visibility.Collapsed;
                    break;
                case LabelsToPrint.Current:
                    RestoreUDFDesign();
                    printRangeSettings.Visibility = Visibility.Visible;
                    counterRangeSettings.Visibility = Visibility.Collapsed;
                    counterPreviouslyPrintedLabelsSettings.Visibility = Visibility.Collapsed;
                    // Refreshes the counter preview over PrintControl.PrintRange; does nothing
                    // when the options have no counter.
                    RefreshPreviewOnRanges();
                    break;
                case LabelsToPrint.Revision:
                    RestoreUDFDesign();

                    printRangeSettings.Visibility = Visibility.Collapsed;
                    counterRangeSettings.Visibility = Visibility.Collapsed;
                    counterPreviouslyPrintedLabelsSettings.Visibility = Visibility.Collapsed;
                    break;
                case LabelsToPrint.Counter:
                    RestoreUDFDesign();
                    printRangeSettings.Visibility = Visibility.Collapsed;
                    counterRangeSettings.Visibility = Visibility.Visible;

                    counterPreviouslyPrintedLabelsSettings.Visibility = Visibility.Collapsed;
                    RefreshPreviewOnIncrementLabel();
                    break;
                case LabelsToPrint.PreviouslyPrintedLabels:
                    // Swaps the user design for an empty one while this mode is active.
                    BackupUDFDesign();

                    printRangeSettings.Visibility = Visibility.Collapsed;
                    counterRangeSettings.Visibility = Visibility.Collapsed;
                    counterPreviouslyPrintedLabelsSettings.Visibility = Visibility.Visible;

                    // The dialog opens here only while the print control does not report that it
                    // is updating.
                    if (DataContext is PrintControl printControl && !printControl.IsUpdatingPrintControl)
                    {
                        GetPreviouslyPrintedLabelsCommand?.Execute(null);
                    }
                    break;
            }
        }

        /// <summary>
        /// With a PrintControl present and no splash helper showing, the dialog loads the counter
        /// history for the current design file and preselects the stored labels. OK then saves the
        /// new selection back to CounterHistoryManager and generates the reprint labels. Otherwise
        /// OK only closes the dialog. In both cases OK is enabled only while something is selected.
        /// </summary>
        private void SetupPreviouslyPrintedLabelsDialog()
        {
            var printControl = DataContext as PrintControl;
            var combineDialog = new ModalDialog<CounterReprintLabelsDialog>();
            combineDialog.Title = Properties.Resources.CounterPreviouslyPrintedLabelsTitle;

            if (printControl is not null && !printControl.IsShowSplashScreenHelper)
            {
                combineDialog.DialogContent.LoadPrintedLabelsForFile(printControl.CounterHistoryManager,
                    printControl.LabelDesignFile.FilePath);
                combineDialog.DialogContent.SetupSelectedLabels(printControl.CounterHistoryManager.SelectedLabels);
                combineDialog.DialogContent.ClickOkButton = new RelayCommand(parameter =>
                    {
                        printControl.CounterHistoryManager.SelectedLabels = combineDialog.DialogContent.GetSelectedLabels();
                        printControl.GenerateAndShowReprintLabels(printControl.CounterHistoryManager.SelectedLabels);
                        combineDialog.Close();
                    }, _ => combineDialog.DialogContent.AnySelected);
            }
            else
                combineDialog.DialogContent.ClickOkButton = new RelayCommand(parameter =>
                    {
                        combineDialog.Close();
                    }, _ => combineDialog.DialogContent.AnySelected);


            combineDialog.ShowDialog();
        }

        /// <summary>
        /// Back up the user design (if the label properties have deviced to preview) and replace by an empty design.
        /// In the way, counter preview will work as the way it has to be without messing up with user design data viewer.
        /// </summary>
        private void BackupUDFDesign()
        {
            var printControl = (DataContext as PrintControl);
            // An existing backup means the design is already swapped out. Returning here stops a
            // second call from backing up the empty design over the real one.
            if (printControl is null || printControl.UDFDesignBackup is not null) return;
            
            // Data schemes are copied onto the clone separately, right after.
            printControl.UDFDesignBackup = printControl.UDFDesign.Clone(false) as Design;

            CopySchemesBetweenDesigns(printControl.UDFDesign, printControl.UDFDesignBackup);

            // PrintRegion is cleared together with the design; RestoreUDFDesign sets it to the
            // restored design's first region.
            printControl.UDFDesign = new Design();
            printControl.PrintRegion = null;

            printControl.RefreshPreview();
        }

        /// <summary>
        /// Restore the user label design if anything was linked when the PreviouslyPrintedLabel label print mode was selected. 
        /// </summary>
        private void RestoreUDFDesign()
        {
            var printControl = (DataContext as PrintControl);

            if (printControl is not null)
            {
                if (printControl.UDFDesignBackup is not null)
                {
                    // Restores from a fresh clone of the backup, then clears the backup so the
                    // next switch to PreviouslyPrintedLabels takes a new one.
                    printControl.UDFDesign = printControl.UDFDesignBackup.Clone(false) as Design;

                    CopySchemesBetweenDesigns(printControl.UDFDesignBackup, printControl.UDFDesign);

                    printControl.PrintRegion = printControl.UDFDesign.Regions.First();
                    
                    printControl.RefreshPreview();
                    printControl.UDFDesignBackup = null;
                }

                // Runs on every mode change except PreviouslyPrintedLabels, whether or not a
                // backup existed.
                printControl.CheckCutOptionSettingWithPrintJobLength();
            }
        }

        private void RefreshPreviewOnIncrementLabel()
        {
            if (DataContext is PrintControl printControl &&
                printControl.PrintOptions.HasCounter)
            {
                // Sizes the counter preview from CounterNumberOfLabels instead of a start and end.
                printControl.SetPrintRangeBasedInCounterLabelNumber(printControl.CounterNumberOfLabels);
            }
        }

        private void RefreshPreviewOnRanges()
        {
            if (DataContext is PrintControl printControl &&
                printControl.PrintOptions.HasCounter)
            {
                printControl.SetPrintRangeBasedInCounterLabelNumber(printControl.PrintRange.StartLabel,
                    printControl.PrintRange.EndLabel);
            }
        }

        /// <summary>
        /// Counter schemes, picked by the serialized counter adapter type id, are cloned as a list
        /// through CounterPrintingHelper. Every other scheme is cloned one by one with Clone. All
        /// clones are added to newDesign, and oldDesign is not changed.
        /// </summary>
        private void CopySchemesBetweenDesigns(Design oldDesign, Design newDesign)
        {
            foreach (var scheme in CounterPrintingHelper.CloneCounterSchemeList(oldDesign.GetDataSchemes(s => s.DataAdapter.TypeId == DataBindingConstants.SerializedCounterDataAdapterTypeId)))
            {
                newDesign.AddDataScheme(scheme);
            }

            foreach (var scheme in oldDesign.GetDataSchemes(s => s.DataAdapter.TypeId != DataBindingConstants.SerializedCounterDataAdapterTypeId))
            {
                newDesign.AddDataScheme(scheme.Clone());
            }
        }

        private void PrintRangeText_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any new typing hides a parse error shown by Apply.
            if (ShowPrintRangeErrorVisibility == Visibility.Visible)
            {
                ShowPrintRangeErrorVisibility = Visibility.Collapsed;
            }
            
            var targetText = e.Text;
            
            // Setting Handled to true discards the input, so whitespace never reaches the box.
            if (string.IsNullOrWhiteSpace(targetText))
            {
                //No thing to check avoid input empty text.
                e.Handled = true;
                return;
            }
            
            var charArray = targetText.ToCharArray();
            // One disallowed character rejects the whole composed text: "1a" arriving at once
            // inserts nothing.
            foreach (var c in charArray)
            {
                if (!validChars.Contains(c))
                {
                    //Invalid character found.
                    e.Handled = true;
                    return;
                }
            }
            PrintRangeApplyButtonEnabled = true;
        }

        /// <summary>
        /// Given a print range string such as "1 - 100", parse
        /// the string and return a print range
        /// </summary>
        /// <param name="printRangeString"></param>
        /// <returns></returns>
        private PrintRangeResult PrintRangeParser(string printRangeString)
        {
            // Holds the collected ranges. HasRangeError is set to false only after every piece
            // parses.
            PrintRangeResult result = new PrintRangeResult();

            try
            {
                //For strings with commas, we split them and run them through again
                //This way we get get something like 1-2,3-5,6-7,8-10
                IEnumerable<string[]> parts = printRangeString.Split(',').Select(x => x.Split('-'));
                
                // Each comma piece is split on '-', and its first and last parts become the start
                // and end. For example, "1-100" gives 1 to 100, "7" gives 7 to 7, and "1-2-3"
                // gives 1 to 3. A start above its end, as in "9-2", is kept. Empty parts make
                // int.Parse throw, so "1,,2" and "-5" fail.
                var customRanges = parts.Select(p => new CustomPrintRange() { StartLabel = int.Parse(p.First()), EndLabel = int.Parse(p.Last()) });

                // The Select calls are lazy, so int.Parse throws while this loop runs, inside the
                // try. A null string throws at Split and is caught as well.
                foreach (var customRange in customRanges)
                {
                    result.PrintRange.Add(customRange);
                }
            }
            catch (Exception)
            {
                // Any exception returns a fresh result with the error flag set and no ranges,
                // discarding ranges already added.
                return new PrintRangeResult() { HasRangeError = true };
            }
            
            result.HasRangeError = false;
            return result;
        }
    }

    /// <summary>
    /// Event data for PrintRangeChanged. CustomPrintRanges starts empty, and PrintRange stays null
    /// until the code raising the event sets it.
    /// </summary>
    public class PrintRangeChangedEventArgs : RoutedEventArgs
    {
        public ReversablePrintRange PrintRange;
        public List<CustomPrintRange> CustomPrintRanges;

        public PrintRangeChangedEventArgs(RoutedEvent id) : base(id)
        {
            CustomPrintRanges = new List<CustomPrintRange>();
        }
    }

    /// <summary>
    /// One combo box entry. Description and Enabled are dependency properties so they can be bound,
    /// and Enabled defaults to false. image, title and labelsToPrint are plain properties;
    /// labelsToPrint is the value SetLabelsToPrintSelection matches on.
    /// </summary>
    public class LabelsToPrintComboBoxItem : DependencyObject
    {
        public System.Windows.Media.ImageSource image { get; set; }
        public string title { get; set; }

        public static readonly DependencyProperty DescriptionProperty =
            DependencyProperty.Register("Description", typeof(string), typeof(LabelsToPrintComboBoxItem),
            new PropertyMetadata(null));

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.Register("Enabled", typeof(bool), typeof(LabelsToPrintComboBoxItem),
            new PropertyMetadata(false));

        public LabelsToPrint labelsToPrint { get; set; }

        public bool Enabled
        {
            get { return (bool)GetValue(EnabledProperty); }
            set { SetValue(EnabledProperty, value); }
        }
    }


    /// <summary>
    /// Freezable that holds a bound value in Data. Placed in resources, a Freezable can inherit a
    /// DataContext, so elements outside the visual tree can bind through it.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this factory to create new instances.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }

    /// <summary>
    /// Parser output: an empty list with HasRangeError false until the parser fills it.
    /// </summary>
    public class PrintRangeResult
    {
        public PrintRangeResult()
        {
            PrintRange = new List<CustomPrintRange>();
        }

        public bool HasRangeError { get; set; }
        public List<CustomPrintRange> PrintRange { get; set; }
    }

    /// <summary>
    /// One parsed range; no order between start and end and no sign is enforced.
    /// </summary>
    public class CustomPrintRange
    {
        public int StartLabel { get; set; }
        public int EndLabel { get; set; }
    }
}
