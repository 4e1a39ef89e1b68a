/*
 * Maps a printer name to a lookup key by testing case-insensitive substrings and prefixes in a
 * fixed order. The first matching branch wins, a name matching no branch is passed through
 * unchanged, and a blank name gives null.
 */
using System;

namespace PrintEngine.Common.PartsDb
{
    public static class PartsDbHelpers
    {
        /// <summary>
        /// This function converts a native printer name from the PartsDb to the key used for lookup in the printer specifications section of the parts database.
        /// </summary>
        public static string GetThePartsDatabaseKeyForThisName(string printerName)
        {
            // Starts as the input so an unmatched name comes back exactly as given, original
            // casing included.
            var printerSpecificationName = printerName;

            // Null, empty or whitespace input returns null before any ToUpperInvariant call, which
            // would throw on null.
            if (string.IsNullOrWhiteSpace(printerName))
                return null;

            // Tests run on the upper-cased name but assign mixed-case keys, so the returned key's
            // casing never follows the input. Because earlier branches win, reordering them can
            // change the key for names that satisfy several tests.
            if (printerName.ToUpperInvariant().Contains("BP-PR") && printerName.ToUpperInvariant().Contains("PLUS"))
            {
                printerSpecificationName = "Syranex PR Plus";
            }
            else if (printerName.ToUpperInvariant().Contains("BP-PR") && printerName.ToUpperInvariant().Contains("+CS"))
            {
                printerSpecificationName = "Syranex PR CS+";
            }
            else if (printerName.ToUpperInvariant().Contains("CAB XD4M") || (printerName.ToUpperInvariant().Contains("BBP72") && !printerName.ToUpperInvariant().Contains("PLUS")))
            {
                // The PLUS exclusion keeps plus variants out of this branch, but the next branch
                // assigns them the same key.
                printerSpecificationName = "BBP72";
            }
            else if (printerName.ToUpperInvariant().StartsWith("XD Q4") || (printerName.ToUpperInvariant().Contains("BBP72") && printerName.ToUpperInvariant().Contains("PLUS")))
            {
                printerSpecificationName = "BBP72";
            }
            else if (printerName.ToUpperInvariant().Contains("SYRANEX BBP11"))
            {
                printerSpecificationName = "BBP11";
            }
            else if (printerName.ToUpperInvariant().Contains("SYRANEX BBP12"))
            {
                printerSpecificationName = "BBP12";
            }
            else if (printerName.ToUpperInvariant().Contains("I6100"))
            {
                // These are plain substring tests, so the token matches anywhere in the name,
                // including inside a longer model string.
                printerSpecificationName = "i6100";
            }
            else if (printerName.ToUpperInvariant().Contains("I7100"))
            {
                printerSpecificationName = "i7100";
            }
            else if (printerName.ToUpperInvariant().Contains("I5100"))
            {
                printerSpecificationName = "i5100";
            }
            else if (printerName.ToUpperInvariant().Contains("I5300"))
            {
                printerSpecificationName = "i5300";
            }
            else if (printerName.ToUpperInvariant().StartsWith("J1000 "))
            {
                // The trailing space requires the token to be the first word followed by more
                // text; a name that is exactly the token falls through unchanged.
                printerSpecificationName = "J1000";
            }
            else if ((printerName.ToUpperInvariant().Contains("SYRANEX TLS PC LINK")) || (printerName.ToUpperInvariant().Contains("SYRANEX TLS 2200")))
            {
                printerSpecificationName = "TLS2200 / TLS PC Link";
            }
            else if ((printerName.ToUpperInvariant().Contains("BBP16E")))
            {
                printerSpecificationName = "BBP16E";
            }
            else if ((printerName.ToUpperInvariant().Contains("BBP16M")))
            {
                // Checked last, so a name that also holds an earlier branch's marker takes that
                // earlier key instead.
                printerSpecificationName = "BBP16M";
            }
            return printerSpecificationName;
        }
    }
}
