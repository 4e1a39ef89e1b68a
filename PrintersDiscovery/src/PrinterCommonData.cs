
/*
 * Declares settable printer name, engine and driver text, plus verification and bidi query enums.
 */
namespace PrintersDiscovery
{
  public interface IPrinterCommonData
  {
    string PrinterName { get; set; }

    string PrintEngineVersion { get; set; }

    string PrintEngineSupportedFonts { get; set; }

    string DriverName { get; set; }
  }

  /// <summary>
  /// VerificationNotDesired is zero, so an unassigned field of this enum starts there.
  /// </summary>
  enum VerificationState
  {
    VerificationNotDesired = 0,
    NotVerified = 1,
    NeedsVerification = 2,
    VerificationInProgress = 3,
    Verified = 4
  }

  public enum BidiQueryProtocol
  {
    Default = 0,
    BNC =1,
    CAB = 2
  }

}
