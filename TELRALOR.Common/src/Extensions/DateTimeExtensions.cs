/*
 * Subtracts 543 years from a date when the translation culture is th-TH; otherwise returns it
 * unchanged.
 */
using TELRALOR.Common.Services;
using System;
namespace TELRALOR.Common.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime ToCurrentYear(this DateTime date) =>
            TranslationService.Instance.Culture.Name.Equals("th-TH")
            ? date.AddYears(-543)
            : date;
    }
}
