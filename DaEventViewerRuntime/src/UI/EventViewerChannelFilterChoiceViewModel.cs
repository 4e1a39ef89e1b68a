/*
 * View model for one entry of the channel filter list: a fixed label and channel number, plus a
 * checked flag that drives a separate check-mark string for display. Setting IsChecked updates the
 * mark and raises change notices for both.
 */
using System.ComponentModel;

namespace DaEventViewerRuntime.UI
{
    public class EventViewerChannelFilterChoiceViewModel : INotifyPropertyChanged
    {
        private readonly string _displayName;
        private readonly uint _channelNumber;
        private string _checkMark;
        private bool _isChecked;

        #region Bindable data
        // Declare the event
        public event PropertyChangedEventHandler PropertyChanged;

        // NotifyPropertyChanged will raise the event
        private void NotifyPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public EventViewerChannelFilterChoiceViewModel(string displayName, uint channelNumber, bool isChecked)
        {
            _channelNumber = channelNumber;
            _displayName = displayName;
            // Goes through the setter, which skips equal values. A false argument therefore leaves
            // _checkMark at null, while true sets the mark.
            IsChecked = isChecked;
        }

        public string DisplayName => _displayName;

        public uint ChannelNumber => _channelNumber;

        public string CheckMark => _checkMark;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (value == _isChecked) return;

                // The mark is updated and CheckMark announced before _isChecked is stored and
                // IsChecked announced.
                if (value)
                {
                    SetCheckMark();
                }
                else
                {
                    ClearCheckMark();
                }

                _isChecked = value;

                NotifyPropertyChanged("IsChecked");
            }
        }

        public void SetCheckMark()
        {
            // A fixed one-character string shown while checked; ClearCheckMark replaces it with an
            // empty string.
            _checkMark = "\uF0FE";
            NotifyPropertyChanged("CheckMark");
        }

        public void ClearCheckMark()
        {
            _checkMark = string.Empty;
            NotifyPropertyChanged("CheckMark");
        }

        public void ToggleCheckMark()
        {
            IsChecked = !IsChecked;
        }

        #endregion Bindable data
    }
}
