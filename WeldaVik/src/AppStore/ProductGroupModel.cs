using System.Collections.ObjectModel;

namespace TORVOVO.Shell
{
    /// <summary>A titled group of products on the App Store page (a category, the bundles, the layout packs).</summary>
    public class ProductGroupModel
    {
        public string GroupName { get; set; }

        public string CategoryId { get; set; }

        public bool GroupNameDescriptionVisible { get; set; }

        public string GroupNameDescription { get; set; }

        public ObservableCollection<AppStoreItemViewModel> Products { get; } = new ObservableCollection<AppStoreItemViewModel>();
    }
}
