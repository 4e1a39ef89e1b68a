/*
 * Holds channel filter state shared by the channel filter control and its owner: the channel
 * numbers to show, the channel count, and callbacks for when that state is loaded or changed.
 */
using Newtonsoft.Json;

namespace DaEventViewerRuntime.UI
{
    public class ChannelFilterInformation
    {
        public delegate void ChannelFilterInformationChangedDelegate();

        /// <summary>
        /// JsonIgnore keeps both callbacks out of serialized output.
        /// </summary>
        [JsonIgnore]
        public ChannelFilterInformationChangedDelegate ChannelFilterInformationLoaded;

        [JsonIgnore]
        public ChannelFilterInformationChangedDelegate ChannelFilterInformationUpdated;

        private uint[] _channelsToShow = {};
        public uint[] ChannelsToShow
        {
            get => _channelsToShow;
            set => _channelsToShow = value;
        }

        private int _maxChannels;
        public int MaxChannels
        {
            get => _maxChannels;
            set => _maxChannels = value;
        }
    }
}
