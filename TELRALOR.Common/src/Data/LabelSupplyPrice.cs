namespace TELRALOR.Common.Data
{
    /// <summary>
    /// The price of one label supply on one printer (table LabelSupplyPrices).
    /// </summary>
    public class LabelSupplyPrice
    {
        public long ID { get; set; }
        public long CartridgePricesID { get; set; }
        public CartridgePrices CartridgePrices { get; set; }
        public string LabelSupplyId { get; set; }
        public double Price { get; set; }
    }
}
