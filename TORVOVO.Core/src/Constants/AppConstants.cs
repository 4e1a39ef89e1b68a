using TORVOVO.Core.Constants;

namespace TORVOVO.Core.Constants
{
    /// <summary>
    /// The order of these members sets their values: Sequence is 0, Counter is 1 and Scheme is 2.
    /// Reordering them changes any stored or compared values.
    /// </summary>
    public enum AppSubTypeConstants { Sequence, Counter, Scheme }

    /// <summary>
    /// Fixed module names, DLL name and library file and directory names. These values have to
    /// match names found on disk or registered elsewhere.
    /// </summary>
    public static class ComponentConstants
    {
        // Module names
        public const string MonitoringEngine = "MonitoringEngine";
        public const string WebBrowser = "WebBrowser";

        // Web Page Dll names
        public const string WebBrowserControlDll = "WebBrowserControl.dll";

        //Libraries 
        public const string ImageLibrary = "ImageLibrary";
        /// <summary>
        /// A file name only, with no path. The directory it is combined with is chosen by the
        /// caller.
        /// </summary>
        public const string SUPPORTED_PRINTERS_FILE = "SupportedPrinters.xml";
        public const string LAYOUT_LIBRARY_FILE = "LayoutLibrary.xml";
        public const string LAYOUT_LIBRARY_DIRECTORY = "LayoutLibrary";
        public const string RECENT_LAYOUT_LIBRARY_FILE = "RecentLayoutLibrary.xml";
        public const string RECENT_LAYOUT_LIBRARY_DIRECTORY = "RecentLayoutLibrary";
        public const string LAYOUT_TRANSLATIONS_FILE = "LayoutTranslations.xml";
        public const string INSTALLED_LAYOUT_PACKS_FILE = "InstalledLayoutPacksInfo.xml";
    }
}

namespace TORVOVO.Core.Services
{
    /// <summary>
    /// Handler for expections that occur when binding UI elements to View Model properties.
    /// </summary>
    public interface IBindingExceptionHandler
    {
        /// <summary>
        /// Handles an exception that occurs in binding setters/getter on a UI element.
        /// </summary>
        /// <param name="exc">The exception.</param>
        /// <returns>True if exception was handled, False if ignored.</returns>
        bool Handle(System.Exception exc);
    }
}
