// Written for the build: the print-engine facts a PICL printer reports (piclBidirectionalInfo), read by the
// print controls to find design entities the printer cannot print.
namespace PrintEngine.PrinterServices
{
    public interface IAeppPrintEngineInfo
    {
        string PrintEngineVersion { get; }

        string PrintEngineSupportedFonts { get; }
    }
}
