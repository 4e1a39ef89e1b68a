/*
 * Adds extension methods to IBWServiceLocator that resolve the analytics and user interaction
 * services, returning null instead of throwing when resolution fails. Other methods hand out
 * loggers straight from log4net's LogManager, either raw as ILog or wrapped in Log4NetLogger as
 * ILogger. The logger methods never use the locator itself.
 */
using System;
using log4net;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using PrintEngine.Logging;

namespace TORVOVO.Core
{
    public static class ServiceLocatorExtension
    {
        public static IAnalyticsService GetAnalyticsService(this IBWServiceLocator locator)
        {
            try
            {
                return locator.GetInstance<IAnalyticsService>();
            }
            catch (Exception)
            {
                // Any resolution error is swallowed, so callers must check the result for null.
                return null;
            }
        }

        public static ILog GetLogger<T>(this IBWServiceLocator locator)
        {
            return LogManager.GetLogger(typeof(T));
        }

        public static ILog GetLogger(this IBWServiceLocator locator, Type type)
        {
            return LogManager.GetLogger(type);
        }

        public static ILogger CreateLogger<T>(this IBWServiceLocator locator)
        {
            // Wrapping in Log4NetLogger adds the caller-location prefix and the blank-message
            // filtering that raw ILog calls lack.
            return new Log4NetLogger(LogManager.GetLogger(typeof(T)));
        }

        public static ILogger CreateLogger(this IBWServiceLocator locator, Type type)
        {
            return new Log4NetLogger(LogManager.GetLogger(type));
        }

        /// <summary>
        /// Gets user interaction service.
        /// </summary>
        /// <param name="locator">The locator.</param>
        /// <returns>The interaction service</returns>
        public static IUserInteractionService GetUserInteractionService(this IBWServiceLocator locator)
        {
            try
            {
                return locator.GetInstance<IUserInteractionService>();
            }
            catch (Exception)
            {
                // As with the analytics service, a failed lookup is turned into null instead of an
                // exception.
                return null;
            }
        }
    }
}
