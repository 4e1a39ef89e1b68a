/*
 * Returns log4net loggers named after type T. The instance overload can return a DummyLogger
 * instead. T is the compile-time type, not the object's runtime type.
 */
using log4net;

namespace TELRALOR.Common.Extensions
{
    public static class LoggingExtensions
    {
        public static ILog GetLogger<T>(this T a, bool useDummyLogger = false)
            => !useDummyLogger ? LogManager.GetLogger(typeof(T)) : new DummyLogger();
        public static ILog GetLogger<T>()
            => LogManager.GetLogger(typeof(T));
    }
}
