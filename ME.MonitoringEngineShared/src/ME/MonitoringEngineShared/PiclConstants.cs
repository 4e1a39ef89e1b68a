/*
 * Gathers fixed values shared with PICL consumers. PiclLiteProperties maps readable names to
 * four-character code strings in functional, substrate, print-area and analytics groups;
 * PrintJobStatus numbers job states with one alias; AeppConstants names two zone-shape strings.
 * Every code string in PiclLiteProperties is distinct. All members are const, so their values are
 * compiled into each assembly that reads them, and a change needs those assemblies rebuilt.
 */
namespace ME.MonitoringEngineShared
{
  /// <summary>
  /// This file represents a collection of PICL Properties that the monitoring
  /// engine cares about.  It is a subset of all of the PICL Properties that 
  /// exist.
  /// </summary>
  public static class PiclLiteProperties
  {
    //*****************************************************************************************************************************************************
    // FUNCTIONAL
    public const string BatteryChargeStatus = "0001";
    /// <summary>
    /// Codes within a group are not contiguous (0001, 0002, then 0004), and the groups interleave,
    /// so a new code must be checked against every group, not only its own, to stay unique.
    /// </summary>
    public const string BluetoothLowerMacAddress = "0002";
    public const string CutButton = "0004";
    public const string CutError = "0005";
    public const string FatalError = "0006";
    public const string FeedButton = "0007";
    public const string PrinterSerialNumber = "0008";
    public const string PrintJobError = "0009";
    /// <summary>
    /// Letters in codes are uppercase; as ordinary strings "000A" and "000a" differ, so case
    /// matters wherever a code is matched with plain string equality.
    /// </summary>
    public const string MediaIsInvalid = "000A";
    public const string ShipModeEnabled = "0017";
    public const string SmartCellReadError = "001A";
    public const string SmartCellWriteError = "001B";
    public const string SubstrateRemainingOut = "001C";
    public const string StartCalibration = "001D";
    public const string CalibrationState = "001E";
    public const string JobPrintingComplete = "001F";
    public const string FirmwareVersion = "0020";
    public const string LowPowerError = "0021";
    public const string BtDeviceAddress = "0022";
    public const string BatteryACConnected = "0024";
    public const string SubstrateOutError = "0025";
    public const string ShutdownTimeoutInMins = "0026";
    public const string DismissibleError = "0027";
    public const string PrintJobIdAndStatus = "0029";
    public const string CutComplete = "002B";
    public const string RebootToUpgradeMode = "0037";
    public const string TotalAreas = "003F";
    public const string LabelColor = "0040";
    public const string PrintSpeedInPercent = "0041";
    public const string NotchLabelSpacing = "0042";
    public const string NotchRepeat = "0043";
    public const string NotchHeight = "0044";
    public const string MediaYNumber = "004D";
    public const string OutboardSensorIntensity = "0052";
    public const string OutboardSensorThreshold = "0053";
    public const string InboardSensorIntensity = "0056";
    public const string InboardSensorThreshold = "0057";
    public const string LeadingEdgeError = "005A";
    public const string SubstrateStallError = "0061";
    public const string HeadOpenError = "0066";
    public const string StartCalibrateSensorIntensity = "0067";
    public const string StartCalibrateSensorThreshold = "0068";
    //*****************************************************************************************************************************************************
    // Substrate PICL Properties
    public const string SubstrateMediaEnergy = "000B";
    public const string SubstratePrintableWidth = "000C";
    public const string SubstrateLabelLinerLeftOffset = "000D";
    public const string SubstratePrintableHeight = "000E";
    public const string SubstrateVerticalOffset = "000F";
    public const string SubstrateTotalQuantity = "0010";
    public const string SubstrateRemainingQuantity = "0011";
    public const string SubstrateIsDieCut = "0013";
    /// <summary>
    /// These three run downward, 0047, 0046, 0045, so source order does not follow code order.
    /// </summary>
    public const string SubstrateIsCustom = "0047";
    public const string SubstrateIsPreprinted = "0046";
    public const string SubstrateIsNotched = "0045";
    public const string SubstrateRemainingPercent = "0016";
    public const string SubstrateWidth = "0038";
    public const string SubstrateHeight = "0039";
    public const string SubstrateHorizontalOffset = "003A";
    public const string SubstrateLinerWidth = "003B";
    public const string SubstrateNotchToCut = "003C";
    /// <summary>
    /// SubstrateHozirontalGap is referenced by that exact name, so renaming it breaks every caller.
    /// </summary>
    public const string SubstrateHozirontalGap = "003D";
    public const string SubstrateVerticalGap = "005E";
    public const string SubstrateLabelsAcross = "003E";

    // Print Areas 1-4 are a subsetting and is static, it is designed to be able to reference 
    // the different pieces of a shaped label
    public const string SubstrateAreaWidth1 = "006A";
    /// <summary>
    /// Each of the four areas takes four consecutive codes in the order width, height, horizontal
    /// offset, vertical offset: area 1 uses 006A to 006D, area 2 uses 006E to 0071, area 3 uses
    /// 0072 to 0075 and area 4 uses 0076 to 0079.
    /// </summary>
    public const string SubstrateAreaHeight1 = "006B";
    public const string SubstrateAreaHorizontalOffset1 = "006C";
    public const string SubstrateAreaVerticalOffset1 = "006D";
    public const string SubstrateAreaWidth2 = "006E";
    public const string SubstrateAreaHeight2 = "006F";
    public const string SubstrateAreaHorizontalOffset2 = "0070";
    public const string SubstrateAreaVerticalOffset2 = "0071";
    public const string SubstrateAreaWidth3 = "0072";
    public const string SubstrateAreaHeight3 = "0073";
    public const string SubstrateAreaHorizontalOffset3 = "0074";
    public const string SubstrateAreaVerticalOffset3 = "0075";
    public const string SubstrateAreaWidth4 = "0076";
    public const string SubstrateAreaHeight4 = "0077";
    public const string SubstrateAreaHorizontalOffset4 = "0078";
    public const string SubstrateAreaVerticalOffset4 = "0079";
    /// <summary>
    /// Shape, type, rotation and part number have one code each rather than one per area.
    /// </summary>
    public const string SubstrateAreaShape = "007A";
    public const string SubstrateAreaType = "007B";
    public const string SubstrateAreaRotation = "007C";
    public const string SubstratePartNumber = "007D";
    //*****************************************************************************************************************************************************

    // Analytics PICL Properties
    public const string PrinterAnalyticsEnabled = "0085";
    public const string PrinterAnalyticsDateTime = "0087";
    public const string PrinterAnalyticsLifetime = "0099";
    public const string PrinterAnalyticsSnapshot = "009A";

  } // end of class

  /// <summary>
  /// Each member has an explicit number, so reordering members keeps each name's value. Completed
  /// shares 2 with PrintComplete, so Enum.ToString or Enum.GetName for 2 may return either name,
  /// and comparisons treat them as the same status.
  /// </summary>
  public enum PrintJobStatus
  {
    PrintPending = 0,
    Printing = 1,
    PrintComplete = 2,
    PrintError = 3,
    Unknown = 4,
    // The name the printer info dialog (TORVOVO.Common.Components' PrinterInfoViewModel) reads a finished job under.
    Completed = PrintComplete
  }

  public static class AeppConstants
  {
    public const string ZONE_SHAPE_RECTANGLE = "Rectangle";
    /// <summary>
    /// ZONE_SHAPE_CIRCLE holds "Oval", not "Circle", so code matching a shape must use the stored
    /// text.
    /// </summary>
    public const string ZONE_SHAPE_CIRCLE = "Oval";
  }
}
