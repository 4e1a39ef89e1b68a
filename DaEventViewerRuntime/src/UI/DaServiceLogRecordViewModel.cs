/*
 * Wraps one DaServiceLogRecord for display, mostly passing fields through. It derives a shown
 * channel number, an upper-cased level name and whether a reprint is still allowed. IsVisible is
 * the only state it owns and the only property that raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using DaEventViewerRuntime.SharedState;

namespace DaEventViewerRuntime.UI
{
    public class DaServiceLogRecordViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Seven days: reprint info older than this makes CanReprint false.
        /// </summary>
        private readonly TimeSpan maxReprintDataAge = new TimeSpan(7,0,0,0);
        private readonly DaServiceLogRecord _eventViewerRecord;

        private bool _isVisible = true;

        #region Bindable data
        // Declare the event
        public event PropertyChangedEventHandler PropertyChanged;

        // NotifyPropertyChanged will raise the event
        private void NotifyPropertyChanged(string name)
        {
            // Copying the handler to a local means a subscriber removed between the null check and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public DaServiceLogRecordViewModel(DaServiceLogRecord eventViewerRecord)
        {
            _eventViewerRecord = eventViewerRecord;
        }

        public string Description => _eventViewerRecord.Description;

        /// <summary>
        /// Shifts stored numbers so that 1000 shows as 1; for example 1003 becomes 1003 - 1000 + 1
        /// = 4.
        /// </summary>
        public uint ChannelNumber => _eventViewerRecord.ChannelNumber - 1000 + 1;

        public string PrinterName => _eventViewerRecord.PrinterName;

        public int? ErrorLevel => _eventViewerRecord.ErrorLevel;

        public string ErrorLevelDisplayName => _eventViewerRecord.ErrorLevelDisplayName.ToUpperInvariant();

        public string TimeStampEventRecordCreated => _eventViewerRecord.TimeStampEventRecordCreated;

        public string Details => _eventViewerRecord.EventViewerDetails;

        public NotificationTrigger NotificationTrigger => _eventViewerRecord.NotificationTrigger;

        public string ReprintCode => _eventViewerRecord.ReprintCode;

        public DaServiceReprintRequestInfo ReprintInfo => _eventViewerRecord.ReprintInfo;

        public bool CanReprint
        {
            get
            {
                if (null == ReprintInfo)
                {
                    return false;
                }
                
                // The age is now minus the print time, and only an age strictly greater than seven
                // days fails. A print exactly seven days old can still be reprinted, while one
                // printed eight days ago cannot.
                if (0 < DateTime.Now.Subtract(ReprintInfo.DateTimeOfPrint).CompareTo(maxReprintDataAge))
                {
                    // Expired
                    return false;
                }

                return true;
            }
        }

        public string ExceptionDetails => _eventViewerRecord.ExceptionDetails;

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                // Skipping equal values means PropertyChanged fires only on a real change.
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }

        #endregion Bindable data
    }
}
