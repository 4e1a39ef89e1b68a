/*
 * Typed settings for the shell, each read and written by key through GetByKey and SetByKey from
 * UserSettingsBase. Strings and bools are cast straight from the stored object. Window coordinates
 * are stored as invariant-culture strings and parsed back, giving NaN when absent or unparseable.
 * The constructor writes a default for every property except the window geometry and state.
 * ProductEnvironment constructs it with "Shell" and the common data path, then calls
 * LoadFromStorage.
 */
using TORVOVO.Core.Application;
using TORVOVO.Licensing;
using System.Configuration;
using System.Globalization;

namespace TORVOVO.Shell
{
    public class UserSettingsManager : UserSettingsBase
    {
        public string CultureName
        {
            // A plain reference cast: a stored null comes back as null, and a non-string value
            // throws InvalidCastException.
            get { return (string)GetByKey(nameof(CultureName)); }
            set { SetByKey(nameof(CultureName), value); }
        }

        /// <summary> Key to use for relating windows help file directories. </summary>
        public string CultureNameForHelp
        {
            get { return (string)GetByKey(nameof(CultureNameForHelp)); }
            set { SetByKey(nameof(CultureNameForHelp), value); }
        }

        public double MainWindowTop
        {
            get
            {
                // TryParse returns false on a null or non-numeric value, so a missing key yields
                // NaN rather than an exception.
                if (!double.TryParse((string)GetByKey(nameof(MainWindowTop)),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
                {
                    return double.NaN;
                }

                return result;
            }
            // Writing with the invariant culture matches the getter's parse, so 1280.5 is stored
            // as "1280.5" under any user locale, and NaN round-trips as "NaN".
            set { SetByKey(nameof(MainWindowTop), value.ToString(CultureInfo.InvariantCulture)); }
        }

        public double MainWindowLeft
        {
            get
            {
                if (!double.TryParse((string)GetByKey(nameof(MainWindowLeft)),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
                {
                    return double.NaN;
                }

                return result;
            }
            set { SetByKey(nameof(MainWindowLeft), value.ToString(CultureInfo.InvariantCulture)); }
        }

        public double MainWindowWidth
        {
            get
            {
                // Same parse-or-NaN rule as MainWindowTop, so callers must test with double.IsNaN
                // before using the width.
                if (!double.TryParse((string)GetByKey(nameof(MainWindowWidth)),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
                {
                    return double.NaN;
                }

                return result;
            }
            set { SetByKey(nameof(MainWindowWidth), value.ToString(CultureInfo.InvariantCulture)); }
        }

        public double MainWindowHeight
        {
            get
            {
                if (!double.TryParse((string)GetByKey(nameof(MainWindowHeight)),
                    NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
                {
                    return double.NaN;
                }

                return result;
            }
            set { SetByKey(nameof(MainWindowHeight), value.ToString(CultureInfo.InvariantCulture)); }
        }

        public string MainWindowState
        {
            get { return (string)GetByKey(nameof(MainWindowState)); }
            set { SetByKey(nameof(MainWindowState), value); }
        }

        public bool CheckForUpdatesOnStartup
        {
            // An unboxing cast: a stored null or non-bool value throws instead of reading as
            // false.
            get { return (bool)GetByKey(nameof(CheckForUpdatesOnStartup)); }
            set { SetByKey(nameof(CheckForUpdatesOnStartup), value); }
        }

        public string UnitOfMeasure
        {
            get { return (string)GetByKey(nameof(UnitOfMeasure)); }
            set { SetByKey(nameof(UnitOfMeasure), value); }
        }

        public string DefaultAppToOpenTemplates
        {
            get { return (string)GetByKey(nameof(DefaultAppToOpenTemplates)); }
            set { SetByKey(nameof(DefaultAppToOpenTemplates), value); }
        }

        public bool IsShowWelcomeWindow
        {
            get { return (bool)GetByKey(nameof(IsShowWelcomeWindow)); }
            set { SetByKey(nameof(IsShowWelcomeWindow), value); }
        }

        public bool IsAnalyticsEnabled
        {
            get { return (bool)GetByKey(nameof(IsAnalyticsEnabled)); }
            set { SetByKey(nameof(IsAnalyticsEnabled), value); }
        }

        /// <summary>
        /// Allows personally Identifing info (PII) to be sent with event analytics.
        /// Default false.
        /// </summary>
        public bool IsPersonallyIdentifyingInfoEnabled
        {
            // Stored under the key "IsPIIEnabled", not the property name, so getter, setter and
            // any stored data must all use that exact key.
            get { return (bool)GetByKey("IsPIIEnabled"); }
            set { SetByKey("IsPIIEnabled", value); }
        }

        /// <summary>
        /// The activation hide option selected by the user.
        /// </summary>
        public string SelectedActivationHideOption
        {
            get { return (string)GetByKey("SelectedActivationHideOption"); }
            set { SetByKey("SelectedActivationHideOption", value); }
        }

        /// <summary>
        /// The base constructor runs first with appId and commonDataPath, then each default below
        /// is written through SetByKey.
        /// </summary>
        public UserSettingsManager(string appId, string commonDataPath) : base(appId, commonDataPath)
        {
            // ConfigurationManager.AppSettings returns null for a missing key, so CultureName can
            // start out null.
            CultureName = ConfigurationManager.AppSettings["DefaultCultureName"];
            // ProductEnvironment passes this value to CultureInfo.GetCultureInfo, so it must be a
            // valid culture name.
            CultureNameForHelp = "en-US";
            CheckForUpdatesOnStartup = true;
            UnitOfMeasure = "Inch";
            DefaultAppToOpenTemplates = ApplicationConstants.PRINTSTATION;
            IsShowWelcomeWindow = true;
            // An empty or missing config value short-circuits to false. Any other value must parse
            // as "true" or "false", or bool.Parse throws FormatException.
            IsAnalyticsEnabled = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["DefaultIsAnalyticsEnabled"]) &&
                bool.Parse(ConfigurationManager.AppSettings["DefaultIsAnalyticsEnabled"]);
            IsPersonallyIdentifyingInfoEnabled = !string.IsNullOrEmpty(ConfigurationManager.AppSettings["DefaultIsPIIEnabled"]) &&
                bool.Parse(ConfigurationManager.AppSettings["DefaultIsPIIEnabled"]);
            // The enum is stored by its name, "None", as a string.
            SelectedActivationHideOption = ActivationHideOption.None.ToString();
        }
    }
}
