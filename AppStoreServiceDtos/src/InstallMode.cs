/*
 * Flags enum that declares only Unknown, so every InstallMode value is zero.
 */
using System;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    [Flags]
    public enum InstallMode
    {
        [EnumMember]
        Unknown = 0x0,
    }
}
