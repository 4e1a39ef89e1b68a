/*
 * Splits one IPartsPrices record into two objects: cartridge prices for a printer, and a label
 * supply price that points to a cartridge prices record.
 */
using TELRALOR.Common.Data;
using TELRALOR.Common.Interfaces.Data;

namespace TELRALOR.Common.Extensions
{
    public static class IPartsPricesExtensions
    {
        public static CartridgePrices ToCartridgePrices(this IPartsPrices source) =>
            new CartridgePrices
            {
                PrinterId = source.PrinterId,
                CmyCartridgePrice = source.CmyCartridgePrice,
                KCartridgePrice = source.KCartridgePrice
            };

        /// <summary>
        /// The caller supplies cartridgePricesID; nothing here reads it from a CartridgePrices
        /// object, so the link is only as good as the ID passed in.
        /// </summary>
        public static LabelSupplyPrice ToLabelSupplyPrices(this IPartsPrices source, long cartridgePricesID) =>
            new LabelSupplyPrice
            {
                LabelSupplyId = source.LabelSupplyId,
                Price = source.LabelSupplyPrice,
                CartridgePricesID = cartridgePricesID
            };
    }
}
