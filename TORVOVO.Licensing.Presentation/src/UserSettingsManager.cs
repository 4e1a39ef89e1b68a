using TORVOVO.Core.Application;
using System.Configuration;
using System;
using System.Globalization;

namespace TORVOVO.Licensing.Presentation
{
    public class UserSettingsManager : UserSettingsBase
    {
        /// <summary>
        /// Gets and sets the culture name for the application.
        /// </summary>
        public string CultureName
        {
            get { return (string)this.GetByKey("CultureName"); }
            set{ this.SetByKey("CultureName", value); }
        }

        /// <summary>
        /// Gets and sets the culture name for the help.
        /// </summary>
        public string CultureNameForHelp
        {
            get { return (string)this.GetByKey("CultureNameForHelp"); }
            set { this.SetByKey("CultureNameForHelp", value); }
        }

        /// <summary>
        /// Gets and sets the default app to open templates for the application.
        /// </summary>
        public string DefaultAppToOpenTemplates
        {
            get { return (string)this.GetByKey("DefaultAppToOpenTemplates"); }
            set { this.SetByKey("DefaultAppToOpenTemplates", value); }
        }
        
        /// <summary>
        /// Gets and sets the top coordinate for the main window.
        /// </summary>
        public double MainWindowTop
        {
            get
            {
                double top;

                // A missing or unparsable value yields NaN, so callers can tell "never saved" from
                // a real coordinate; the invariant culture keeps "1.5" from being read as 15 under
                // cultures with a comma decimal.
                return double.TryParse((string)this.GetByKey("MainWindowTop"), NumberStyles.Any, CultureInfo.InvariantCulture, out top) ? top : double.NaN;
            }
            // Written with the invariant culture so the getter parses it back under any user
            // culture.
            set { this.SetByKey("MainWindowTop", value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets and sets the left coordinate for the main window.
        /// </summary>
        public double MainWindowLeft
        {
            get
            {
                double left;

                return double.TryParse((string)this.GetByKey("MainWindowLeft"), NumberStyles.Any, CultureInfo.InvariantCulture, out left) ? left : double.NaN;
            }
            set { this.SetByKey("MainWindowLeft", value.ToString(CultureInfo.InvariantCulture)); }
        }
        
        /// <summary>
        /// Gets and sets the width for the main window.
        /// </summary>
        public double MainWindowWidth
        {
            get
            {
                double width;

                return double.TryParse((string)this.GetByKey("MainWindowWidth"), NumberStyles.Any, CultureInfo.InvariantCulture, out width) ? width : double.NaN;
            }
            set { this.SetByKey("MainWindowWidth", value.ToString(CultureInfo.InvariantCulture)); }
        }
        
        /// <summary>
        /// Gets and sets the height for the main window.
        /// </summary>
        public double MainWindowHeight
        {
            get
            {
                double height;

                return double.TryParse((string)this.GetByKey("MainWindowHeight"), NumberStyles.Any, CultureInfo.InvariantCulture, out height) ? height : double.NaN;
            }
            set { this.SetByKey("MainWindowHeight", value.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>
        /// Gets and sets whether or not the main window is maximized.
        /// </summary>
        public string MainWindowState
        {
            get { return (string)this.GetByKey("MainWindowState"); }
            set { this.SetByKey("MainWindowState", value); }
        }

        /// <summary>
        /// Gets and sets whether or not the application should check for update on startup.
        /// </summary>
        public bool CheckForUpdatesOnStartup
        {
            // The cast throws if the stored value is null or not a bool; the constructor default
            // avoids a null here.
            get { return (bool)this.GetByKey("CheckForUpdatesOnStartup"); }
            set { this.SetByKey("CheckForUpdatesOnStartup", value); }
        }

        /// <summary>
        /// Gets and sets the unit of measure, Inch or Metric
        /// </summary>
        public string UnitOfMeasure
        {
            get { return (string)this.GetByKey("UnitOfMeasure"); }
            set { this.SetByKey("UnitOfMeasure", value); }
        }

        /// <summary>
        /// Gets and sets whether or not the welcome window is shown.
        /// </summary>
        public bool IsShowWelcomeWindow
        {
            get { return (bool)this.GetByKey("IsShowWelcomeWindow"); }
            set { this.SetByKey("IsShowWelcomeWindow", value); }
        }

        /// <summary>
        /// Gets and sets whether or not the analytics are enabled.
        /// </summary>
        public bool IsAnalyticsEnabled
        {
            // The same cast as above, with a default always set by the constructor.
            get { return (bool)this.GetByKey("IsAnalyticsEnabled"); }
            set { this.SetByKey("IsAnalyticsEnabled", value); }
        }

        /// <summary>
        /// Gets and sets the locally stored license hide option.
        /// </summary>
        public string SelectedActivationHideOption
        {
            get { return (string)this.GetByKey("SelectedActivationHideOption"); }
            set { this.SetByKey("SelectedActivationHideOption", value); }
        }

        /// <summary>
        /// Every setting gets a default here, which stored values may later replace when
        /// LoadFromStorage runs.
        /// </summary>
        public UserSettingsManager(string appId, string commonDataPath) 
            : base(appId, commonDataPath)
        {
            // Initialize the necessary properties and settings values.
            this.CultureName = ConfigurationManager.AppSettings["DefaultCultureName"];

            // Help defaults to en-US on its own, apart from the configured DefaultCultureName.
            this.CultureNameForHelp = "en-US";

            //DEFAULT SETTING FOR CHECKING UPDATES
            this.CheckForUpdatesOnStartup = true;

            this.DefaultAppToOpenTemplates = ApplicationConstants.PRINTSTATION;

            this.UnitOfMeasure = "Inch";

            //DEFAULT SETTING FOR SHOWING WELCOME WINDOW
            this.IsShowWelcomeWindow = true;

            // A missing or empty DefaultIsAnalyticsEnabled means false; any other text that is not
            // "true" or "false" makes bool.Parse throw FormatException.
            this.IsAnalyticsEnabled = !String.IsNullOrEmpty(ConfigurationManager.AppSettings["DefaultIsAnalyticsEnabled"]) && bool.Parse(ConfigurationManager.AppSettings["DefaultIsAnalyticsEnabled"]);

            // Stored as the enum name text, so readers must parse the string back.
            this.SelectedActivationHideOption = ActivationHideOption.Undefined.ToString();
        }
        
    }
}
