using System;
using System.Resources;
using PrintEngine.Common;

namespace PrintEngine.LabelPartsDB
{
    /// <summary>
    ///   General Purpose Enum Converter for Enums defined in LabelPartsDB
    /// </summary>
    public class LabelPartsDbEnumLocalizeConverter : ResourceEnumConverter
    {
        /// <summary>
        ///   Constructs the converter using the system resources Resource manager.
        /// </summary>
        /// <param name="type"> Enum Type to be converted. Cannot be null. </param>
        public LabelPartsDbEnumLocalizeConverter(Type type) : base(type, Properties.Resources.ResourceManager)
        {
        }
    }
}
