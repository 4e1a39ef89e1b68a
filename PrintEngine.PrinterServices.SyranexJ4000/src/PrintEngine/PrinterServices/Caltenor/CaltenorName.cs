// Written for the build: the driver name of the Caltenor (J2000) colour printer, which the print page
// compares against a printer's driver name (TORVOVO.Common.Components' CartridgeColorSetHelper).
namespace PrintEngine.PrinterServices.Caltenor
{
    /// <summary>
    /// Represents the Caltenor printer driver.
    /// </summary>
    public class CaltenorName
    {
        /// <summary>
        /// Gets the driver name of the Caltenor printer.
        /// </summary>
        public string DriverName { get { return "J2000"; } }
    }
}
