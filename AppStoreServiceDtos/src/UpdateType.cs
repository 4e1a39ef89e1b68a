using System;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    /// <summary>
    /// Values are single bits, so Firmware | YB (3) can express both updates together.
    /// </summary>
    [DataContract]
    [Flags]
    public enum UpdateType
    {
        [EnumMember]
        Unknown = 0x0,
        [EnumMember]
        Firmware = 0x1,      // YB updates are an "addition" to the Firmware. In order to install a YB update you need to install Firmware
        [EnumMember]
        YB = 0x2,            // Firmware Update requires a reboot
        [EnumMember]
        Manual = 0x4,
        // Names the network printers app uses for the values above; they are not part of the wire contract.
        FIRMWARE = Firmware,
        LabelLibrary = YB,
        FirmwareAndLabelLibrary = Firmware | YB
    }
}
