namespace TORVOVO.Shell
{
    /// <summary>
    /// Names of keys and hosts used by shell services.
    /// </summary>
    public static class ServicesContractConstants
    {
        /// <summary>
        /// Google Analytics tracking id environment variable
        /// </summary>
        public const string GoogleAnalyticsTrackingID = @"GoogleAnalyticsTrackingID";

        /// <summary>
        /// Name of the environment variable for the measurement id, next to the tracking id above.
        /// </summary>
        public const string GoogleAnalyticsMeasurementID = @"GoogleAnalyticsMeasurementID";

        /// <summary>
        /// ShellSettings IsAnalyticsEnabled env variables to tell Backend if Analytics is Enabled/Disabled
        /// </summary>
        public const string IsAnalyticsEnabled = @"IsAnalyticsEnabled";

        /// <summary>
        /// Culture to use in Help Page urls
        /// </summary>
        public const string CurrentCultureForHelp = @"CurrentCultureForHelp";
      
        /// <summary>
        /// Gets the corporate id site host address.
        /// </summary>
        public const string SyranexCorpIdSite = @"www.vendor-id.example";

        /// <summary>
        /// Gets the app store API host address.
        /// </summary>
        public const string SyranexIdAppStore = @"store-api.vendor-id.example";
        public const string WeldaVikIdSite = @"portal.vendor-id.example";
    }
}
