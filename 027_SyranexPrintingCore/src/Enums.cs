namespace Syranex.Printing.Core;

/// <summary>
/// Backend SYRIMEX page-label cutting behavior.
/// </summary>
public enum CutMode
{
    /// <summary>No automatic cut.</summary>
    Never = 0,
    /// <summary>
    /// Written directly into the header's cut field by SyrimexHeaderBuilder.
    /// </summary>
    AfterSet = 3,
    AfterPage = 4
}

/// <summary>
/// IPP finishing modes.
/// </summary>
public enum Finishings
{
    /// <summary>No finishing requested.</summary>
    None = 3,
    /// <summary>
    /// Values are sent as an IPP enum (tag 0x23). The numbers are not consecutive, so keep each
    /// value exactly as it is.
    /// </summary>
    TrimAfterPages = 60,
    TrimAfterDocuments = 61,
    TrimAfterJob = 63
}
