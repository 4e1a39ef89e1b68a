/*
 * Keeps an observable list of per-channel view models built from a shared-state snapshot. Each
 * refresh stores the new snapshot and rebuilds the list in place, so views bound to ChannelStates
 * follow the change. The constructor seeds an empty snapshot so that ChannelStates starts empty
 * instead of null.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using DaEventViewerRuntime.SharedState;

namespace DaEventViewerRuntime.UI
{
    public class DaServiceSharedStateViewModel : INotifyPropertyChanged
    {
        private readonly ObservableCollection<DaServiceChannelStateViewModel> _daServiceSharedDataChannelStates =
            new ObservableCollection<DaServiceChannelStateViewModel>();

        private DaServiceSharedState _daServiceSharedState;

        public DaServiceSharedStateViewModel()
        {
            var daServiceSharedState = new DaServiceSharedState(new System.Collections.Generic.List<DaServiceChannelState>(), 1);

            RefreshDaServiceSharedState(daServiceSharedState);
        }

        public ObservableCollection<DaServiceChannelStateViewModel> ChannelStates => _daServiceSharedDataChannelStates;

        public event PropertyChangedEventHandler PropertyChanged;

        public void RefreshDaServiceSharedState(DaServiceSharedState daServiceSharedState)
        {
            _daServiceSharedState = daServiceSharedState;

            // The collection instance is never replaced, only cleared and refilled, so bindings to
            // ChannelStates keep watching the same object.
            _daServiceSharedDataChannelStates.Clear();

            foreach (var daServiceChannelState in _daServiceSharedState.ChannelStates)
            {
                _daServiceSharedDataChannelStates.Add(new DaServiceChannelStateViewModel(daServiceChannelState));
            }
        }
    }
}
