using System;
using log4net;
using TORVOVO.Core.Application;
using TORVOVO.Core.Services;
using PrintEngine.Logging;

namespace TORVOVO.Core
{
    public static class ServiceLocatorExtension
    {
        /// <summary>
        /// Returns null instead of throwing when the service cannot be resolved, so callers must
        /// check for null.
        /// </summary>
        public static IAnalyticsService GetAnalyticsService(this IBWServiceLocator locator)
        {
            try
            {
                var instance = locator.GetInstance<IAnalyticsService>();
                return instance;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The locator is not used; the logger comes straight from log4net keyed by the type.
        /// </summary>
        public static ILog GetLogger<T>(this IBWServiceLocator locator)
        {
            var logger = LogManager.GetLogger(typeof(T));
            return logger;
        }

        public static ILog GetLogger(this IBWServiceLocator locator, Type type)
        {
            var logger = LogManager.GetLogger(type);
            return logger;
        }

        /// <summary>
        /// Returns the decorating wrapper rather than the raw log4net logger.
        /// </summary>
        public static ILogger CreateLogger<T>(this IBWServiceLocator locator)
        {
            var logger = new Log4NetLogger(LogManager.GetLogger(typeof(T)));
            return logger;
        }

        public static ILogger CreateLogger(this IBWServiceLocator locator, Type type)
        {
            var logger = new Log4NetLogger(LogManager.GetLogger(type));
            return logger;
        }

        /// <summary>
        /// Gets user interaction service.
        /// </summary>
        /// <param name="locator">The locator.</param>
        /// <returns>The interaction service</returns>
        public static IUserInteractionService GetUserInteractionService(this IBWServiceLocator locator)
        {
            // Any resolution failure yields null, so callers must handle a missing service.
            try
            {
                var instance = locator.GetInstance<IUserInteractionService>();
                return instance;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
