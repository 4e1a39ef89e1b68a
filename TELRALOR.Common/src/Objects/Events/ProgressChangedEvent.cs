/*
 * Prism event whose subscribers receive a double value as its payload.
 */
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class ProgressChangedEvent : PubSubEvent<double>
    {
    }
}
