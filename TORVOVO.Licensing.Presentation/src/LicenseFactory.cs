/*
 * Builds a LicenseInfo for one application from its loaded licence. Load failures are reported
 * through the shared logger and analytics service instead of being thrown. The command title is
 * formatted from a resource string looked up for the caller's culture.
 */
using System;
using System.Globalization;
using Link360.Common;
using log4net;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Licensing.Presentation.Properties;

namespace TORVOVO.Licensing.Presentation
{
    internal sealed class LicenseFactory
    {
        /// <summary>
        /// Both services are resolved once from the service locator when the class is first used,
        /// so the locator must be set up before then.
        /// </summary>
        private static readonly ILog _logger = BWServiceLocator.Current.GetLogger<LicenseFactory>();
        private static readonly IAnalyticsService _analyticsService = BWServiceLocator.Current.GetAnalyticsService();

        /// <summary>
        /// Returns null for a null application or a licence that cannot be loaded; the failure is
        /// logged and tracked, not thrown.
        /// </summary>
        internal LicenseInfo Create(ApplicationInfo applicationInfo, CultureInfo culture)
        {
            if (applicationInfo == null)
                return null;

            AppLicense appLicense = null;
            
            try
            {
                appLicense = applicationInfo.LoadApplicationLicense();
            }
            catch (Exception ex)
            {
                var message = $"Error occurred while loading application license file for {applicationInfo.Title}";
                _logger.Error(message, ex);
                // Track exception for debug purposes(log. analytics).
                _analyticsService.TrackExceptionWithInfo(message, ex);
                return null;
            }
            // A load that returns no licence without throwing also yields null, but is neither
            // logged nor tracked.
            if (appLicense == null) return null;

            return new LicenseInfo
            {
                ApplicationId = applicationInfo.Id,
                ApplicationTitle = applicationInfo.Title,
                IsFreeApp = appLicense.IsFreeEntry(),
                IsActive = !appLicense.IsFreeEntry() && appLicense.IsActivated(),
                TransferLicenseCommandTitle =
                    string.Format(Resources.ResourceManager.GetString("LicenseDialog_Title", culture), applicationInfo.Title)
            };
        }
    }
}
