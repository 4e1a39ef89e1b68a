using System;
using System.Globalization;

namespace PrintEngine.UDF
{
    /// <summary>
    /// Extension class for custom datetime specialized string formatting.
    /// </summary>
    public static class DateTimeExtensions
    {
        /// <summary>
        /// Moves Monday to Wednesday forward three days so the week is judged by its Thursday,
        /// which puts late December and early January dates into the ISO week that holds that
        /// Thursday.
        /// </summary>
        public static string GetISO8601WeekNumber(DateTime dateTime, bool usePadding)
        {
            string retVal;
            var weekCalendar = CultureInfo.InvariantCulture.Calendar;
            var dayOfWeek = weekCalendar.GetDayOfWeek(dateTime);

            // Ref: Thursday=4
            // Ref: https://stackoverflow.com/questions/11154673/get-the-correct-week-number-of-a-given-date

            if (dayOfWeek >= DayOfWeek.Monday && dayOfWeek <= DayOfWeek.Wednesday)
            {
                dateTime = dateTime.AddDays(3);
            }

            // Return the week of our adjusted date
            var weekOfYear = weekCalendar.GetWeekOfYear(dateTime, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);

            if (usePadding)
            {
                // Padding gives two digits, so week 5 becomes "05".
                retVal = weekOfYear.ToString("00");
            }
            else
            {
                retVal = weekOfYear.ToString();
            }

            return retVal;
        }

        public static string[] SyranexSupportedCustomTokens(this DateTime datetime)
        {
            return new []
                {
                    "^MMM",     // Month Jan, Feb, Mar
                    "#d",       // day of week 0-6, Sunday = 0
                    "+d",       // day of week 1-7, Sunday = 1
                    "^ddd",     // day of week SUN, MON, TUE ...
                    "#j",       // Julian day of year 1-365
                    "#jjj",     // Julian day of year 001-365
                    "#w",       // Week of year 0-52
                    "#ww"       // Week of year 00-52
                };
        }

        /// <summary>
        /// Translate custom datetime formats to standard strings.
        /// </summary>
        /// <param name="dateTime">The datetime.</param>
        /// <param name="commandString">The command string.</param>
        /// <returns>Translated string</returns>
        public static string ToCustomString(this DateTime dateTime, string commandString)
        {
            // Unknown tokens come back unchanged, so the result equals the input whenever no case
            // matches.
            var returnString = commandString; // just pass back the command string to preserve malformed user data.

            switch (commandString)
            {
                // Month Jan, Feb, Mar etc
                case "^MMM":
                    // Month and day names follow the current culture before upper-casing.
                    returnString = dateTime.ToString("MMM").ToUpper();
                    break;
                
                // day of week 0-6 (Sunday = 0)
                case "#d":
                    returnString = ((int)dateTime.DayOfWeek).ToString();
                    break;
                // day of week 1-7, (Sunday = 1)
                case "+d":
                    // DayOfWeek numbers Sunday as zero, so adding one gives the 1 to 7 form.
                    returnString = ((int)dateTime.DayOfWeek + 1).ToString();
                    break;
                // day of week SUN, MON, TUE etc.
                case "^ddd":
                    returnString = dateTime.ToString("ddd").ToUpper();
                    break;
                // Julian day of year 1-365
                case "#j":
                    returnString = dateTime.DayOfYear.ToString();
                    break;
                // Julian day of year 001-365
                case "#jjj":
                    returnString = dateTime.DayOfYear.ToString("000");
                    break;

                // Week of year 0-52
                case "#w":
                    returnString = GetISO8601WeekNumber(dateTime, false);
                    break;
                // Week of year 00-52
                case "#ww":
                    returnString = GetISO8601WeekNumber(dateTime, true);
                    break;
            }

            return returnString;
        }
    }
}
