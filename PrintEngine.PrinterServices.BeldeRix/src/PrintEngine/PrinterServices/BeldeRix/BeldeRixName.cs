using System;
using PrintEngine.Common;

namespace PrintEngine.PrinterServices.BeldeRix
{
    /// <summary>
    /// BeldeRix driver name.
    /// </summary>
    public class BeldeRixName : ISyranexDriverInfo
    {
        /// <summary>
        /// Driver name
        /// </summary>
        public string DriverName
        {
            get { return "J5000"; }
        }

        /// <summary>
        /// The type of the printer we publish here
        /// </summary>
        public Type PrinterType
        {
            get { return typeof(BeldeRix); }
        }
    }
}
