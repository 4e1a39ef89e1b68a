using PrintEngine.Common.Framework;
using PrintEngine.LabelPartsDB;
using PrintEngine.UDF;
using System;
using System.Linq;
using System.Management;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace PrintEngine.PrinterServices
{
    /// <summary>
    /// Looks up label parts and tape colours in the parts database using a Y number or a part name.
    /// </summary>
    public class BidirectionalInformationCommonCode
    {
        /// <summary>
        /// Searches parts database for valid LabelPartInfo associated with printerName param.  If an invalid printerName
        /// string is supplied you'll receive null as the result regardless of supplied partname or ynumber.
        ///
        /// Valid ynumber is associated with the printerName.  If none is found, you'll fall back to finding the part by name that is valid with the printer.  If none is found yo ureceive null.
        /// </summary>
        /// <param name="PartsDB"></param>
        /// <param name="yNumber"></param>
        /// <param name="partName"></param>
        /// <param name="printerName"></param>
        /// <param name="searchByYNumberAndPartName"></param>
        /// <returns></returns>
        public LabelPartInfo SearchForLabelPart(PartsDatabase PartsDB, string yNumber, string partName, string printerName, bool searchByYNumberAndPartName = false)
        {
            LabelPartInfo labelPart = null;
            string validYNumber;
            if (!string.IsNullOrEmpty(yNumber))
            {
                validYNumber = yNumber;
                // A leading "Y" is removed, so "Y1234" and "1234" find the same part.
                if (validYNumber.StartsWith("Y")) validYNumber = validYNumber.Substring(1);
                if (searchByYNumberAndPartName)
                {
                    labelPart = PartsDB.GetLabelPartByYNumberAndPartNameAndPrinterName(validYNumber, partName, printerName);
                }
                if (labelPart == null)
                {
                    // Falls back to the Y-number-only lookup when the combined search is off or
                    // finds nothing.
                    labelPart = PartsDB.GetLabelPartByYNumberAndPrinterName(validYNumber, printerName);
                }

                if (labelPart != null) labelPart.DefaultYNumber = validYNumber;
            }
            
            string foundYNumber;
            if (labelPart == null)
            {
                if (!string.IsNullOrEmpty(partName))
                {
                    // The name lookup does not filter by printer here; the printer check below
                    // rejects parts that do not fit.
                    labelPart = PartsDB.GetLabelPartByName(partName, false, out foundYNumber);
                    if (labelPart != null) labelPart.DefaultYNumber = foundYNumber;
                }
            }

            PrinterTypeInfo printerInfo = PartsDB.GetPrinterTypeInfoByName(printerName);
            // Every result must list the printer's type, so an unknown printer name gives null
            // whatever the other inputs.
            if (labelPart == null || !labelPart.PrinterTypes.Any(x => x.Id == printerInfo.Id))
            {
                return null;
            }
            else
            {   //temporarily set the name of the part to be what was provided in the related parts on the printer
                // Changes the name on the returned object to the caller's name when that name is
                // one of its related parts.
                labelPart.Name = labelPart.RelatedParts.Any(rp => rp.PartName.Equals(partName)) ? partName : labelPart.Name;
                return labelPart;
            }
            
        }

        public TapeColor SearchForTapeColor(PartsDatabase PartsDB, string yNumber, string partName)
        {
            TapeColor tapecolor = null;
            if (!string.IsNullOrEmpty(yNumber))
            {
                string validYNumber = yNumber;
                if (validYNumber.StartsWith("Y")) validYNumber = validYNumber.Substring(1);
                tapecolor = PartsDB.GetTapeColorByYNumber(validYNumber);
            }

            if (tapecolor == null)
            {
                if (!string.IsNullOrEmpty(partName))
                {
                    tapecolor = PartsDB.GetTapeColorByPartName(partName);
                }
            }

            if (tapecolor == null)
            {
                // If nothing matches, white is returned and flagged as defaulted, so a non-null
                // result is always returned as long as the database has a white entry.
                tapecolor = PartsDB.GetTapeColorByColor(Colors.White);
                tapecolor.IsDefaulted = true;
            }

            return tapecolor;
        }
    }

}
