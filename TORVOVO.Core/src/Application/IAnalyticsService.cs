using Link360.Common.Common.CenterLib.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORVOVO.Core.Application
{
    /// <summary>
    /// Sends usage events and exceptions to the analytics service.
    /// </summary>
    public interface IAnalyticsService
    {
        /// <summary>
        /// parameters holds extra key/value data; each key must be a non-empty string, as noted for
        /// UserMachineName.
        /// </summary>
        void TrackEvent(string action, string value = null, Dictionary<string, string> parameters = null);

        /// <summary>
        /// fatal marks whether the exception ended the operation or the application.
        /// </summary>
        void TrackException(string description, bool fatal);

        /// <summary>
        /// fatal defaults to false, so a caller that passes no value reports a non-fatal exception.
        /// </summary>
        void TrackExceptionWithInfo(string description, Exception ex, Dictionary<string, string> parameters = null, bool fatal = false);

        /// <summary>
        /// Get the unique clientID from analytics service (perhaps to send payloads to Google Analytics not using this class)
        /// </summary>
        /// <returns>Client ID</returns>
        string GetClientId();

        /// <summary>
        /// Start the superevent (a "container" for multiple related events)
        /// </summary>
        /// <param name="superEventName">Name of super event</param>
        /// <returns>The superevent object</returns>
        IDisposable StartSuperEvent(string superEventName);

        /// <summary>
        /// Overrides this instance's analytics settings for determining if this Analytics Service is enabled.
        /// </summary>
        bool IsAnalyticsEnabled { get; set; }
    }
}
