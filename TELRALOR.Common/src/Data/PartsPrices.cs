using TELRALOR.Common.Interfaces.Data;

namespace TELRALOR.Common.Data
{
    /// <summary>
    /// Prices of one printer and label supply pair, as cached by SettingsRepo (no table of its
    /// own since Split_PartsPrices).
    /// </summary>
    public class PartsPrices : IPartsPrices
    {
        public string PrinterId { get; set; }
        public string LabelSupplyId { get; set; }
        public double LabelSupplyPrice { get; set; }
        public double KCartridgePrice { get; set; }
        public double CmyCartridgePrice { get; set; }

        public override string ToString() =>
            $"prices of printer {PrinterId}, label supply {LabelSupplyId} (label {LabelSupplyPrice}, K {KCartridgePrice}, CMY {CmyCartridgePrice})";
    }
}
