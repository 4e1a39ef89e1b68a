using System;
using System.Text;

namespace Syranex.Printing.Core;

/// <summary>
/// Builds a fairly custom subset of the original SYRIMEX header.
/// </summary>
internal static class SyrimexHeaderBuilder
{
    /// <summary>
    /// Duplicates SyrimexConstants.HeaderSize. The two must stay equal.
    /// </summary>
    private const int HeaderSize = 1796;

    /// <summary>
    /// Builds the page header for the given page configuration.
    /// </summary>
    public static byte[] Build(SyrimexPageConfig page)
    {
        // The array starts zeroed, so any field that is never set, or is given an empty string,
        // reads as zero.
        byte[] s = new byte[HeaderSize];

        SetString(s, SyrimexConstants.OffsetMediaClass, "SyrimexRaster"); // media_class
        // SetString returns early on an empty string, so these fields stay all zero bytes.
        SetString(s, SyrimexConstants.OffsetMediaColor, ""); // media_color
        SetString(s, SyrimexConstants.OffsetMediaType, ""); // media_type

        var (printQuality, contentOptimize) = MapQualityStringToSyrimexValues(page.Quality);
        SetString(s, SyrimexConstants.OffsetPrintContentOptimize, contentOptimize);

        // The enum value goes into the header unchanged: Never 0, AfterSet 3, AfterPage 4.
        SetUInt32(s, SyrimexConstants.OffsetCutMedia, (uint)page.CutMode);
        SetUInt32(s, SyrimexConstants.OffsetDuplex, 0); // no duplex
        SetUInt32(s, SyrimexConstants.OffsetHWResolutionX, (uint)page.DpiX);
        SetUInt32(s, SyrimexConstants.OffsetHWResolutionY, (uint)page.DpiY);
        // A negative copy count is clamped to 0 instead of wrapping to a large unsigned value.
        SetUInt32(s, SyrimexConstants.OffsetNumCopies, (uint)(page.NumCopies >= 0 ? page.NumCopies : 0));
        SetUInt32(s, SyrimexConstants.OffsetWidth, (uint)page.Width);
        SetUInt32(s, SyrimexConstants.OffsetHeight, (uint)page.Height);
        SetUInt32(s, SyrimexConstants.OffsetBitsPerColor, 8);
        SetUInt32(s, SyrimexConstants.OffsetBitsPerPixel, 24);
        // Rounds bits up to whole bytes with no row padding. Width 100 gives (2400+7)/8 = 300
        // bytes.
        SetUInt32(s, SyrimexConstants.OffsetBytesPerLine, (uint)(((24 * page.Width) + 7) / 8)); // packed not padded
        SetUInt32(s, SyrimexConstants.OffsetColorOrder, 0);
        SetUInt32(s, SyrimexConstants.OffsetColorSpace, 19); // sRGB
        SetUInt32(s, SyrimexConstants.OffsetNumColors, 3);
        SetUInt32(s, SyrimexConstants.OffsetTotalPageCount, 0);
        SetUInt32(s, SyrimexConstants.OffsetCrossFeedTransform, 1); // no rotation
        SetUInt32(s, SyrimexConstants.OffsetFeedTransform, 1); // no rotation

        SetUInt32(s, SyrimexConstants.OffsetPrintQuality, printQuality);

        return s;
    }

    /// <summary>
    /// Converts the quality string into a SYRIMEX print-quality value and content-optimize string.
    /// Default (or null) -> normal print-quality (4), no content optimization.
    /// Draft -> draft print-quality (3), no content optimization.
    /// Anything else -> high print-quality (5), content optimization "syranex-" followed by the mode.
    /// </summary>
    internal static (uint printQuality, string contentOptimize) MapQualityStringToSyrimexValues(string? qualityMode)
    {
        // A null quality is treated as "Default". The match is case-sensitive, so "draft" maps to
        // High.
        string mode = qualityMode ?? "Default";
        return mode switch
        {
            "Default" => ((uint)SyrimexConstants.PrintQuality.Normal, ""),
            "Draft" => ((uint)SyrimexConstants.PrintQuality.Draft, ""),
            _ => ((uint)SyrimexConstants.PrintQuality.High, "syranex-" + mode)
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
