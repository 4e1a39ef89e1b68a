using System;

namespace PrintEngine.UDF.Databinding
{
    /// <summary>
    /// Identifiers of the kinds of bound data.
    /// </summary>
    public class BoundDataTypeGuids
    {
        /// <summary>
        /// These identifiers are fixed values and are likely persisted, so changing one would break
        /// matching against existing values.
        /// </summary>
        public static readonly Guid DatabaseData = new Guid("0CEAA74E-D42F-4D8D-99B2-35C2456E7A43");

        public static readonly Guid SerializedData = new Guid("41EAA232-1026-4183-9825-680CEA0BA0F2");

        public static readonly Guid DateTimeData = new Guid("6BD40E77-F9DE-4629-A472-11DF1376A990");
    }
}
