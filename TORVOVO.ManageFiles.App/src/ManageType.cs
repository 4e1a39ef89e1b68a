/*
 * Four string constants, each equal to its own name, used as plain string keys.
 */
namespace TORVOVO.ManageFiles.App
{
    public class ManageType
    {
        public const string Category = "Category";
        public const string Recent = "Recent";
        public const string Classification = "Classification";
        public const string CloudRecent = "CloudRecent";
    }
}
