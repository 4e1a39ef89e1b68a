/*
 * Converts objects returned by the printing and enterprise gateways into the client's local
 * contract types. Each mapper rejects a null input with ArgumentNullException. Nested members that
 * may be null are guarded with ?. so they map to null, and a null collection becomes an empty
 * array or an empty dictionary. The user profile mapper calls MapToAccessRight for each entry,
 * which in turn calls the application, role, company, resource and resource type mappers. Search
 * results and history items call MapToLabelMetadata for each record. Label actions are converted
 * by enum member name, and gateway HTTP failures become the client's exception type.
 */
using System;
using System.Linq;
using AccessRightResult = Syranex.Printing.Gateway.Contracts.AccessRight;
using ApplicationLiteResult = Syranex.Printing.Gateway.Contracts.ApplicationLite;
using ApplicationRoleResult = Syranex.Printing.Gateway.Contracts.ApplicationRole;
using CompanyLiteResult = Syranex.Printing.Gateway.Contracts.CompanyLite;
using ExtResourceResult = Syranex.Printing.Gateway.Contracts.ExtResource;
using ExtResourceTypeResult = Syranex.Printing.Gateway.Contracts.ExtResourceType;
using LabelDataResult = Syranex.Enterprise.Gateway.Contracts.LabelData;
using LabelDataHistoryRecordResult = Syranex.Enterprise.Gateway.Contracts.LabelDataHistoryRecord;
using LabelLockResult = Syranex.Enterprise.Gateway.Contracts.LabelLock;
using SearchResultOfLabelDataResult = Syranex.Enterprise.Gateway.Contracts.SearchResult<Syranex.Enterprise.Gateway.Contracts.LabelData>;
using UserAccessProfileResult = Syranex.Printing.Gateway.Contracts.UserAccessProfile;

namespace TORVOVO.Enterprise.Client {
  /// <summary>
  /// These mapping (extension) methods map our remote gateway objects
  /// to our local objects.
  /// </summary>
  internal static class MapToVELMENIXModelExtensionMethods {
    #region Map to local objects

    internal static TORVOVO.Enterprise.Contracts.UserAccessProfile MapToUserProfile(
      this UserAccessProfileResult remoteObj) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));

      // A null AccessRights array becomes an empty array, but a null element inside it reaches
      // MapToAccessRight and throws ArgumentNullException.
      return new TORVOVO.Enterprise.Contracts.UserAccessProfile {
        SyranexEmployee = remoteObj.SyranexEmployee,
        EmailAddress = remoteObj.EmailAddress,
        FirstName = remoteObj.FirstName,
        Id = remoteObj.Id,
        LastName = remoteObj.LastName,
        AccessRights = remoteObj.AccessRights?.Select(a => MapToAccessRight(a)).ToArray() ?? new TORVOVO.Enterprise.Contracts.AccessRight[0]
      };
    }

    internal static TORVOVO.Enterprise.Contracts.AccessRight MapToAccessRight(
      this AccessRightResult remoteObj) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));

      // Each nested reference is mapped only when present, so a missing application, role,
      // company, resource or resource type stays null instead of throwing.
      return new TORVOVO.Enterprise.Contracts.AccessRight {
        Application = remoteObj.Application?.MapToApplicationLite(),
        Id = remoteObj.Id,
        ApplicationRole = remoteObj.ApplicationRole?.MapToApplicationRole(),
        Company = remoteObj.Company?.MapToCompanyLite(),
        Resource = remoteObj.Resource?.MapToExtResource(),
        ResourceType = remoteObj.ResourceType?.MapToExtResourceType() };
    }

    internal static TORVOVO.Enterprise.Contracts.ApplicationRole MapToApplicationRole(
      this ApplicationRoleResult remoteObj) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));

      // A null RolePermissions becomes a new empty dictionary, so callers can read it without a
      // null check.
      return new TORVOVO.Enterprise.Contracts.ApplicationRole {
        Id = remoteObj.Id,
        Name = remoteObj.Name,
        RolePermissions = remoteObj.RolePermissions ?? new System.Collections.Generic.Dictionary<string, string>()
      };
    }

    /// <summary>
    /// MapToAccessRight calls this through ?., so a missing application yields null there and never
    /// reaches this null check.
    /// </summary>
    internal static TORVOVO.Enterprise.Contracts.ApplicationLite MapToApplicationLite(
      this ApplicationLiteResult remoteObj) {
      if (remoteObj == null) 
        throw new ArgumentNullException(nameof(remoteObj));

      return new TORVOVO.Enterprise.Contracts.ApplicationLite {
        Id = remoteObj.Id,
        Name = remoteObj.Name };
    }

    internal static TORVOVO.Enterprise.Contracts.CompanyLite MapToCompanyLite(
      this CompanyLiteResult remoteObj) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));

      return new TORVOVO.Enterprise.Contracts.CompanyLite {
        Id = remoteObj.Id,
        Name = remoteObj.Name
      };
    }

    internal static TORVOVO.Enterprise.Contracts.ExtResource MapToExtResource(
      this ExtResourceResult remoteObj) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));

      return new TORVOVO.Enterprise.Contracts.ExtResource {
        Id = remoteObj.Id,
        Name = remoteObj.Name
      };
    }

    internal static TORVOVO.Enterprise.Contracts.ExtResourceType MapToExtResourceType(
      this ExtResourceTypeResult remoteObj) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));

      return new TORVOVO.Enterprise.Contracts.ExtResourceType {
        Id = remoteObj.Id,
        Name = remoteObj.Name
      };
    }

    /// <summary>
    /// A null FullName makes GetExtension return null, so the ToUpper call below throws
    /// NullReferenceException.
    /// </summary>
    internal static TORVOVO.Enterprise.Contracts.LabelMetadata MapToLabelMetadata(
      this LabelDataResult remoteObj) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));

      // Name, extension and directory all come from splitting FullName. For example,
      // "Shelf/Box.lbl" gives Name "Box" and FileExtension ".LBL", keeping the leading dot and
      // upper-casing it. DirectoryName is the part before the last separator.
      return new TORVOVO.Enterprise.Contracts.LabelMetadata {
        Name = System.IO.Path.GetFileNameWithoutExtension(remoteObj.FullName),
        FileExtension = System.IO.Path.GetExtension(remoteObj.FullName).ToUpper(),
        DirectoryName = System.IO.Path.GetDirectoryName(remoteObj.FullName),
        AppName = remoteObj.AppName,
        Area = remoteObj.Area,
        Author = remoteObj.Author,
        Category = remoteObj.Category,
        Classification = remoteObj.Classification,
        CreatedUtc = remoteObj.CreatedUtc,
        Equipment = remoteObj.Equipment,
        Id = remoteObj.Id,
        InternalLabelId = remoteObj.InternalLabelId,
        InternalThumbnailId = remoteObj.InternalThumbnailId,
        Keywords = remoteObj.Keywords,
        LabelFileLengthInBytes = remoteObj.LabelFileLengthInBytes,
        ModifiedUtc = remoteObj.ModifiedUtc,
        ParentTreeNodeId = remoteObj.ParentTreeNodeId,
        PartId = remoteObj.PartId,
        PrinterName = remoteObj.PrinterName,
        PrinterDriverName = remoteObj.PrinterDriverName,
        Site = remoteObj.Site,
        ThumbnailUrl = remoteObj.ThumbnailUrl,
        UserId = remoteObj.UserId
      };
    }

    internal static TORVOVO.Enterprise.Contracts.LabelHistoryItem MapToLabelHistoryItem(
      this LabelDataHistoryRecordResult remoteObj) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));

      // Metadata stays null when the record carries no label data. The action goes through the
      // same member-name parse as MapToLabelAction.
      return new TORVOVO.Enterprise.Contracts.LabelHistoryItem {
        Version = remoteObj.Version,
        Action = (TORVOVO.Enterprise.Contracts.LabelAction)Enum.Parse(
            enumType: typeof(TORVOVO.Enterprise.Contracts.LabelAction),
            value: remoteObj.Action.ToString(), ignoreCase: false),
        Metadata = remoteObj.LabelData?.MapToLabelMetadata()
      };
    }

    /// <summary>
    /// Same name-based conversion as in MapToLabelHistoryItem. A gateway member with no
    /// counterpart of the same name makes Enum.Parse throw ArgumentException.
    /// </summary>
    internal static TORVOVO.Enterprise.Contracts.LabelAction MapToLabelAction(
      this Syranex.Enterprise.Gateway.Contracts.LabelAction remoteObj) {
      return (TORVOVO.Enterprise.Contracts.LabelAction)Enum.Parse(
            enumType: typeof(TORVOVO.Enterprise.Contracts.LabelAction),
            value: remoteObj.ToString(), ignoreCase: false);
    }

    internal static TORVOVO.Enterprise.Contracts.LabelLock MapToLabelLock(
      this LabelLockResult remoteObj) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));

      return new TORVOVO.Enterprise.Contracts.LabelLock {
        LabelId = remoteObj.LabelId,
        DeviceId = remoteObj.DeviceId,
        LockedBy = remoteObj.LockedBy,
        LockedTimeUtc = remoteObj.LockedTimeUtc
      };
    }

    internal static TORVOVO.Enterprise.Contracts.SearchResult<TORVOVO.Enterprise.Contracts.LabelMetadata> MapToSearchResult(
     this SearchResultOfLabelDataResult remoteObj) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));

      // A null Result becomes an empty array while TotalCount is copied unchanged, so the two need
      // not agree. A null record inside Result throws ArgumentNullException from
      // MapToLabelMetadata.
      return new TORVOVO.Enterprise.Contracts.SearchResult<TORVOVO.Enterprise.Contracts.LabelMetadata> {
        ContinuationToken = remoteObj.ContinuationToken,
        Result = remoteObj.Result?.Select(o => o.MapToLabelMetadata()).ToArray() ?? new TORVOVO.Enterprise.Contracts.LabelMetadata[0],
        TotalCount = remoteObj.TotalCount
      };
    }

    internal static TORVOVO.Enterprise.Contracts.VelmenixEnterpriseClientException MapToException(
    this Syranex.Gateway.Client.GatewayHttpRequestException remoteObj, string message) {
      if (remoteObj == null)
        throw new ArgumentNullException(nameof(remoteObj));
      // A message that is only whitespace is rejected in the same way as a null one.
      if (string.IsNullOrWhiteSpace(message))
        throw new ArgumentNullException(nameof(message));

      // The gateway status code is stored as an int, and the other request and response details
      // are copied across as they are.
      return new TORVOVO.Enterprise.Contracts.VelmenixEnterpriseClientException(message){
        StatusCode = (int)remoteObj.StatusCode,
        ReasonPhrase = remoteObj.ReasonPhrase,
        RequestMessage = remoteObj.RequestMessage,
        ResponseMessage = remoteObj.ResponseMessage,
        StringContent = remoteObj.StringContent
      };
    }

    #endregion
  }
}
