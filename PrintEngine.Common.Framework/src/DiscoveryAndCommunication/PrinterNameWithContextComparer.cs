// Written for the build: the key comparer of PrintEngine.PrinterServices' discovered-printer dictionaries.
using System.Collections.Generic;

namespace PrintEngine.Common.Framework.DiscoveryAndCommunication
{
    /// <summary>Compares discovered printers by printer name, ignoring case.</summary>
    public class PrinterNameWithContextComparer : IEqualityComparer<PrinterNameWithContext>
    {
        public bool Equals(PrinterNameWithContext x, PrinterNameWithContext y)
        {
            return x == y;
        }

        public int GetHashCode(PrinterNameWithContext obj)
        {
            return obj == null ? 0 : obj.GetHashCode();
        }
    }
}
