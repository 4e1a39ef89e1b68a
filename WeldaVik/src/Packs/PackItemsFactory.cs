/*
 * Maps a pack item type string to a new item of the matching class.
 */
using TORVOVO.Shell.Services.Packs;

namespace TORVOVO.Shell.Packs
{
    public static class PackItemsFactory
    {
        public const string ApplicationType = "Application";
        public const string ComponentType = "Component";
        public const string BundleType = "Bundle";
        public const string Extension = "Extension";

        public const string LayoutType = "Layout";

        public static PackItem CreatePackItem(string type)
        {
            PackItem packItem = null;
            // Matching is exact and case-sensitive: "Layout" gives a LayoutPackItem, but "layout",
            // "Extension" and any unknown type return null, so callers must check the result.
            switch (type)
            {
                case ApplicationType:
                    packItem = new ApplicationPackItem();
                    break;
                case ComponentType:
                    packItem = new ComponentPackItem();
                    break;
                case BundleType:
                    packItem = new BundlePackItem();
                    break;
                case LayoutType:
                    packItem = new LayoutPackItem();
                    break;
            }
            return packItem;
        }
    }
}
