/*
 * Payload for BidiUpdatedEvent: a printer ID and the device records that go with it.
 */
using ME.MonitoringEngineShared.Commands;

namespace TELRALOR.Common.Objects.Events.Args
{
    public class BidiUpdatedEventArgs
    {
        public string PrinterId { get; set; }
        public DeviceRecord[] DeviceRecords { get; set; }
    }
}
