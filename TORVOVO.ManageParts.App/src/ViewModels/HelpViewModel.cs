/*
 * Opens the application's compiled HTML help file and records an analytics event when it opens.
 * Show tries the help culture from settings, then the current UI culture, then the fixed en-US
 * file, and ignores any exception from opening or tracking.
 */
using TORVOVO.Common.Components;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.ManageParts.App.Resources;
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Input;

namespace TORVOVO.ManageParts.App.ViewModels
{
    /// <summary>
    /// Provides functionality for handling the Help
    /// </summary>
    public class HelpViewModel : ApplicationViewModel
    {
        private const string HelpPageUsedValue = "true";

        public HelpViewModel() : base(LocalizedResources.AppLeftMenuItem_HelpButton, "btnHelp")
        {
            Command = ApplicationCommands.Help;
        }

        protected ManagePartsApp Current { get; set; }

        public void Show()
        {
            
            try
            {
                // The event is tracked only after this call returns, so a failed open records
                // nothing.
                ChmRunHelper.ViewChmHelp(
                    GetHelpFilePath("Help\\ManagePartsHelp_", "Help\\ManagePartsHelp_en-US.chm", this.ApplicationSettings.HelpCulture.Name), null);

                var analyticsService = BWServiceLocator.Current.GetAnalyticsService();
                analyticsService.TrackEvent("Help opened", HelpPageUsedValue);
            }
            catch (Exception)
            {
                // errors while opening the help are ignored
            }
        }

        protected IAnalyticsService AnalyticsService { get; private set; }

        /// <summary>
        /// Example: with help culture de-DE it checks Help\ManagePartsHelp_de-DE.chm beside the
        /// assembly, then the current UI culture's file; the default path is returned without
        /// checking that it exists.
        /// </summary>
        string GetHelpFilePath(string prefix, string defaultPathFile, string helpCultureName)
        {
            // GetDirectoryName can return null; the empty fallback then leaves the paths relative
            // to the working directory.
            var baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            var path = Path.Combine(baseDir, prefix + $"{helpCultureName}.chm");
            if (File.Exists(path))
                return path;

            var currentCultureName = CultureInfo.CurrentUICulture.Name;
            path = Path.Combine(baseDir, prefix + $"{currentCultureName}.chm");
            if (File.Exists(path))
                return path;

            return Path.Combine(baseDir, defaultPathFile);
        }
    }
}
