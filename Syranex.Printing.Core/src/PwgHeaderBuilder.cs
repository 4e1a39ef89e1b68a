using System;
using System.Text;

namespace Syranex.Printing.Core;

/// <summary>
/// Builds a fairly custom subset of the original PWG header.
/// </summary>
internal static class PwgHeaderBuilder
{
    /// <summary>
    /// Duplicates PwgConstants.HeaderSize. The two must stay equal.
    /// </summary>
    private const int HeaderSize = 1796;

    /// <summary>
    /// Builds the page header for the given page configuration.
    /// </summary>
    public static byte[] Build(PwgPageConfig page)
    {
        // The array starts zeroed, so any field that is never set, or is given an empty string,
        // reads as zero.
        byte[] s = new byte[HeaderSize];

        SetString(s, PwgConstants.OffsetMediaClass, "PwgRaster"); // media_class
        // SetString returns early on an empty string, so these fields stay all zero bytes.
        SetString(s, PwgConstants.OffsetMediaColor, ""); // media_color
        SetString(s, PwgConstants.OffsetMediaType, ""); // media_type

        var (printQuality, contentOptimize) = MapQualityStringToPwgValues(page.Quality);
        SetString(s, PwgConstants.OffsetPrintContentOptimize, contentOptimize);

        // The enum value goes into the header unchanged: Never 0, AfterSet 3, AfterPage 4.
        SetUInt32(s, PwgConstants.OffsetCutMedia, (uint)page.CutMode);
        SetUInt32(s, PwgConstants.OffsetDuplex, 0); // no duplex
        SetUInt32(s, PwgConstants.OffsetHWResolutionX, (uint)page.DpiX);
        SetUInt32(s, PwgConstants.OffsetHWResolutionY, (uint)page.DpiY);
        // A negative copy count is clamped to 0 instead of wrapping to a large unsigned value.
        SetUInt32(s, PwgConstants.OffsetNumCopies, (uint)(page.NumCopies >= 0 ? page.NumCopies : 0));
        SetUInt32(s, PwgConstants.OffsetWidth, (uint)page.Width);
        SetUInt32(s, PwgConstants.OffsetHeight, (uint)page.Height);
        SetUInt32(s, PwgConstants.OffsetBitsPerColor, 8);
        SetUInt32(s, PwgConstants.OffsetBitsPerPixel, 24);
        // Rounds bits up to whole bytes with no row padding. Width 100 gives (2400+7)/8 = 300
        // bytes.
        SetUInt32(s, PwgConstants.OffsetBytesPerLine, (uint)(((24 * page.Width) + 7) / 8)); // packed not padded
        SetUInt32(s, PwgConstants.OffsetColorOrder, 0);
        SetUInt32(s, PwgConstants.OffsetColorSpace, 19); // sRGB
        SetUInt32(s, PwgConstants.OffsetNumColors, 3);
        SetUInt32(s, PwgConstants.OffsetTotalPageCount, 0);
        SetUInt32(s, PwgConstants.OffsetCrossFeedTransform, 1); // no rotation
        SetUInt32(s, PwgConstants.OffsetFeedTransform, 1); // no rotation

        SetUInt32(s, PwgConstants.OffsetPrintQuality, printQuality);

        return s;
    }

    /// <summary>
    /// Converts the quality string into a PWG print-quality value and content-optimize string.
    /// Default (or null) -> normal print-quality (4), no content optimization.
    /// Draft -> draft print-quality (3), no content optimization.
    /// Anything else -> high print-quality (5), content optimization "syranex-" followed by the mode.
    /// </summary>
    internal static (uint printQuality, string contentOptimize) MapQualityStringToPwgValues(string? qualityMode)
    {
        // A null quality is treated as "Default". The match is case-sensitive, so "draft" maps to
        // High.
        string mode = qualityMode ?? "Default";
        return mode switch
        {
            "Default" => ((uint)PwgConstants.PrintQuality.Normal, ""),
            "Draft" => ((uint)PwgConstants.PrintQuality.Draft, ""),
            _ => ((uint)PwgConstants.PrintQuality.High, "syranex-" + mode)
        };
    }

    /// <summary>
    /// Copies at most 63 ASCII bytes and adds a zero after them, so a field occupies at most 64
    /// bytes, which is the gap between the string offsets. Characters outside ASCII become '?'.
    /// </summary>
    private static void SetString(byte[] buffer, int offset, string value)
    {
        if (String.IsNullOrEmpty(value)) return;

        byte[] data = Encoding.ASCII.GetBytes(value);
        int len = Math.Min(data.Length, 63);
        Array.Copy(data, 0, buffer, offset, len);
        buffer[offset + len] = 0;
    }

    /// <summary>
    /// Writes big-endian, most significant byte first. 600 is written as 00 00 02 58.
    /// </summary>
    private static void SetUInt32(byte[] buffer, int offset, uint value)
    {
        buffer[offset + 0] = (byte)((value >> 24) & 0xFF);
        buffer[offset + 1] = (byte)((value >> 16) & 0xFF);
        buffer[offset + 2] = (byte)((value >> 8) & 0xFF);
        buffer[offset + 3] = (byte)((value >> 0) & 0xFF);
    }
}
