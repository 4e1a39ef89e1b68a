using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using AppStoreServiceDtos;
using TORVOVO.Core;
using TORVOVO.Shell.AppStore;

namespace TORVOVO.Shell
{
    /// <summary>
    /// One product of the App Store page (an application, a bundle or a layout pack). Its state
    /// comes from AppStoreManager's lists: installed unless still available for download, and in
    /// need of an update when listed so.
    /// </summary>
    public abstract class AppStoreItemViewModel : INotifyPropertyChanged
    {
        protected AppStoreItemViewModel(IPackageDto package, string titleString, string version, string syranexIdSku)
        {
            SyranexIdSKU = syranexIdSku;
            Package = package;
            TitleString = titleString;
            Version = version;
            RefreshStatus();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IPackageDto Package { get; }

        public string PackageId => Package.PackageId;

        public string TitleString { get; }

        public string Version { get; protected set; }

        /// <summary>The product's SKU in the Syranex ID shop, used to fill the cart.</summary>
        public string SyranexIdSKU { get; }

        public bool IsInstalled { get; private set; }

        public bool IsNeedUpdate { get; private set; }

        public static AppStoreItemViewModel Create(ProductDto product) => new ApplicationViewModel(product);

        public static AppStoreItemViewModel Create(BundleDto bundle) => new BundleViewModel(bundle);

        public static AppStoreItemViewModel Create(LayoutPackDto layoutPack) => new LayoutViewModel(layoutPack);

        /// <summary>Reads the installed and update state again, after an install or an update.</summary>
        public void RefreshStatus()
        {
            var appStoreManager = BWServiceLocator.Current?.GetInstance<AppStoreManager>();
            if (appStoreManager == null)
            {
                return;
            }

            IsInstalled = !IsAvailableForDownload(appStoreManager);
            IsNeedUpdate = IsInstalled && NeedsUpdate(appStoreManager);
            OnPropertyChanged(nameof(IsInstalled));
            OnPropertyChanged(nameof(IsNeedUpdate));
            OnPropertyChanged(nameof(Version));
        }

        protected abstract bool IsAvailableForDownload(AppStoreManager appStoreManager);

        protected abstract bool NeedsUpdate(AppStoreManager appStoreManager);

        protected static bool Contains<T>(ObservableCollection<T> packages, string packageId) where T : IPackageDto
        {
            return packages.Any(p => p.PackageId == packageId);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public class ApplicationViewModel : AppStoreItemViewModel
    {
        public ApplicationViewModel(ProductDto product)
            : base(product, product.TitleString ?? product.Name, product.Version, product.SyranexIdSKU)
        {
        }

        public string ApplicationId => PackageId;

        protected override bool IsAvailableForDownload(AppStoreManager appStoreManager) =>
            Contains(appStoreManager.GetAppsAvailableForDownload(true), PackageId);

        protected override bool NeedsUpdate(AppStoreManager appStoreManager) =>
            Contains(appStoreManager.GetAppsThatNeedUpdating(), PackageId);
    }

    public class BundleViewModel : AppStoreItemViewModel
    {
        public BundleViewModel(BundleDto bundle)
            : base(bundle, bundle.TitleString, bundle.Version, bundle.SyranexIdSKU)
        {
        }

        public string BundleId => PackageId;

        protected override bool IsAvailableForDownload(AppStoreManager appStoreManager) =>
            Contains(appStoreManager.GetBundlesAvailableForDownload(), PackageId);

        protected override bool NeedsUpdate(AppStoreManager appStoreManager) =>
            Contains(appStoreManager.GetBundlesThatNeedUpdating(), PackageId);
    }

    public class LayoutViewModel : AppStoreItemViewModel
    {
        public LayoutViewModel(LayoutPackDto layoutPack)
            : base(layoutPack, layoutPack.DisplayName, layoutPack.Version, null)
        {
        }

        protected override bool IsAvailableForDownload(AppStoreManager appStoreManager) =>
            Contains(appStoreManager.GetLayoutsAvailableForDownload(true), PackageId);

        protected override bool NeedsUpdate(AppStoreManager appStoreManager) =>
            Contains(appStoreManager.GetLayoutPacksThatNeedUpdating(), PackageId);
    }
}
