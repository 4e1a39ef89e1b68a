/*
 * View model for one entry in a reprint list, with multi-select behaviour shared across the
 * collection the entry belongs to. Every entry holds the same LabelsToReprint collection. Its
 * position-based LabelIndex, the single IsLastSelected anchor and the click handling all read that
 * collection. The mouse click command runs MouseLeftButtonDown, which applies the plain, Ctrl or
 * Shift selection rules and then fires ExternalEvent. Property setters raise PropertyChanged only
 * when the value actually changes.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using PrintEngine.UDF;
using System.Windows;
using System.Windows.Input;
using TORVOVO.Common.Components.Commands;

namespace TORVOVO.Common.Components
{
    public class LabelsToReprintViewModel : INotifyPropertyChanged
    {
        #region // Fields & Properties //

        private ICommand _mouseClickEvent;
        private ICommand _externalEvent;
        private ObservableCollection<LabelsToReprintViewModel> _labelsToReprint;
        private bool _isSelected;
        private bool _isLastSelected;
        private DateTime _date;
        private string _labelImagePath;
        private MemoryStream _labelImageStream;

        public ICommand MouseClickEvent
        {
            get { return _mouseClickEvent; }
            set
            {
                if (_mouseClickEvent == value)
                    return;
                _mouseClickEvent = value;
                NotifyPropertyChanged("MouseClickEvent");
            }
        }
        public ICommand ExternalEvent
        {
            get { return _externalEvent; }
            set
            {
                if (_externalEvent == value)
                    return;
                _externalEvent = value;
                NotifyPropertyChanged("ExternalEvent");
            }
        }
        public ObservableCollection<LabelsToReprintViewModel> LabelsToReprint
        {
            get { return _labelsToReprint; }
            set
            {
                if (_labelsToReprint == value)
                    return;
                _labelsToReprint = value;
                NotifyPropertyChanged("LabelsToReprint");
            }
        }
        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                if (this._isSelected == value)
                    return;

                this._isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }
        public bool IsLastSelected
        {
            get { return this._isLastSelected; }
            set
            {
                if (this._isLastSelected == value)
                    return;

                if (value)
                {
                    // Setting true first clears the flag on every entry in the shared list, so at
                    // most one entry is the anchor for Shift selection; the list must be set for
                    // this.
                    _labelsToReprint.ToList().ForEach(ltr => ltr.IsLastSelected = false);
                }

                this._isLastSelected = value;
                NotifyPropertyChanged("IsLastSelected");
            }
        }
        public Visibility ShowDate { get { return _showDate; } set { if (_showDate == value) { return; } _showDate = value; NotifyPropertyChanged("ShowDate"); } }
        /// <summary>
        /// Built from the print time using the current culture's short date and short time
        /// patterns.
        /// </summary>
        public string Date { get { return string.Format("{0} {1}", _date.ToShortDateString(), _date.ToShortTimeString()); } }
        public DateTime DatePrinted { get { return _date; } set { if (_date == value) { return; } _date = value; NotifyPropertyChanged("DatePrinted"); } }
        /// <summary>
        /// One-based position in the shared list; an entry that is not in the list gives 0.
        /// </summary>
        public int LabelIndex { get { return _labelsToReprint.IndexOf(this) + 1; } }
        public string LabelImagePath { get { return _labelImagePath; } set { if (_labelImagePath == value) { return; } _labelImagePath = value; NotifyPropertyChanged("LabelImagePath"); } }
        public MemoryStream LabelImageStream { get { return _labelImageStream; } set { if (_labelImageStream == value) { return; } _labelImageStream = value; NotifyPropertyChanged("LabelImageStream"); } }
        public Design Design { get; set; }
        public Guid LabelPartId { get; set; }
        public int LabelSubIndex { get; set; }

        private Visibility _showDate = Visibility.Hidden;

        #endregion // Fields & Properties //

        #region // Constructors //
        public LabelsToReprintViewModel(DateTime datePrinted, string imagePath, MemoryStream stream, Design design, int index, Guid labelPartId, ObservableCollection<LabelsToReprintViewModel> labelsToReprint)
        {
            _labelsToReprint = new ObservableCollection<LabelsToReprintViewModel>();

            _labelsToReprint = labelsToReprint;
            _date = datePrinted;
            _labelImagePath = imagePath;
            _labelImageStream = stream;
            // The date is shown only when no entry already in the list has the same print time.
            // For example, the first label of a print gets Visible and the later labels of that
            // print get Hidden.
            if (_labelsToReprint != null)                       
                _showDate = _labelsToReprint.Any(ltr => ltr.DatePrinted == datePrinted) ? Visibility.Hidden : Visibility.Visible;

            // The click command ignores its parameter and runs MouseLeftButtonDown.
            _mouseClickEvent = new RelayCommand(param =>
            {
                MouseLeftButtonDown();
            });

            Design = design;
            LabelSubIndex = index;
            LabelPartId = labelPartId;
        }

        #endregion // Constructors //

        #region // Implementation of INotifyPropertyChanged //

        /// <summary>
        ///     Represents a property's value has been changed (from INotifyPropertyChanged).
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies when a property was changed.
        /// </summary>
        /// <param name="propName">The property's name that was changed.</param>
        private void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        #endregion // Implementation of INotifyPropertyChanged //

        #region // Methods //
        private void MouseLeftButtonDown()
        {
            // Ctrl toggles only this entry, keeps the other selections and makes this entry the
            // anchor.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown((Key.RightCtrl)))
            {
                this.IsSelected = !this.IsSelected;

                this.IsLastSelected = true;
            }
            else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown((Key.RightShift)))
            {
                // Without an anchor, the range starts at the first entry.
                int startIndex = 1;
                LabelsToReprintViewModel lastSelectedLabelToReprint = _labelsToReprint.FirstOrDefault(ltr => ltr.IsLastSelected);

                if (lastSelectedLabelToReprint != null)
                {
                    startIndex = lastSelectedLabelToReprint.LabelIndex;
                }

                int endIndex = this.LabelIndex;

                // A Shift click on the anchor itself changes nothing. Otherwise the two ends are
                // ordered so the range works in either direction; for example, anchor 5 and click
                // 2 clears all entries and then selects 2 to 5.
                if (startIndex != endIndex)
                {
                    if (startIndex > endIndex)
                    {
                        int tempIndex = endIndex;
                        endIndex = startIndex;
                        startIndex = tempIndex;
                    }

                    this._labelsToReprint.ToList().ForEach(ltr => ltr.IsSelected = false);
                    this._labelsToReprint.Where(ltr => ltr.LabelIndex >= startIndex && ltr.LabelIndex <= endIndex).ToList().ForEach(ltr => ltr.IsSelected = true);
                    // The clicked entry becomes the new anchor, so the next Shift click measures
                    // from here.
                    this.IsLastSelected = true;
                }

            }
            else
            {
                // The new state is taken before all entries are cleared, so a plain click on an
                // already selected entry leaves nothing selected.
                bool isSelected = !this.IsSelected;

                this._labelsToReprint.ToList().ForEach(ltr => ltr.IsSelected = false);

                this.IsSelected = isSelected;
                this.IsLastSelected = true;
            }

            // Runs after every click, whichever branch was taken, with a null parameter.
            ExternalEvent?.Execute(null);
        }
        #endregion //Methods
    }
}
