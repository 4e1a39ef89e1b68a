// ReSharper disable CheckNamespace

namespace PrintEngine.Common.Framework.DiscoveryAndCommunication
{
    /// <summary>Discrete printer property name and value, queried as WMI property. Used by discovery methods.</summary>
    public class DiscoveredPrinterProperty
    {
        /// <summary>
        /// Values are kept as strings exactly as given; no parsing or null check is made.
        /// </summary>
        public DiscoveredPrinterProperty(string propertyName, string propertyValue)
        {
            PropertyName = propertyName;
            PropertyValue = propertyValue;
        }
        /// <summary>WMI property name.</summary>
        public string PropertyName { get; private set; }
        /// <summary>WMI property value.</summary>
        public string PropertyValue { get; private set; }
    }
}
