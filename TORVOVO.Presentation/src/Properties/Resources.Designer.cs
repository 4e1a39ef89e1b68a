//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx (the strings of TORVOVO.Presentation).
//------------------------------------------------------------------------------

namespace TORVOVO.Presentation.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("TORVOVO.Presentation.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string Common_ErrorMessages_FileNotFound => ResourceManager.GetString("Common_ErrorMessages_FileNotFound", resourceCulture);

        public static string InAppTips_GotIt => ResourceManager.GetString("InAppTips_GotIt", resourceCulture);

        public static string LicenseId => ResourceManager.GetString("LicenseId", resourceCulture);

        public static string LicenseIdPaid => ResourceManager.GetString("LicenseIdPaid", resourceCulture);

        public static string OpenSourcePartners => ResourceManager.GetString("OpenSourcePartners", resourceCulture);

        public static string PrinterComboBoxGroup_NoPrinter => ResourceManager.GetString("PrinterComboBoxGroup_NoPrinter", resourceCulture);

        public static string PrinterComboBoxGroup_OtherSyranexPrinters => ResourceManager.GetString("PrinterComboBoxGroup_OtherSyranexPrinters", resourceCulture);

        public static string PrinterComboBoxGroup_PrintersFound => ResourceManager.GetString("PrinterComboBoxGroup_PrintersFound", resourceCulture);

        public static string ReleaseDate => ResourceManager.GetString("ReleaseDate", resourceCulture);

        public static string UnhandledException_Continue => ResourceManager.GetString("UnhandledException_Continue", resourceCulture);

        public static string UnhandledException_UnknownEventTitle => ResourceManager.GetString("UnhandledException_UnknownEventTitle", resourceCulture);

        public static string UnhandledException_ViewLogFiles => ResourceManager.GetString("UnhandledException_ViewLogFiles", resourceCulture);

        public static string UpdatesNeeded_AppDescription_Offline => ResourceManager.GetString("UpdatesNeeded_AppDescription_Offline", resourceCulture);

        public static string UpdatesNeeded_AppDescription_Online => ResourceManager.GetString("UpdatesNeeded_AppDescription_Online", resourceCulture);

        public static string UpdatesNeeded_ExtensionDescription_Offline => ResourceManager.GetString("UpdatesNeeded_ExtensionDescription_Offline", resourceCulture);

        public static string UpdatesNeeded_ExtensionDescription_Online => ResourceManager.GetString("UpdatesNeeded_ExtensionDescription_Online", resourceCulture);

        public static string Version => ResourceManager.GetString("Version", resourceCulture);
    }
}
