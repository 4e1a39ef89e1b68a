using System;
using PrintEngine.Common;

namespace PrintEngine.PrinterServices.SyranexJ4000
{
    /// <summary>
    /// Represents a SyranexJ4000 printer driver
    /// </summary>
    public class SyranexJ4000Name : ISyranexDriverInfo
    {
        /// <summary>
        /// Gets name of plugin that this class represents.
        /// </summary>
        public string DriverName { get { return "J4000"; } }

        /// <summary>
        /// Gets the type for the printer.
        /// </summary>
        public Type PrinterType { get { return typeof(SyranexJ4000); } }


    }
}
