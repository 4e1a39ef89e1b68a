//------------------------------------------------------------------------------
// Strongly typed access to Resources.resx (the strings of PrintEngine.UI.Common).
//------------------------------------------------------------------------------

namespace PrintEngine.UI.Common.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("PrintEngine.UI.Common.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string ApplicationTitle => ResourceManager.GetString("ApplicationTitle", resourceCulture);

        internal static string DataImportTitle => ResourceManager.GetString("DataImportTitle", resourceCulture);

        internal static string DataImport_SaveConfirmation => ResourceManager.GetString("DataImport_SaveConfirmation", resourceCulture);
    }
}
