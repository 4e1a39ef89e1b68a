/*
 * Defines four progress kinds as an enum, numbered 0 to 3 in declaration order.
 */
namespace TORVOVO.Shell
{
    public enum ProgressTypes
    {
        Installing,
        Configuring,
        Bar,
        BarAndBlocked
    }
}
