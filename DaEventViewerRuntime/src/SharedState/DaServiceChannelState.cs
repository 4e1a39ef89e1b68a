/*
 * Describes the state of one channel as an immutable object that Json.NET can write and read back.
 * It is rebuilt through the marked constructor and holds values in properties with private
 * setters.
 */
using Newtonsoft.Json;

namespace DaEventViewerRuntime.SharedState
{
    public class DaServiceChannelState // Not IComparable since no primary key to order upon
    {
        public const int DefaultDaServiceChannelStateVersion = 1;

        /// <summary>
        /// Json.NET uses this constructor when reading, matching each parameter to the property of
        /// the same name.
        /// </summary>
        [JsonConstructor]
        public DaServiceChannelState(string channelName, ChannelState channelState, int channelNumber, string channelGuid, int version = DefaultDaServiceChannelStateVersion)
        {
            Version = version;
            ChannelName = channelName;
            ChannelState = channelState;
            ChannelNumber = channelNumber;
            ChannelGuid = channelGuid;
        }

        [JsonProperty]
        public string ChannelName { get; private set; }

        [JsonProperty]
        public ChannelState ChannelState { get; private set; }

        [JsonProperty]
        public int ChannelNumber { get; private set; }

        [JsonProperty]
        public string ChannelGuid { get; private set; }

        [JsonProperty]
        public int Version { get; private set; }
    }
}
