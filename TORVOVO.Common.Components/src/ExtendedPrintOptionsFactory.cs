/*
 * Maps a printer, a driver name or a printer id to the matching ExtendedPrintOptions subclass:
 * four supported models, and ExtendedPrintOptionsNotSupported for everything else. Each call
 * builds a new instance, and nothing is cached or shared between callers.
 */
using TORVOVO.Presentation;
using PrintEngine.Common.Framework;
using System;

namespace TORVOVO.Common.Components
{
    public static class ExtendedPrintOptionsFactory
    {
        public static ExtendedPrintOptions MakeExtendedPrintOptionsPrinter(PrinterComboBoxModel printer)
        {
            // A null printer forwards null, and the type of PrinterId decides which overload runs.
            return MakeExtendedPrintOptionsPrinter(printer?.PrinterId);
        }

        public static ExtendedPrintOptions MakeExtendedPrintOptionsPrinter(string driverName)
        {
            // Upper-casing makes the match case-insensitive, so "i7500" selects the same class as
            // "I7500". A null name becomes empty and lands in the default branch.
            driverName = driverName?.ToUpperInvariant() ?? string.Empty;
            ExtendedPrintOptions extendedPrintOptions;
            switch (driverName)
            {
                case "I7500":
                    extendedPrintOptions = new ExtendedPrintOptionsI7500();
                    break;

                case "I3311":
                    extendedPrintOptions = new ExtendedPrintOptionsI3311();
                    break;

                case "I4311":
                    extendedPrintOptions = new ExtendedPrintOptionsI4311();
                    break;

                case "I5311":
                    extendedPrintOptions = new ExtendedPrintOptionsI5311();
                    break;

                // Any unrecognised name, including the empty string, yields the not-supported
                // implementation rather than null, so the result is never null.
                default:
                    extendedPrintOptions = new ExtendedPrintOptionsNotSupported();
                    break;
            }
            return extendedPrintOptions;
        }

        /// <summary>
        /// Creates a <see cref="ExtendedPrintOptions" /> for a given installed printer
        /// </summary>
        /// <param name="printerId">Printer ID</param>
        /// <returns>a print options implementation for the given associated printer</returns>
        public static ExtendedPrintOptions MakeExtendedPrintOptionsPrinter(Guid? printerId)
        {
            Guid? id = printerId;
            ExtendedPrintOptions extendedPrintOptions;
            // Equality on Guid? compares the id with each known printer id in turn. Ids that match
            // none of the four fall through to the not-supported implementation.
            if (id == PrintEngine.Common.Framework.Constants.I7500PrinterID)
            {
                extendedPrintOptions = new ExtendedPrintOptionsI7500();
            }
            else if (id == PrintEngine.Common.Framework.Constants.I3311PrinterID)
            {
                extendedPrintOptions = new ExtendedPrintOptionsI3311();
            }
            else if (id == PrintEngine.Common.Framework.Constants.I4311PrinterID)
            {
                extendedPrintOptions = new ExtendedPrintOptionsI4311();
            }
            else if (id == PrintEngine.Common.Framework.Constants.I5311PrinterID)
            {
                extendedPrintOptions = new ExtendedPrintOptionsI5311();
            }
            else
            {
                extendedPrintOptions = new ExtendedPrintOptionsNotSupported();
            }
            return extendedPrintOptions;
        }
    }
}
