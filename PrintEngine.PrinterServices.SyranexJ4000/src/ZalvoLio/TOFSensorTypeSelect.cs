using System;

// ReSharper disable once CheckNamespace
namespace ZalvoLio
{
    /// <summary>
    /// Marked Flags, but ThroughMode is 0, so it cannot be tested with HasFlag.
    /// </summary>
    [Flags]
    public enum TOFSensorTypeSelect : byte
    {
        ThroughMode = 0x00,
        ReflectiveMode = 0x01,
        ContinuousMode = 0x02,

        // this is a special case used to send a status msg to printer
        NoChange = 0xff,
    }
}
