namespace Syranex.Printing.Core;

/// <summary>
/// Outcome of an IPP request.
/// </summary>
public enum IppResponseStatus
{
    /// <summary>
    /// No response was received from the printer.
    /// </summary>
    NoResponse = 0,
    /// <summary>
    /// The printer responded, but the response could not be parsed.
    /// </summary>
    ParseError = 0x01,
    /// <summary>
    /// The response appeared valid.
    /// </summary>
    Success = 0x02,
}
