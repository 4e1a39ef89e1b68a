/*
 * Reads the font families installed on the machine once, when the class is first used, and answers
 * whether a given family name is among them. The list is fixed after that, so fonts installed
 * later are not seen by this process.
 */
using System;
using System.Drawing.Text;
using System.Linq;
using System.Collections.ObjectModel;
using System.Drawing;

namespace PrintEngine.Common.Framework.Utilities
{
    /// <summary>
    /// Static class to get Font families from host machine
    /// </summary>
    public static class FontsUtility
    {
        // lockObj for static read-only properties
        private static readonly object _lockObj;
        private static readonly ReadOnlyCollection<FontFamily> _fontFamilies;

        static FontsUtility()
        {
            _lockObj = new object();
            lock (_lockObj)
            {
                using (InstalledFontCollection _fonts = new InstalledFontCollection())
                {
                    // ToList takes the families out before the InstalledFontCollection is disposed
                    // at the end of the using block.
                    _fontFamilies = new ReadOnlyCollection<FontFamily>(_fonts.Families.ToList());
                }
            }
        }

        public static ReadOnlyCollection<FontFamily> Families
        {
            get
            {
                // This returns the same read-only list on every call, so callers cannot change it.
                lock (_lockObj)
                {
                    return _fontFamilies;
                }
            }
        }

        public static Boolean IsValid(string fontName)
        {
            lock (_lockObj)
            {
                // Null, empty and whitespace-only names are never valid.
                if ((string.IsNullOrEmpty(fontName))
                   || (string.IsNullOrWhiteSpace(fontName)))
                {
                    return false;
                }

                if ((_fontFamilies != null) && (_fontFamilies.Count > 0))
                {
                    // The match is exact and case-sensitive on Name, so a name that differs only
                    // in case or spacing is rejected.
                    if (_fontFamilies.Any(f => (f.Name == fontName)))
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }

}
