// ReSharper disable once CheckNamespace
namespace ZalvoLio
{
    /// <summary>
    /// No member is 0, so a default-initialised field holds neither value.
    /// </summary>
    public enum ZoneType
    {
        Printable = 1,
        Nonprintable = 2,
    }
}
