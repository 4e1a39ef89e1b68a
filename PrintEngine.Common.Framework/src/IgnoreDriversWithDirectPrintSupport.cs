// Written for the build: the value put under the "IgnoreDriversWithDirectPrintSupport" discovery
// option (Constants.DriverDiscovery_IgnoreDriversWithDirectPrintSupport) by TORVOVO.Common.Components, SolriVia,
// TELRALOR.Common and the TORVOVO apps; it says whether Windows driver printers that also print directly are listed.
namespace PrintEngine.Common.Framework
{
    public enum IgnoreDriversWithDirectPrintSupport
    {
        DoNotIgnore,
        ShowBoth,
        Yes,
        NoDirectPrintCapable,
        ManageParts,

        // Other names for the values above.
        True = Yes,
        ignoreDriversWithDirectPrintSupport_false = DoNotIgnore
    }
}
