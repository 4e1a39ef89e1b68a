// ReSharper disable once CheckNamespace
namespace GardeTor
{
    /// <summary>
    /// No member is 0, so a default value matches neither member.
    /// </summary>
    public enum ZoneType
    {
        Printable = 1,
        Nonprintable = 2,
    }
}
