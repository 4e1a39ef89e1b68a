/*
 * Read-only view model over one DaServiceChannelState that exposes its name, number and state for
 * binding and turns the state into localized display text. Every value is read from the wrapped
 * object on each get, so the view model keeps no copy of its own.
 */
using DaEventViewerRuntime.SharedState;
using System.ComponentModel;

namespace DaEventViewerRuntime.UI
{
    public class DaServiceChannelStateViewModel : INotifyPropertyChanged
    {
        readonly DaServiceChannelState _daServiceChannelState;

        #region Bindable data
        // Declare the event
        public event PropertyChangedEventHandler PropertyChanged;

        public DaServiceChannelStateViewModel(DaServiceChannelState daServiceChannelState)
        {
            _daServiceChannelState = daServiceChannelState;
        }

        public string ChannelName => _daServiceChannelState.ChannelName;

        public ChannelState ChannelState => _daServiceChannelState.ChannelState;

        /// <summary>
        /// Picks the resource string for the current state on each read. Any state value not
        /// listed, including unnamed enum values, falls back to the same error text as
        /// ChannelState.Error.
        /// </summary>
        public string StateName
        {
            get
            {
                switch (_daServiceChannelState.ChannelState)
                {
                    case ChannelState.PartiallyConfigured:
                        return Resources.DaEventViewerSharedResources.ChannelStatePartiallyConfiguredText;
                    case ChannelState.Error:
                        return Resources.DaEventViewerSharedResources.ChannelStateErrorText;
                    case ChannelState.NotConfigured:
                        return Resources.DaEventViewerSharedResources.ChannelStateNotConfiguredText;
                    case ChannelState.Running:
                        return Resources.DaEventViewerSharedResources.ChannelStateRunningText;
                    case ChannelState.Stopped:
                        return Resources.DaEventViewerSharedResources.ChannelStateStoppedText;
                    default:
                        return Resources.DaEventViewerSharedResources.ChannelStateErrorText;
                }
            }
        }

        public int ChannelNumber => _daServiceChannelState.ChannelNumber;

        #endregion Bindable data
    }
}
