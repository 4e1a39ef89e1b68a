/*
 * Lists the configuration and run states a channel can be in.
 */
namespace TORVOVO.DataPipeline.App.Channels;

public enum ChannelState
{
    NotConfigured,
    PartiallyConfigured,
    Configured,
    Stopped,
    Running,
    Error
}
