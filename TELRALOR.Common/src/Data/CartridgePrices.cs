using System.Collections.Generic;
using System.Linq;

namespace TELRALOR.Common.Data
{
    /// <summary>
    /// The cartridge prices of one printer (table CartridgePrices), with the prices of the label
    /// supplies used on it.
    /// </summary>
    public class CartridgePrices
    {
        public long ID { get; set; }
        public string PrinterId { get; set; }
        public double KCartridgePrice { get; set; }
        public double CmyCartridgePrice { get; set; }
        public List<LabelSupplyPrice> LabelSupplyPrices { get; set; } = new List<LabelSupplyPrice>();

        /// <summary>
        /// One entry per label supply, each with this printer's cartridge prices.
        /// </summary>
        public IEnumerable<PartsPrices> ToPartsPrices() =>
            LabelSupplyPrices.Select(l => new PartsPrices
            {
                PrinterId = PrinterId,
                LabelSupplyId = l.LabelSupplyId,
                LabelSupplyPrice = l.Price,
                KCartridgePrice = KCartridgePrice,
                CmyCartridgePrice = CmyCartridgePrice
            });
    }
}
