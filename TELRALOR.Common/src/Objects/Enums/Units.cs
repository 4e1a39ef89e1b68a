namespace TELRALOR.Common.Objects.Enums;

/// <summary>
/// Settings store units as the name text, "Imperial" by default.
/// </summary>
public enum Units
{
   Metric,
   Imperial,
   /// <summary>
   /// What ToUnits gives for text that names neither of the others.
   /// </summary>
   ROLL_WIDTH
}
