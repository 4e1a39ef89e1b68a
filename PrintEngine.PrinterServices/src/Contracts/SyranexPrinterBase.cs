// Written for the build: the base of the driver-specific printers (BeldeRix, SyranexJ4000), the parts-database
// facts Printers loads for a driver, and the driver-name-to-printer-type link each family publishes.
using System;
using PrintEngine.LabelPartsDB;

namespace PrintEngine.PrinterServices
{
    /// <summary>Shared plumbing of the driver-specific printers.</summary>
    public abstract class SyranexPrinterBase
    {
        /// <summary>
        /// Hands out the printer's own bidi object; a bidi object without an owner is given this
        /// printer, since its refresh reads the owner's name.
        /// </summary>
        protected IBidirectionalInformation GetBidiInformation<T>(T bidiInformation)
            where T : class, IBidirectionalInformation
        {
            if (bidiInformation != null && bidiInformation.Owner == null)
            {
                bidiInformation.Owner = this as IPrinter;
            }

            return bidiInformation;
        }
    }

    /// <summary>What the parts database says about the printer type of a driver.</summary>
    public class SyranexPrinterInformation
    {
        public string DriverName { get; private set; }

        /// <summary>Null when no parts database was given or it does not know the driver.</summary>
        public PrinterTypeInfo PrinterTypeInfo { get; private set; }

        public bool IsSyranexPrinter => PrinterTypeInfo != null;

        public void LoadSyranexInformation(string driverName, PartsDatabase partsDatabase)
        {
            DriverName = driverName;
            PrinterTypeInfo = (partsDatabase == null || string.IsNullOrEmpty(driverName)) ? null : partsDatabase.GetPrinterTypeInfoByName(driverName);
        }
    }

    /// <summary>Names the driver a printer family serves and the IPrinter type made for it.</summary>
    public interface ISyranexDriverInfo
    {
        string DriverName { get; }

        Type PrinterType { get; }
    }
}
