using ZalvoLio;
using PrintEngine.PrinterServices;

namespace PrintEngine.PrinterServices.Caltenor
{
    /// <summary>
    /// Bidirectional information for Caltenor printers, exposing the parsed media data.
    /// </summary>
    public interface ICaltenorBidirectionalInfo : IBidirectionalInformation
    {
        ICaltenorData Data { get; }
        CartridgeType GetCartridgeType();
    }
}
