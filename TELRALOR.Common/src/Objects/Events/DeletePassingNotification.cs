/*
 * Prism event, visible only inside this assembly, that carries an INotification.
 */
using TELRALOR.Common.Interfaces.Data;
using Prism.Events;

namespace TELRALOR.Common.Objects.Events
{
    internal class DeletePassingNotification : PubSubEvent<INotification> { }
}
