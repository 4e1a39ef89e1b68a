using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Syranex.GS1.Services
{
    /// <summary>
    /// Turns culture names into cultures and picks the best supported culture for a requested one.
    /// </summary>
    internal static class CultureResolutionHelper
    {
        /// <summary>
        /// Returns the culture for a name such as "de-DE", or null when the name is blank or unknown.
        /// </summary>
        public static CultureInfo TryCreateCulture(string cultureName)
        {
            if (string.IsNullOrWhiteSpace(cultureName))
            {
                return null;
            }

            try
            {
                return new CultureInfo(cultureName.Trim());
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Exact match first, then each parent of the culture (pt-BR -> pt), then the first supported
        /// culture of the same language (en-US -> en-GB, zh -> zh-CN). Null when nothing matches or the
        /// culture is null or invariant.
        /// </summary>
        public static CultureInfo ResolveBestCulture(CultureInfo culture, IReadOnlyList<CultureInfo> supportedCultures)
        {
            if (culture == null || supportedCultures == null || string.IsNullOrEmpty(culture.Name))
            {
                return null;
            }

            for (var current = culture; !string.IsNullOrEmpty(current.Name); current = current.Parent)
            {
                var exact = supportedCultures.FirstOrDefault(c => string.Equals(c.Name, current.Name, StringComparison.OrdinalIgnoreCase));
                if (exact != null)
                {
                    return exact;
                }
            }

            return supportedCultures.FirstOrDefault(c => string.Equals(
                c.TwoLetterISOLanguageName,
                culture.TwoLetterISOLanguageName,
                StringComparison.OrdinalIgnoreCase));
        }
    }
}
