/*
 * Gathers seven public string constants, each equal to its own field name; the class holds no
 * other members or state.
 */
namespace TORVOVO.Common.Components.Open
{
    public class OpenType
    {
        public const string Category = "Category";
        public const string Recent = "Recent";
        public const string Browse = "Browse";
        public const string Import = "Import";
        public const string Labelmark = "Labelmark";
        public const string Classification = "Classification";
        
        public const string CloudRecent = "CloudRecent"; 
    }
}
