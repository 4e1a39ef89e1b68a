namespace Syranex.Printing.Core;

/// <summary>
/// Constants for building an IPP Print-Job request. The tag bytes and version fields are written
/// straight onto the wire.
/// </summary>
internal static class IppConstants
{
    /* Core IPP Version & Required Opers */
    public const byte VersionMajor = 2;
    /// <summary>
    /// Together with VersionMajor this gives protocol version 2.0.
    /// </summary>
    public const byte VersionMinor = 0;
    /// <summary>
    /// Two bytes on the wire, placed directly after the version bytes.
    /// </summary>
    public const short OperationPrintJob = 0x0002;

    /* IPP Request ID */
    public const int DefaultRequestId = 1;

    /* IPP Attributes */
    public static class Attributes
    {
        /// <summary>
        /// Attribute names are sent as lowercase ASCII keywords, and the printer must recognize
        /// them exactly.
        /// </summary>
        public const string Charset = "attributes-charset";
        public const string NaturalLanguage = "attributes-natural-language";
        public const string PrinterUri = "printer-uri";
        public const string RequestingUserName = "requesting-user-name";
        public const string JobName = "job-name";
        public const string DocumentFormat = "document-format";
        public const string Media = "media";
        /// <summary>Vendor-specific job identifier.</summary>
        public const string SyranexJobId = "syranex-job-id";
        /// <summary>Number of impressions in the job.</summary>
        public const string JobImpressions = "job-impressions";
        /// <summary>Number of copies.</summary>
        public const string Copies = "copies";
        /// <summary>Print speed.</summary>
        public const string PrintSpeed = "print-speed";
        /// <summary>Print darkness.</summary>
        public const string PrintDarkness = "print-darkness";
        /// <summary>Finishing (cutting) options.</summary>
        public const string Finishings = "finishings";
    }

    /* IPP Attribute Value Tags */
    public static class Tags
    {
        /// <summary>Operation Delimiter</summary>
        public const byte OperationAttributes = 0x01;
        /// <summary>Job Delimiter</summary>
        public const byte JobAttributes = 0x02;
        /// <summary>End of Metadata</summary>
        public const byte EndOfAttributes = 0x03;

        /// <summary>32-bit integer</summary>
        public const byte Integer = 0x21;
        /// <summary>32-bit integer enum for a finite attribute set</summary>
        public const byte Enum = 0x23;
        /// <summary>Opaque byte string</summary>
        public const byte OctetString = 0x30;

        /// <summary>Free-text name without a language tag qualifier</summary>
        public const byte NameWithoutLanguage = 0x42;
        /// <summary>Short identifier or language code (ASCII)</summary>
        public const byte Keyword = 0x44;
        /// <summary>URI string</summary>
        public const byte Uri = 0x45;
        /// <summary>Character encoding identifier (ASCII)</summary>
        public const byte Charset = 0x47;
        /// <summary>Human language code (ASCII)</summary>
        public const byte NaturalLanguage = 0x48;
        /// <summary>Payload media type identifier (ASCII)</summary>
        public const byte MimeMediaType = 0x49;
    }
    
    /* Default IPP Typed Value Constants */
    public static class Values
    {
        /// <summary>
        /// Values paired with the Charset, NaturalLanguage and MimeMediaType tags.
        /// </summary>
        public const string Utf8 = "utf-8";
        public const string EnUs = "en-us";
        /// <summary>
        /// Identifies the document payload as PWG raster, the output of the header builder and
        /// RlePackBits.
        /// </summary>
        public const string PwgRasterMimeType = "image/pwg-raster";
    }
}
