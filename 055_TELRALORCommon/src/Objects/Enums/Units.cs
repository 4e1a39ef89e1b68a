namespace TELRALOR.Common.Objects.Enums;

/// <summary>
/// Settings store units as the name text, "Imperial" by default.
/// </summary>
public enum Units
{
   Metric,
   Imperial
}
