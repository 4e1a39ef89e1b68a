using PrintEngine.Common.Framework.DiscoveryAndCommunication;

namespace PrintEngine.PrinterServices.BeldeRix
{
    /// <summary>
    /// Bidirectional information with the printer's label data.
    /// </summary>
    public interface IBeldeRixBidirectionalInfo : IBidirectionalInformation
    {
        IBeldeRixData Data { get; }
    }
}
