using PrintEngine.LabelPartsDB;



namespace TORVOVO.ManageParts.App
{

    /// <summary>
    /// Adds a way to change the driver and gap adjustments and the printer name in one call on top
    /// of PrinterPartAdjustment.
    /// </summary>
    public class CustomPrinterAdjustment : PrinterPartAdjustment
    {
        public CustomPrinterAdjustment()
        {
        }

        /// <summary>
        /// Copies the values of an existing adjustment through the base copy constructor.
        /// </summary>
        public CustomPrinterAdjustment(PrinterPartAdjustment adj) : base(adj)
        {

        }

        /// <summary>
        /// Updates the driver and gaps for the printer adjustment.
        /// </summary>
        /// <param name="verticalAdjustment">The driver (vertical) adjustment.</param>
        /// <param name="horizontalAdjustment">The gaps (horizontal) adjustment.</param>
        /// <param name="printerName">The printer name.</param>
        public void UpdateDriverAndGaps(int verticalAdjustment, int horizontalAdjustment, string printerName)
        {
            // Vertical maps to the driver adjustment and horizontal to the gaps adjustment, so the
            // argument order matters.
            VerticalAdjustment = verticalAdjustment;
            HorizontalAdjustment = horizontalAdjustment;
            PrinterName = printerName;
        }

    }
}
