/*
 * Extends bidirectional printer information with J4000 media data and a two-value cartridge type.
 */
using GardeTor;
using PrintEngine.PrinterServices;

namespace PrintEngine.PrinterServices.SyranexJ4000
{
    public interface ISyranexJ4000BidirectionalInfo : IBidirectionalInformation
    {
        ISyranexJ4000Data Data { get; }
        CartridgeType GetCartridgeType();
    }
}
