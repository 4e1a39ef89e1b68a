using System;

namespace PICLSharp
{
  /// <summary>
  /// Each flag is a distinct power of two, so errors can be combined with | and tested with
  /// HasFlag. None is 0, meaning no error.
  /// </summary>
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
    HeadOpenError = 128
  }
}
