/*
 * Holds fixed GUIDs that tag kinds of bound data. Scheme objects return one of them from TypeId,
 * as the date/time and serialization scheme objects do.
 */
using System;

namespace PrintEngine.UDF.LinkedData
{
    [Obsolete( "Class obsolete - do not use. Class is saved for the deserialization of older design files." )]
    public class BoundDataType
    {
        public static readonly Guid SerializationBoundDataType = new Guid( "8025CFA3-FCE0-4b2c-905F-EB5F9536EDB3" );
        public static readonly Guid DataImportBoundDataType = new Guid( "E4FFFCD7-6944-44b8-88E6-618FC62E55D7" );
        public static readonly Guid DateTimeBoundDataType = new Guid( "E1C72063-D8A4-490d-AD19-97606647A077" );
    }
}
