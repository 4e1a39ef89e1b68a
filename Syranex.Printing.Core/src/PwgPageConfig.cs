namespace Syranex.Printing.Core;

/// <summary>
/// Describes how to configure a PWG page header for a print job.
/// </summary>
public record PwgPageConfig
{
    /// <summary>Width in pixels. Used to generate (most of) the PWG header.</summary>
    public int Width { get; set; }
    /// <summary>Height in pixels. Used to generate (most of) the PWG header.</summary>
    public int Height { get; set; }
    /// <summary>
    /// Stride in whole bytes. Describes the amount of storage required for a single
    /// row of this image.
    /// </summary>
    public int Stride { get; set; }
    /// <summary>
    /// Target horizontal resolution in DPI. Should be specified for a correctly
    /// positioned print, and should match <see cref="DpiY"/> for accurate preservation
    /// of aspect ratio. Defaults to 600 DPI.
    /// </summary>
    public int DpiX { get; set; } = 600;
    /// <summary>
    /// Target vertical resolution in DPI. Should be specified for a correctly
    /// positioned print, and should match <see cref="DpiX"/> for accurate preservation
    /// of aspect ratio. Defaults to 600 DPI.
    /// </summary>
    public int DpiY { get; set; } = 600;
    /// <summary>
    /// The number of physical copies of this specific print. Negative values are
    /// written as 0.
    /// </summary>
    public int NumCopies { get; set; }
    /// <summary>
    /// Backend cut mode.
    /// </summary>
    public CutMode CutMode { get; set; }
    /// <summary>
    /// Backend print quality mode (Default, Draft, or a vendor-specific mode).
    /// </summary>
    public string Quality { get; set; } = "Default";
}
