/*
 * Translates between the Gs1Extensions enumeration and its string names in both directions, with
 * each listed name matching the enum member of the same spelling.
 */
namespace TORVOVO.Common.Components
{
    public static class Gs1ExtensionsConverter
    {
        /// <summary>
        /// Matching is exact and case-sensitive, so a null, empty or unrecognised string such as
        /// "sequence" falls to the default and yields None.
        /// </summary>
        public static Gs1Extensions ConvertStringToGs1Extension(string extension)
        {
            switch (extension)
            {
                case "ExcelImport":
                    return Gs1Extensions.ExcelImport;
                case "Sequence":
                    return Gs1Extensions.Sequence;
                case "DateTime":
                    return Gs1Extensions.DateTime;
                case "CombineFields":
                    return Gs1Extensions.CombineFields;
                case "None":
                    return Gs1Extensions.None;
                default:
                    return Gs1Extensions.None;
            }
        }

        /// <summary>
        /// Any enum value outside the listed members also maps to "None", so the result is always
        /// one of the five known names.
        /// </summary>
        public static string ConvertGs1ExtensionToString(Gs1Extensions extension)
        {
            switch (extension)
            {
                case Gs1Extensions.ExcelImport:
                    return "ExcelImport";
                case Gs1Extensions.Sequence:
                    return "Sequence";
                case Gs1Extensions.DateTime:
                    return "DateTime";
                case Gs1Extensions.CombineFields:
                    return "CombineFields";
                case Gs1Extensions.None:
                    return "None";
                default:
                    return "None";
            }
        }
    }
}
