/*
 * Ties the shared enum converter to this assembly's resource manager.
 */
using System;

namespace PrintEngine.UDF.Enumerations
{
    class UDFEnumLocalizeConverter : PrintEngine.Common.ResourceEnumConverter
    {
        public UDFEnumLocalizeConverter(Type type)
            : base(type, Properties.Resources.ResourceManager)
        {
        }
    }
}
