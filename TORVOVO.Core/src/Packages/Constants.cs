/*
 * Shared package defaults: the fallback language code and the package file extension.
 */
namespace TORVOVO.Core.Packages
{
    public static class Constants
    {
        public static readonly string DefaultLanguageCode = "en-US";

        public static readonly string PackageExtension = ".bwpack";
    }
}
