/*
 * Holds one print job's name, page count, queue position, status text and timestamp, with flags
 * derived from the status. A null status becomes empty, so the Equals calls in the flags cannot
 * throw. Time starts as the construction time, and ParseTime can replace it from a time string.
 */
using System;

namespace PrintEngine.PrinterServices.PICL.PiclPrinter
{
    public class PiclJobData
    {
        #region Accessors

        public string Name { get; set; }
        public int PageCount { get; set; }
        public string Status
        {
            get
            {
                return _status;
            }

            set
            {
                _status = value ?? string.Empty;
            }
        }
        public DateTime Time { get; private set; } = DateTime.Now;
        public int QueuePosition { get; set; }
        public bool IsComplete
        {
            get
            {
                // This is an exact, case-sensitive match, so any other text, including empty,
                // gives false.
                return Status.Equals("Print Complete");
            }
        }
        public bool IsPrinting
        {
            get
            {
                return Status.Equals("Printing");
            }
        }
        public bool IsStreaming
        {
            get
            {
                return Status.Equals("Streaming");
            }
        }

        #endregion

        // Incoming time string structure: "YYYYMMDDHHMMSS"
        public void ParseTime(string time)
        {
            // Strings shorter than 14 characters leave Time unchanged, and characters past the
            // fourteenth are ignored.
            if (time.Length >= 14)
            {
                // Each field that fails to parse takes the matching part of the current time; a
                // month field of "xx", for example, takes the current month while the other fields
                // still come from the string.
                int year = ParseTimeSubstring(time.Substring(0, 4), DateTime.Now.Year);
                int month = ParseTimeSubstring(time.Substring(4, 2), DateTime.Now.Month);
                int day = ParseTimeSubstring(time.Substring(6, 2), DateTime.Now.Day);
                int hour = ParseTimeSubstring(time.Substring(8, 2), DateTime.Now.Hour);
                int minute = ParseTimeSubstring(time.Substring(10, 2), DateTime.Now.Minute);
                int second = ParseTimeSubstring(time.Substring(12, 2), DateTime.Now.Second);

                // Values are passed on as parsed; an out-of-range one such as month 13 makes this
                // constructor throw ArgumentOutOfRangeException.
                Time = new DateTime(year, month, day, hour, minute, second);
            }
        }

        private int ParseTimeSubstring(string substring, int defaultResult)
        {
            int result;
            if (!int.TryParse(substring, out result))
            {
                result = defaultResult;
            }
            return result;
        }

        string _status = string.Empty;
    }
}
