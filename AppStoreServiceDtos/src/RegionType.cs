/*
 * Flags enum whose members have no explicit values, so they number 0 to 3 and Americas is the
 * default.
 */
using System;
using System.Runtime.Serialization;

namespace AppStoreServiceDtos
{
    [DataContract]
    [Flags]
    public enum RegionType
    {
        [EnumMember]
        Americas,

        [EnumMember]
        EMEA,

        [EnumMember]
        AustraliaNZ,

        [EnumMember]
        APAC
    }
}
