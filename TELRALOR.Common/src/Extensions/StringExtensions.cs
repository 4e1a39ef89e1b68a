/*
 * Stateless string helpers. They cover lenient number parsing that falls back to zero and enum
 * parsing with a default. They also read a printer driver version through the Windows spooler and
 * insert soft hyphens and zero-width spaces so text can wrap in narrow PDF cells. The rest turn
 * names into underscore identifiers, truncate text, add query parameters to a URI and convert Unix
 * seconds to local time.
 */
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.ServiceHelpers;
using System;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Web;

namespace TELRALOR.Common.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The zero-width space and soft hyphen add break points that stay invisible, except that a
        /// soft hyphen shows as a hyphen when a line breaks there.
        /// </summary>
        const string ZERO_WIDTH_SPACE = "\u200B";
        const string SOFT_HYPHEN = "\u00AD";
        const string SOFT_HYPHEN_FREQUENCY = "{10}";
        /// <summary>
        /// Together with the {10} quantifier, this matches ten characters in a row that are not
        /// whitespace, hyphens, zero-width spaces or soft hyphens.
        /// </summary>
        static readonly string REGEX_NOT_LINEBREAK = @"[^\s\-\u200B\u00AD]";
        const string NON_ALPHANUMERIC_OR_UNDERSCORE = @"[^0-9A-Za-z_]+";
        const string TOO_MANY_UNDERSCORES = @"_{2,}";

        /// <summary>
        /// Closes the handle that WinspoolProxy.OpenPrinter returns in GetDriverVersion.
        /// </summary>
        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// TryParse leaves result at 0 on failure, so null, empty or non-numeric text, and values
        /// outside the int range, all give 0.
        /// </summary>
        public static int ToIntOrZero(this string source)
        {
            int.TryParse(source, out int result);
            return result;
        }

        /// <summary>
        /// Divides by 100 after parsing, so "25" gives 0.25 and unparsable text gives 0. Parsing
        /// uses the current culture's number format.
        /// </summary>
        public static double ToPercentOrZero(this string source)
        {
            double.TryParse(source, out double result);
            return result / 100;
        }

        /// <summary>
        /// If <paramref name="source"/> can be converted to a matching <see cref="Units"/>, the matching value is returned.
        /// Otherwise, <see cref="Units.ROLL_WIDTH"/> is returned.
        /// </summary>
        public static Units ToUnits(this string source) =>
            Enum.TryParse<Units>(source, out Units unit) ? unit : Units.ROLL_WIDTH;

        /// <summary>
        /// Returns the driver version as four numbers joined by dots. It returns an empty string if
        /// the printer can't be opened, if the second driver query fails, or if anything throws.
        /// </summary>
        public static string GetDriverVersion(this string printerName)
        {
            string version = string.Empty;

            try
            {
                WinspoolProxy.PrinterDefaults defaults = new WinspoolProxy.PrinterDefaults
                {
                    DesiredAccess = WinspoolProxy.PrinterAccess.PrinterAllAccess
                };

                if (WinspoolProxy.OpenPrinter(printerName, out IntPtr hPrinter, ref defaults))
                {
                    IntPtr pDriverInfo = IntPtr.Zero;
                    // The first call passes a zero-size buffer only to learn bytesNeeded; the
                    // second call fills the allocated buffer with a DRIVER_INFO_8.
                    WinspoolProxy.GetPrinterDriver(hPrinter, null, 8, pDriverInfo, 0, out uint bytesNeeded);

                    pDriverInfo = Marshal.AllocHGlobal((int)bytesNeeded);

                    if (pDriverInfo != IntPtr.Zero)
                    {
                        if (WinspoolProxy.GetPrinterDriver(hPrinter, null, 8, pDriverInfo, (int)bytesNeeded, out bytesNeeded))
                        {
                            WinspoolProxy.DRIVER_INFO_8 printerDriverInfo =
                                (WinspoolProxy.DRIVER_INFO_8)Marshal.PtrToStructure(pDriverInfo, typeof(WinspoolProxy.DRIVER_INFO_8));

                            ulong driverVersion = (ulong)printerDriverInfo.dwlDriverVersion;

                            uint version1 = (uint)((driverVersion >> 48) & 0xFFFF);
                            uint version2 = (uint)((driverVersion >> 32) & 0xFFFF);
                            uint version3 = (uint)((driverVersion >> 16) & 0xFFFF);
                            uint version4 = (uint)(driverVersion & 0xFFFF);

                            version = $"{version1}.{version2}.{version3}.{version4}";
                        }

                        Marshal.FreeHGlobal(pDriverInfo);
                    }

                    ClosePrinter(hPrinter);
                }
            }
            catch {}
            return version;
        }

        /// <summary>
        /// Adds soft hyphens to the input, as well as a zero-width space if special characters are found
        /// </summary>
        /// <param name="source">The input string</param>
        /// <returns>The string with soft hyphens and space added</returns>
        public static string? WithSoftHyphens(this string? source)
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                return source; //Empty or null
            }

            string result = source.Trim();
            // Puts a zero-width space before each character that is not an ASCII letter, digit,
            // whitespace, hyphen or parenthesis, so text can break before symbols such as slashes
            // or dots.
            result = Regex.Replace(result, @"[^A-Za-z0-9\s\-()]",
                (match) => $"{ZERO_WIDTH_SPACE}{match.Value}");

            //Soft hyphens
            string beforeCapitalSmallLetter = @"([a-z0-9](?=[A-Z]))";
            string beforeNumberBigSmallLetter = @"([a-zA-Z](?=[0-9]))";
            string beforeSmallLetterNumbBig = @"([0-9](?=[a-z]))";
            // Adds a soft hyphen in three places: after a lowercase letter or digit that is
            // followed by an uppercase letter, after a letter followed by a digit, and after a
            // digit followed by a lowercase letter. For example, "PrintJob2" becomes "Print", soft
            // hyphen, "Job", soft hyphen, "2".
            string multiRegex = $@"({beforeCapitalSmallLetter})|({beforeNumberBigSmallLetter})|({beforeSmallLetterNumbBig})";

            result = Regex.Replace(result, multiRegex,
                (match) => $"{match.Value}{SOFT_HYPHEN}");

            // When the rest of the string ends in " H", the whitespace after "W X" becomes a line
            // break. For example, "100 W X 50 H" becomes "100 W X", a new line, then "50 H".
            result = Regex.Replace(result, "(?<=W X)\\s(?=.+ H$)", Environment.NewLine);

            // Adds a soft hyphen after every run of ten characters with no break point, as long as
            // the next position is not a word boundary; "ABCDEFGHIJKLMNOP" gets one after "J" and
            // no more.
            result = Regex.Replace(result, REGEX_NOT_LINEBREAK + SOFT_HYPHEN_FREQUENCY + @"\B",
                (match) => $"{match.Value}{SOFT_HYPHEN}");
            return result;
        }

        /// <summary>
        /// For example, " Print Job #1 (test) " becomes "Print_Job_1_test". Text made only of
        /// symbols becomes an empty string.
        /// </summary>
        public static string CleanUpEventName(this string originalEventName)
        {
            //Replace all non-(alphanumeric OR underscore) matches with an underscore
            string noSpecialsName =
                Regex.Replace(originalEventName.Trim(),
                NON_ALPHANUMERIC_OR_UNDERSCORE, "_");

            //Truncate duplicate underscores and remove leading / trailing ones
            noSpecialsName =
                Regex.Replace(noSpecialsName,
                TOO_MANY_UNDERSCORES, "_")
                .Trim('_');

            //Truncate str to first 40 characters
            noSpecialsName = noSpecialsName.Length > 40 ?
                noSpecialsName.Substring(0, 40) :
                noSpecialsName;

            return noSpecialsName;
        }

        /// <summary>
        /// A negative maxLength turns truncation off; otherwise, text longer than maxLength keeps
        /// its first maxLength characters.
        /// </summary>
        public static string TruncateParameter(this string parameterName, int maxLength = 100) =>
            maxLength >= 0 && parameterName.Length > maxLength ? parameterName.Substring(0, maxLength) : parameterName;

        /// <summary>
        /// Parses the existing query, then sets each pair by name. A name that is already present,
        /// or repeated in parameters, keeps the last value; "?a=1" with ("a","2") and ("b","x")
        /// gives a=2&amp;b=x.
        /// </summary>
        public static Uri AddUriParameters(this string baseUri,
            params (string Parameter, string Value)[] parameters)
        {
            UriBuilder uri = new UriBuilder(baseUri);

            NameValueCollection queryStrings =
                HttpUtility.ParseQueryString(uri.Query);

            foreach (var (Parameter, Value) in parameters)
            {
                queryStrings[Parameter] = Value;
            }
            uri.Query = queryStrings.ToString();
            return uri.Uri;
        }

        /// <summary>
        /// Reads whole seconds since the Unix epoch and returns local time. Text that is not a
        /// long, or a value outside the range DateTimeOffset accepts, gives the current time
        /// instead.
        /// </summary>
        public static DateTime ToDateTimeFromUnix(this string timestamp)
        {
            try
            {
                return
                long.TryParse(timestamp, out long result) ?
                DateTimeOffset.FromUnixTimeSeconds(result).LocalDateTime :
                DateTime.Now;
            }
            catch
            {
                return DateTime.Now;
            }
        }
    }
}
