namespace Syranex.Printing.Core;

/// <summary>
/// Backend PWG page-label cutting behavior.
/// </summary>
public enum CutMode
{
    /// <summary>No automatic cut.</summary>
    Never = 0,
    /// <summary>
    /// Written directly into the header's cut field by PwgHeaderBuilder.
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
    TrimAfterJob = 63,
    /// <summary>One cut once the job has printed.</summary>
    Cut = TrimAfterJob,
    /// <summary>The labels stay joined on the roll, which is cut after the document.</summary>
    RollCut = TrimAfterDocuments,
    /// <summary>Each label is separated from the next.</summary>
    MinorLabelSeparation = TrimAfterPages
}

/// <summary>
/// Corner of the raster where the printer starts processing a page.
/// </summary>
public enum PageProcessingStartLocation
{
    TOP_LEFT = 0,
    TOP_RIGHT = 1,
    BOTTOM_RIGHT = 2,
    BOTTOM_LEFT = 3
}
