/*
 * Each base flag is a distinct power of two, so flags combine with |: CutError | HeadOpenError is
 * 129. The upper-case names alias those values, so ToString may print either name for a shared
 * value.
 */
using System;

namespace PICLSharp
{
  [Flags]
  public enum PiclPrinterErrorCodeFlags
  {
    None = 0,
    CutError = 1,
    MediaIsInvalid = 2,
    SubstrateRemainingOut = 4,
    LowPowerError = 8,
    LeadingEdgeError = 16,
    SubstateStallError = 32,
    SubstrateOutError = 64,
    HeadOpenError = 128,
    // Names the print page (TORVOVO.Common.Components' PrintControl) reads the same flags under.
    CUTTER_JAM = CutError,
    SUBSTRATE_MISMATCH = MediaIsInvalid,
    SUBSTRATE_NOT_FOUND = SubstrateRemainingOut,
    BATTERY_LOW = LowPowerError,
    LEADING_EDGE = LeadingEdgeError,
    SUBSTRATE_STALL = SubstateStallError,
    SUBSTRATE_NOT_DETECTED = SubstrateOutError,
    LOCK_LEVER_OPEN = HeadOpenError,
  }
}
