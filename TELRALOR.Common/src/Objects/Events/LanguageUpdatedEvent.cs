/*
 * Prism event without a payload; subscribers receive only the signal.
 */
using TELRALOR.Common.Services;
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    public class LanguageUpdatedEvent 
        : PubSubEvent { }
}
