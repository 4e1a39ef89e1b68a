/*
 * Converts local label contract objects into the gateway's label types. A label action is
 * converted by its member name. Label metadata is copied field by field into a new gateway label
 * record, with every text field passed through a shared trim helper so blank values are sent as
 * null. Dates, the file length and the parent node id are copied unchanged.
 */
using System;
using LabelDataResult = Syranex.Enterprise.Gateway.Contracts.LabelData;

namespace TORVOVO.Enterprise.Client {
  /// <summary>
  /// These mapping (extension) methods map our local Enterprise objects
  /// to our remote gateway objects.
  /// </summary>
  internal static class MapToEnterpriseModelExtensionMethods {
    #region Map to gateway objects

    /// <summary>
    /// Converts by member name, parsing against the gateway enum type, so both enums must keep
    /// identical member names.
    /// </summary>
    internal static Syranex.Enterprise.Gateway.Contracts.LabelAction MapToLabelAction(
      this TORVOVO.Enterprise.Contracts.LabelAction localObj) {
      // A local member whose name the gateway enum does not have makes Enum.Parse throw
      // ArgumentException instead of producing a value.
      return (Syranex.Enterprise.Gateway.Contracts.LabelAction)Enum.Parse(
            enumType: typeof(Syranex.Enterprise.Gateway.Contracts.LabelAction),
            value: localObj.ToString(), ignoreCase: false);
    }

    internal static Syranex.Enterprise.Gateway.Contracts.LabelData MapToLabelData(
      this TORVOVO.Enterprise.Contracts.LabelMetadata localObj) {
      if (localObj == null)
        throw new ArgumentNullException(nameof(localObj));

      return new LabelDataResult {
        AppName = _parse(localObj.AppName),
        Area = _parse(localObj.Area),
        Author = _parse(localObj.Author),
        Category = _parse(localObj.Category),
        Classification = _parse(localObj.Classification),
        CreatedUtc = localObj.CreatedUtc,
        FullName = _parse(localObj.FullName),
        Equipment = _parse(localObj.Equipment),
        Id = _parse(localObj.Id),
        InternalLabelId = _parse(localObj.InternalLabelId),
        InternalThumbnailId = _parse(localObj.InternalThumbnailId),
        Keywords = _parse(localObj.Keywords),
        LabelFileLengthInBytes = localObj.LabelFileLengthInBytes,
        ModifiedUtc = localObj.ModifiedUtc,
        ParentTreeNodeId = localObj.ParentTreeNodeId,
        PartId = _parse(localObj.PartId),
        PrinterName = _parse(localObj.PrinterName),
        PrinterDriverName = _parse(localObj.PrinterDriverName),
        Site = _parse(localObj.Site),
        ThumbnailUrl = _parse(localObj.ThumbnailUrl),
        UserId = _parse(localObj.UserId)
      };
    }
    /// <summary>
    /// Turns null, empty or whitespace-only text into null and trims everything else, so "  A1 "
    /// becomes "A1" and "   " becomes null.
    /// </summary>
    private static readonly Func<string, string> _parse = (s) => { if (string.IsNullOrWhiteSpace(s)) return null; return s.Trim(); };

    #endregion
  }
}
