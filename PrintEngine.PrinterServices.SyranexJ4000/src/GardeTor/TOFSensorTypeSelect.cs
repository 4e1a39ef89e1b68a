using System;

// ReSharper disable once CheckNamespace
namespace GardeTor
{
    /// <summary>
    /// ThroughMode is 0, so it cannot be tested with HasFlag.
    /// </summary>
    [Flags]
    public enum TOFSensorTypeSelect : byte
    {
        ThroughMode = 0x00,
        ReflectiveMode = 0x01,
        ContinuousMode = 0x02,
        // 255 is a special case and is used to send a status read.
        NoChange = 0xff
    }
}
