/*
 * Builds printer property get and set requests from PropertyKey values, and reads two facts from
 * printer bidi status: whether the loaded labels pass a size check, and which error title to show.
 * Both set helpers pass their value as text to ToPropertySetRequest. A set request therefore
 * carries the same component and GUID mapping as a get request for the same key.
 */
using TELRALOR.Common.Objects.ServiceHelpers;
using ME.MonitoringEngineShared;
using ME.MonitoringEngineShared.Commands;
using PrintEngine.PrinterServices.PICL;

namespace TELRALOR.Common.Extensions
{
    public static class BidiExtensions
    {
        /// <summary>
        /// True only when SubstratePrintableWidth is at least 2.95 and the substrate is either
        /// continuous or has a Height of at least 3000. For example, width 3.0 with height 2500 and
        /// a non-continuous substrate gives false. The non-short-circuit &amp; always evaluates
        /// both sides.
        /// </summary>
        public static bool AreLabelsLargeEnough(this PiclPrinter.ISyranexPrintUtilityBidiInfo bidiInfo) =>
            bidiInfo.SubstratePrintableWidth >= 2.95 &
            (bidiInfo.IsSubstrateContinuous || !(bidiInfo.Height < 3000));

        /// <summary>
        /// Copies the key's component and compound key; a read request carries no value.
        /// </summary>
        public static PrinterCommunications.SerializationObjects.PropertyGetRequest ToPropertyGetRequest(this PropertyKey property) =>
            new PrinterCommunications.SerializationObjects.PropertyGetRequest
            {
                Component = property.ComponentKey.Component,
                GUID = property.CompoundKey
            };
        /// <summary>
        /// bool.TrueString is "True", so that exact text becomes the request value.
        /// </summary>
        public static PrinterCommunications.SerializationObjects.PropertySetRequest SetToTrueSetRequest(this PropertyKey property) =>
            property.ToPropertySetRequest(bool.TrueString);
        public static PrinterCommunications.SerializationObjects.PropertySetRequest SetIntegerProperty(this PropertyKey property, long value) =>
            property.ToPropertySetRequest(value.ToString());
        /// <summary>
        /// The one place that maps a PropertyKey to a set request; change the mapping here to
        /// change it for both helpers above.
        /// </summary>
        public static PrinterCommunications.SerializationObjects.PropertySetRequest ToPropertySetRequest(this PropertyKey property, string value) =>
            new PrinterCommunications.SerializationObjects.PropertySetRequest
            {
                Component = property.ComponentKey.Component,
                GUID = property.CompoundKey,
                Value = value
            };

        /// <summary>
        /// Gets the notification <see cref="string"/>.
        /// </summary>
        /// <param name="bidiInfo">
        /// Current <see cref="PiclPrinter.ISyranexPrintUtilityBidiInfo"/>.
        /// </param>
        /// <returns>
        /// <see cref="PiclPrinter.ISyranexPrintUtilityBidiInfo.ErrorShortTitle"/> if it exists, 
        /// else <see cref="PiclPrinter.ISyranexPrintUtilityBidiInfo.ErrorFullTitle"/>.
        /// </returns>
        public static string GetNotificationTitle(this PiclPrinter.ISyranexPrintUtilityBidiInfo bidiInfo) =>
            string.IsNullOrWhiteSpace(bidiInfo.ErrorShortTitle) ? bidiInfo.ErrorFullTitle : bidiInfo.ErrorShortTitle;
    }
}
