/*
 * Free is zero, so an unset PurchaseType field reads as Free.
 */
using System;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    [Flags]
    public enum PurchaseType
    {
        [EnumMember]
        Free = 0x0,
        [EnumMember]
        Paid = 0x1
    }
}
