/*
 * Tab identifiers: queue, print calculator, settings, maintenance and about.
 */
namespace TELRALOR.Common.Objects.Enums
{
    public enum TabOptions
    {
        Queue,
        PrintCalculator,
        Settings,
        Maintenance,
        About
    }
}
