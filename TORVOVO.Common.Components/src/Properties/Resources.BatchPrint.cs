// Written for the build: the strings of this assembly that the batch print job reads and no
// file of this part declares (colour mismatch and two-sided warnings); the texts are in Resources.resx.
namespace TORVOVO.Common.Components.Properties
{
    public partial class Resources
    {
        public static string ColorMismatchWarningMultiple_Message => ResourceManager.GetString("ColorMismatchWarningMultiple_Message", resourceCulture);

        public static string ColorMismatchWarning_Title => ResourceManager.GetString("ColorMismatchWarning_Title", resourceCulture);

        public static string ContinuePrintButtonText => ResourceManager.GetString("ContinuePrintButtonText", resourceCulture);

        public static string TwoSidedPrintModeMismatchWarning => ResourceManager.GetString("TwoSidedPrintModeMismatchWarning", resourceCulture);
    }
}
