namespace Syranex.Printing.Core;

/// <summary>
/// Job-level settings sent in the IPP Print-Job request ahead of the raster pages.
/// </summary>
public record IppJobConfig
{
    /// <summary>Written as the printer-uri operation attribute, e.g. ipp://host:631/ipp/print.</summary>
    public string? PrinterUri { get; set; }
    public string? JobName { get; set; }
    /// <summary>Vendor job identifier (syranex-job-id).</summary>
    public string? SyranexJobId { get; set; }
    public int Copies { get; set; }
    /// <summary>Number of distinct pages in the job (job-impressions).</summary>
    public int Impressions { get; set; }
    /// <summary>Catalog number of the loaded media; names the custom media size.</summary>
    public string? MediaCatalogNumber { get; set; }
    public double MediaWidthIn { get; set; }
    public double MediaHeightIn { get; set; }
    public Finishings Finishings { get; set; } = Finishings.None;
}
