/*
 * Flags enum of required driver kinds, where Windows marks that a printer driver is needed.
 */
using System;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    [Flags]
    public enum DriverType
    {
        [EnumMember]
        Unknown = 0x0,
        [EnumMember]
        Windows = 0x1       //Printer Driver is required.
    }
}
