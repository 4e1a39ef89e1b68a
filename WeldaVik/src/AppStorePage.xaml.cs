/*
 * Code-behind for a store page that lists product bundles, categorized apps, premium apps and
 * layout packs, opens a details panel under the selected tile, and runs install, update and
 * shopping-cart actions. When the page first becomes visible, OnVisibleChanged calls InitControl,
 * which passes the installed items from PackManager to AppStoreManager and then rebuilds the four
 * collections; the tab click handlers only swap which collection the item controls show. Checking
 * a tile runs OnCheckedStateChanged, which tracks the tile in _selectedToggleBtn, sets
 * SelectedProduct and positions the panel, and the install, update and cart handlers all act on
 * SelectedProduct. Cart dialog events are marshalled back through Dispatcher.Invoke before they
 * touch the cart list or the badge.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using AppStoreServiceDtos;
using log4net;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.Core.Layouts;
using TORVOVO.Presentation;
using TORVOVO.Shell.AppStore;
using log4net;
using TORVOVO.Common;
using TORVOVO.Core;
using TORVOVO.Presentation;
using TORVOVO.Presentation.Base.Wpf;
using TORVOVO.Shell.AppStore;
using TORVOVO.Shell.Helpers;
using TORVOVO.Shell.Packs;
using TORVOVO.Shell.Properties;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Markup;

#nullable disable
namespace TORVOVO.Shell
{
    /// <summary>
    /// Interaction logic for AppStorePage.xaml.
    /// </summary>
    public partial class AppStorePage : UserControl
    {
        /// <summary>
        /// Package ids that GetBundleOrdinal puts first and second in the bundle list; every other
        /// bundle sorts after them.
        /// </summary>
        public const string DPE = "DesignAndPrintEssentialsSuite";
        public const string DPP = "DesignAndPrintProSuite";
        /// <summary>
        /// A category whose CategoryId equals this value is sorted first and goes into PremiumApps
        /// instead of Groups.
        /// </summary>
        public const string PREMIUM_APPS_CATEGORYID = "Premium Apps";

        /// <summary>
        /// Holds the view model of the checked tile, or null when none is checked; install, update
        /// and add-to-cart all read it.
        /// </summary>
        public static readonly DependencyProperty SelectedProductProperty =
                        DependencyProperty.Register("SelectedProduct",
                                                    typeof(AppStoreItemViewModel),
                                                    typeof(AppStorePage));

        /// <summary>
        /// Set true once all three lookups in InitControl succeed, and false if any of them throws.
        /// </summary>
        public static readonly DependencyProperty IsAppStoreAvailableProperty =
                        DependencyProperty.Register("IsAppStoreAvailable",
                                                    typeof(bool),
                                                    typeof(AppStorePage));

        /// <summary>
        /// Computed once in the constructor and never changed afterwards.
        /// </summary>
        public static readonly DependencyProperty IsUSRegionProperty =
                        DependencyProperty.Register("IsUSRegion",
                                                    typeof(bool),
                                                    typeof(AppStorePage));

        /// <summary>
        /// Static, so one instance of each command is shared by every element that refers to it.
        /// </summary>
        public static readonly RoutedCommand CloseDetailsControlCommand = new RoutedCommand();
        public static readonly RoutedCommand InstallCommand = new RoutedCommand();
        public static readonly RoutedCommand UpdateCommand = new RoutedCommand();
        public static readonly RoutedCommand AddToCartAndInstallCommand = new RoutedCommand();
        private static readonly ILog Log = ServiceLocatorExtension.GetLogger<AppStorePage>(BWServiceLocator.Current);
        /// <summary>
        /// Raised only while UnselectButton unchecks the previous tile, so OnCheckedStateChanged
        /// ignores that Unchecked event and keeps _selectedToggleBtn pointing at the new tile.
        /// </summary>
        private bool _isUnchekingAllBtns = false;
        /// <summary>
        /// The tile whose checked state last changed; it can be unchecked, so code reads IsChecked
        /// before treating it as open.
        /// </summary>
        private ToggleButton _selectedToggleBtn;

        private PackManager _packManager;
        private AppStoreManager _appStoreManager;
        private IAnalyticsService _analyticService;
        private MessageService _messageService;
        /// <summary>
        /// Set only between opening the cart and its close event, which releases it and
        /// unsubscribes its handlers.
        /// </summary>
        private SyranexIdCartWebViewDialog _shoppingCartWindow;

        // Used to determine if this is the first time the page is displayed and InitControl should be called.
        private bool _wasHidden = false;

        /// <summary>
        /// Holds at most one entry per PackageId; it is emptied when the cart dialog closes.
        /// </summary>
        private readonly List<AppStoreItemViewModel> _itemsInCart = new List<AppStoreItemViewModel>();

        public MainWindow MainForm { get; set; }

        public ObservableCollection<ProductGroupModel> Bundles { get; private set; }

        public ObservableCollection<ProductGroupModel> Groups { get; private set; }

        public ObservableCollection<ProductGroupModel> PremiumApps { get; private set; }
        public ObservableCollection<ProductGroupModel> Layouts { get; private set; }

        public AppStoreItemViewModel SelectedProduct
        {
            get { return (AppStoreItemViewModel)GetValue(SelectedProductProperty); }
            private set { SetValue(SelectedProductProperty, value); }
        }

        public bool IsAppStoreAvailable
        {
            get { return (bool)GetValue(IsAppStoreAvailableProperty); }
            private set { SetValue(IsAppStoreAvailableProperty, value); }
        }

        public bool IsUSRegion
        {
            get => (bool)GetValue(IsUSRegionProperty);
            private set => SetValue(IsUSRegionProperty, value);
        }

        /// <summary>
        /// The collections start empty and are filled by InitControl on first display; the Suites
        /// tab is checked to match Bundles being the initial ItemsSource.
        /// </summary>
        public AppStorePage()
        {
            InitializeComponent();
            IsUSRegion = WinLocationHelper.IsUSRegion();

            Bundles = [];
            Groups = [];
            PremiumApps = [];
            Layouts = [];
            BundlesOrAppsItemControl.ItemsSource = Bundles;
            tabSuites.IsChecked = true;

            // Services are resolved only at run time, so the designer can build the control
            // without a service locator.
            if (!WpfDesigner.IsDesignMode)
            {
                _packManager = BWServiceLocator.Current.GetInstance<PackManager>();
                _appStoreManager = BWServiceLocator.Current.GetInstance<AppStoreManager>();
                _analyticService = BWServiceLocator.Current.GetAnalyticsService();
                _messageService = BWServiceLocator.Current.GetInstance<MessageService>();
                shoppingCartCntrl.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Sorts products with the key 0 for the premium category and 1 for all others, then by
        /// category Name, then Id, and groups by Id; GroupBy keeps first-appearance order, so
        /// categories "Tools", "Premium Apps" and "Barcodes" come out as Premium Apps, Barcodes,
        /// Tools. The return value is the same Groups instance that gets filled.
        /// </summary>
        private ObservableCollection<ProductGroupModel> InitGroups()
        {
            Groups.Clear();
            PremiumApps.Clear();
            var allProducts = _appStoreManager.GetAllAppsFromAppStore();
            var grouped = allProducts.Where(x => x.ProductMetadata.Category != null)
                .OrderBy(x => !x.ProductMetadata.Category.CategoryId.Equals(PREMIUM_APPS_CATEGORYID) ? 1 : 0)
                .ThenBy(x => x.ProductMetadata.Category.Name)
                .ThenBy(x => x.ProductMetadata.Category.Id)
                .GroupBy(x => x.ProductMetadata.Category.Id);

            foreach (var group in grouped)
            {
                // Name and CategoryId come from the first product, so the group is labelled by its
                // first member's category.
                var prodGroup =
                    new ProductGroupModel
                    {
                        GroupName = group.First().ProductMetadata.Category.Name,
                        CategoryId = group.First().ProductMetadata.Category.CategoryId,
                        GroupNameDescriptionVisible = false
                    };

                foreach (var product in group)
                {
                    prodGroup.Products.Add(AppStoreItemViewModel.Create(product));
                }

                // Routing checks CategoryId, while grouping uses Category.Id, so the premium test
                // depends on the first product of each group.
                if (prodGroup.CategoryId.Equals(PREMIUM_APPS_CATEGORYID))
                {
                    PremiumApps.Add(prodGroup);
                }
                else
                {
                    Groups.Add(prodGroup);
                }
            }

            // If not listed under a category, add it to its own group
            foreach (var product in allProducts.Where(x => x.ProductMetadata.Category == null))
            {
                var prodGroup = new ProductGroupModel();

                prodGroup.Products.Add(AppStoreItemViewModel.Create(product));

                Groups.Add(prodGroup);
            }

            return Groups;
        }

        /// <summary>
        /// Example: DPE gives 1, DPP gives 2, any other id gives int.MaxValue, so the other bundles
        /// tie and are then ordered by PackageId.
        /// </summary>
        private int GetBundleOrdinal(BundleDto bundle)
        {
            return bundle.PackageId switch
            {
                DPE => 1,
                DPP => 2,
                _ => int.MaxValue
            };
        }

        /// <summary>
        /// Builds at most one group that holds every bundle; when the store returns none, Bundles
        /// stays empty and the Suites tab shows nothing.
        /// </summary>
        private ObservableCollection<ProductGroupModel> InitBundles()
        {
            Bundles.Clear();
            var allBundles = new ObservableCollection<BundleDto>(_appStoreManager.GetAllBundlesFromAppStore().OrderBy(GetBundleOrdinal)
                .ThenBy(b => b.PackageId));
            if (allBundles.Count > 0)
            {
                var prodGroup = new ProductGroupModel
                {
                    GroupName = Properties.Resources.AppStorePage_ApplicationBundles_GroupHeader,
                    GroupNameDescriptionVisible = false
                };

                foreach (var product in allBundles)
                {
                    prodGroup.Products.Add(AppStoreItemViewModel.Create(product));
                }
                Bundles.Add(prodGroup);
            }

            return Bundles;
        }

        /// <summary>
        /// Builds at most one group, with a visible description under its header; with no layouts,
        /// Layouts is left empty.
        /// </summary>
        private ObservableCollection<ProductGroupModel> InitLayouts()
        {
            Layouts.Clear();
            var allProducts = _appStoreManager.GetAllLayoutsFromAppStore();
            if (allProducts.Count > 0)
            {
                var prodGroup = new ProductGroupModel
                                          {
                                              GroupName = Properties.Resources.AppStorePage_LabelLayouts_GroupHeader,
                                              GroupNameDescriptionVisible = true,
                                              GroupNameDescription = Properties.Resources.AppStorePage_LabelLayouts_GroupHeader_Description
                };

                foreach (var product in allProducts)
                {
                    prodGroup.Products.Add(AppStoreItemViewModel.Create(product));
                }

                Layouts.Add(prodGroup);
            }

            return Layouts;
        }

        /// <summary>
        /// Runs on every show and hide; in the designer it does nothing, because the services are
        /// not resolved there.
        /// </summary>
        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                // Reloads the store unless the last hide set _wasHidden, so the data is fetched
                // again only after hides that left the app screen active.
                if (!_wasHidden)
                {
                    InitControl();
                }

                // Subscribed on show and removed on hide, so the Home button handler is attached
                // only while the page is visible and never twice.
                MainForm.btnHome.Click += NavigateHome;

                _wasHidden = false;
                // The view name follows the checked tab, with Layouts as the fallback, and matches
                // the names used by the tab click handlers.
                string viewName = tabSuites.IsChecked.GetValueOrDefault() ? "SuitesView" : tabApps.IsChecked.GetValueOrDefault() ? "AppsView" : "LayoutsView";
                _analyticService.TrackEvent("Navigated To", GetType().FullName + "." + viewName);
            }
            else
            {
                MainForm.btnHome.Click -= NavigateHome;
                // If the main window is on the app screen when the page hides, this stays false
                // and the next show reloads the store.
                _wasHidden = !MainForm.IsAppScreen;
                _analyticService.TrackEvent("Navigated To", MainForm.GetType().FullName);
            }
        }

        /// <summary>
        /// Closes any open details panel before the main window switches back to the app screen.
        /// </summary>
        private void NavigateHome(object sender, RoutedEventArgs e)
        {
            UnselectCurrentButton();
            MainForm.IsAppScreen = true;
        }

        /// <summary>
        /// Shows a wait cursor while store data is fetched, and restores it both on the failure
        /// path and after the collections are rebuilt.
        /// </summary>
        private void InitControl()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                // The installed layout list is emptied before reloading from the file, so the load
                // starts from an empty list.
                if (File.Exists(_packManager.InstalledLayoutPackFilePath))
                {
                    _packManager.InstalledLayoutPacks = [];
                    _packManager.LoadFromInstalledLayoutPacksInfoXml();
                }

                // The manager receives the installed apps, bundles and layouts before the Init
                // methods read its lists.
                _appStoreManager.GetAppInformation(_packManager.GetInstalledApplications());
                _appStoreManager.GetBundleInformationFromAppStore(_packManager.GetInstalledBundles());
                _appStoreManager.GetLayoutInformation(_packManager.GetInstalledLayouts());
                IsAppStoreAvailable = true;
            }
            catch (Exception e)
            {
                IsAppStoreAvailable = false;
                Mouse.OverrideCursor = null;
                Log.Error(e.Message);
                _analyticService.TrackExceptionWithInfo(e.Message, e);
                return;
            }

            InitBundles();
            InitGroups();
            InitLayouts();

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Handles both checking and unchecking a tile; the previous tile is captured first,
        /// because _selectedToggleBtn is overwritten before the old tile is collapsed.
        /// </summary>
        private void OnCheckedStateChanged(object sender, RoutedEventArgs e)
        {
            if (_isUnchekingAllBtns)
            {
                return;
            }

            var prevSelectedButton = _selectedToggleBtn;
            ProductDetails.ResetControl();
            _selectedToggleBtn = sender as ToggleButton;
            SelectedProduct = _selectedToggleBtn.IsChecked.Value ? (AppStoreItemViewModel)_selectedToggleBtn.DataContext : null;

            if (_selectedToggleBtn.IsChecked.Value)
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Collapsing the previous tile shrinks the layout above or around the new one; the
                // returned height difference corrects the scroll target below.
                int bundleOffset = UnselectButton(prevSelectedButton);
                PositionProductDetailsPanel(bundleOffset);
                ProductDetails.InitializeWithViewModel((AppStoreItemViewModel)_selectedToggleBtn.DataContext);
                ShowProductDetailsPanel();
                Mouse.OverrideCursor = null;
            }
            else
            {
                CloseProductDetailsPanel();
            }
        }

        /// <summary>
        /// Both elements grow from 0 to 335 over 0.2 seconds; UpdateLayout makes the new sizes take
        /// effect at once.
        /// </summary>
        private void ShowProductDetailsPanel()
        {
            descriptionGrid.Visibility = Visibility.Visible;
            descriptionGridBorder.Visibility = Visibility.Visible;
            AnimateElement(descriptionGrid, 335D, 0.2);
            AnimateElement(descriptionGridBorder, 335D, 0.2);
            mainGrid.UpdateLayout();
        }

        /// <summary>
        /// The tile shrinks back to its collapsed 190 height, and the panels are collapsed only in
        /// the animation's Completed handler.
        /// </summary>
        private void CloseProductDetailsPanel()
        {
            var btnGrid = _selectedToggleBtn.FindParent<Grid>("itemGrid");
            btnGrid.Height = 190;

            mainGrid.UpdateLayout();
            EventHandler s = delegate { descriptionGrid.Visibility = Visibility.Collapsed; };
            EventHandler c = delegate { descriptionGridBorder.Visibility = Visibility.Collapsed; };

            AnimateElement(descriptionGrid, 0.0, 0.2, s);
            AnimateElement(descriptionGridBorder, 0.0, 0.2, c);
        }

        /// <summary>
        /// Places the details panel under the selected tile, keeps it inside the scroll viewer
        /// horizontally, scrolls the tile to the top, and expands the tile.
        /// </summary>
        private void PositionProductDetailsPanel(int bundleOffset)
        {
            var btnGrid = _selectedToggleBtn.FindParent<Grid>("itemGrid");

            int rowIndex = Grid.GetRow(BundlesOrAppsItemControl);
            // If the item control is not in row 0, its height is subtracted from the panel's top
            // offset; in row 0 no offset applies.
            var bundleTop = (rowIndex == 0) ? 0 : BundlesOrAppsItemControl.ActualHeight * -1;

            var point = _selectedToggleBtn.TransformToVisual(scroll).Transform(new Point(0, 0));
            // Example: with a viewer 1200 wide and a tile at X 400, 400 + 930 is 1330, which is at
            // least 1200, so X becomes 247 and the left margin 244.
            if (point.X + 930D >= scroll.ActualWidth)
            {
                point.X = scroll.ActualWidth - 953D;
            }

            Grid.SetRow(descriptionGrid, rowIndex);
            // The top is the tile's Y inside the viewer plus the scroll offset, which gives its
            // position in the content, plus 203 so the panel starts below the tile's collapsed
            // face.
            descriptionGrid.Margin = new Thickness(point.X - 3, _selectedToggleBtn.TranslatePoint(new Point(0, 0), scroll).Y + scroll.VerticalOffset + 203 + bundleTop, 0, 0);
            Grid.SetRow(descriptionGridBorder, rowIndex);
            descriptionGridBorder.Margin = new Thickness(point.X - 3, _selectedToggleBtn.TranslatePoint(new Point(0, 0), scroll).Y + scroll.VerticalOffset + 203 + bundleTop, 0, 0);

            // Subtracting bundleOffset allows for the height the previous tile lost when it
            // collapsed; example: offset 345 moves the target 345 up.
            scroll.ScrollToVerticalOffset(_selectedToggleBtn.TranslatePoint(new Point(0, 0), scroll).Y + scroll.VerticalOffset - bundleOffset);
            // The tile's grid grows from 190 to 535, which leaves room under it for the 335 high
            // panel.
            btnGrid.Height = 535;
        }

        /// <summary>
        /// Returns how much taller than 190 the previous tile's grid was, normally 345, or 0 when
        /// there is no other checked tile to collapse.
        /// </summary>
        private int UnselectButton(ToggleButton prevSelectedButton)
        {
            int bundleOffset = 0;

            if (prevSelectedButton != null && prevSelectedButton != _selectedToggleBtn)
            {
                if (prevSelectedButton.IsChecked.Value)
                {
                    // The guard flag makes the resulting Unchecked event return early, so the
                    // panel is kept for the new tile and not closed.
                    _isUnchekingAllBtns = true;
                    prevSelectedButton.IsChecked = false;
                    _isUnchekingAllBtns = false;

                    var btnGrid = prevSelectedButton.FindParent<Grid>("itemGrid");
                    bundleOffset = (int)btnGrid.Height - 190;

                    btnGrid.Height = 190;

                    // Forces layout now, so the position PositionProductDetailsPanel measures
                    // reflects the collapsed tile.
                    mainGrid.UpdateLayout();
                }
            }

            return bundleOffset;
        }

        /// <summary>
        /// Setting Height to 0 first means each animation, which has no From value, starts from 0
        /// and runs to newHeight.
        /// </summary>
        private void AnimateElement(FrameworkElement element, double newHeight, double duration, EventHandler completeHandler = null)
        {
            element.Height = 0;
            var animation = new DoubleAnimation();
            animation.To = newHeight;
            animation.Duration = TimeSpan.FromSeconds(duration);

            if (completeHandler != null)
            {
                animation.Completed += completeHandler;
            }

            element.BeginAnimation(HeightProperty, animation);
        }

        private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            UnselectCurrentButton();
        }

        /// <summary>
        /// Any resize closes the panel, since its margins were computed from the layout at the time
        /// it opened.
        /// </summary>
        private void OnControlSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UnselectCurrentButton();
        }

        /// <summary>
        /// Does nothing when no tile was ever selected or when it is already unchecked.
        /// </summary>
        private void UnselectCurrentButton()
        {
            if (_selectedToggleBtn != null)
            {
                if (_selectedToggleBtn.IsChecked.Value)
                {
                    _selectedToggleBtn.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// A product whose PackageId is already in the cart is ignored without a message; otherwise
        /// the badge count and a short notice are updated.
        /// </summary>
        private void OnAddToCartAndInstall(object o, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            if (SelectedProduct != null && !_itemsInCart.Any(item => item.PackageId == SelectedProduct.PackageId))
            {
                _itemsInCart.Add(SelectedProduct);
                shoppingCartCntrl.ItemCount = _itemsInCart.Count;
                AutoCloseMessageBox.DisplayMessage(string.Format(Properties.Resources.AppStoreCart_ProductHasBeenAdded, SelectedProduct.TitleString), this, 2);
            }
        }

        private void OnInstall(object o, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            try
            {
                // Returns when there is no package id, or when the package is the LabelMark
                // upgrade suite and LabelMark is missing, in which case the check shows an error;
                // && binds tighter than ||.
                if (SelectedProduct?.Package?.PackageId is null ||
                    SelectedProduct.Package.PackageId == "LabelMarkUpgradeSuite" && !IsLabelMarkInstalled())
                {
                    return;
                }
                if (InstallOrUpdateApp() && SelectedProduct != null)
                {
                    // Layout packs record both the layout event and the generic application event.
                    if (SelectedProduct is LayoutViewModel)
                    {
                        _analyticService.TrackEvent("AppStore. Download layout pack", SelectedProduct.PackageId);
                    }
                    _analyticService.TrackEvent("AppStore. Download application", SelectedProduct.PackageId);
                    // Runs only after a successful install, so the add-ins are filtered again
                    // against the new set.
                    App.Instance.MainShellWindow.FilterAllAddins();
                }
            }
            catch (WebException ex)
            {
                Log.Error(ex.Message, ex);
                _analyticService.TrackExceptionWithInfo(ex.Message, ex);
                _messageService.Show(null,
                                     Properties.Resources.MainShell_PackageInstallation_InstallFailureMessage,
                                     Application.Current.MainWindow.Title,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Shows an error box as a side effect when LabelMark is missing, then returns the result
        /// of the check.
        /// </summary>
        private bool IsLabelMarkInstalled()
        {
            var isInstalled = CheckLabelMarkInstallation.IsLabelMarkInstalled();
            if (!isInstalled)
            {
                _messageService.Show(null,
                                     Properties.Resources.AppStore_Error_LabelMarkNotInstalled,
                                     Application.Current.MainWindow.Title,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Hand);
            }

            return isInstalled;
        }

        private void OnUpdate(object o, ExecutedRoutedEventArgs executedRoutedEventArgs)
        {
            try
            {
                // The version is read before installing, so it can be compared with the version
                // the product reports afterwards.
                var oldVersion = SelectedProduct.Version;
                var updateSuccess = InstallOrUpdateApp();
                var updateEvent = SelectedProduct is LayoutViewModel ? "LayoutPack updated." : "Application updated.";

                // Applications are logged only when the install succeeded and the version changed,
                // for example 1.2 to 1.3; layout packs are logged after any successful install.
                if (updateSuccess && SelectedProduct != null && oldVersion != SelectedProduct.Version ||
                    (SelectedProduct is LayoutViewModel && updateSuccess && SelectedProduct != null))
                {
                    _analyticService.TrackEvent(updateEvent,
                        SelectedProduct.PackageId,
                        new Dictionary<string, string>
                        {
                            {"old version", oldVersion},
                            {"new version", SelectedProduct.Version},
                        });
                }
            }
            catch (WebException ex)
            {
                Log.Error(ex.Message, ex);
                _analyticService.TrackExceptionWithInfo(ex.Message, ex);
                _messageService.Show(null,
                                     Properties.Resources.MainShell_PackageInstallation_InstallFailureMessage,
                                     Application.Current.MainWindow.Title,
                                     MessageBoxButton.OK,
                                     MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Install and update share this path: download the package as a zip, then hand the file to
        /// PackManager, whose result becomes the success flag.
        /// </summary>
        private bool InstallOrUpdateApp()
        {
            var file = _appStoreManager.DownloadZipAppsPack(SelectedProduct.Package);

            return _packManager.InstallPackage(file);
        }

        /// <summary>
        /// Setting DataContext to null and back makes the tile's bindings re-evaluate after
        /// RefreshStatus, since assigning the same object again would not raise a change.
        /// </summary>
        public void OnInstallComplete()
        {
            if (SelectedProduct != null)
            {
                SelectedProduct.RefreshStatus();
                _selectedToggleBtn.DataContext = null;
                ProductDetails.ResetControl();
                _selectedToggleBtn.DataContext = SelectedProduct;
                ProductDetails.InitializeWithViewModel(SelectedProduct);
            }

            RefreshAllStatuses();
        }

        /// <summary>
        /// Only tiles under BundlesOrAppsItemControl are refreshed; the children are copied to a
        /// list before their DataContexts are reset.
        /// </summary>
        private void RefreshAllStatuses()
        {
            foreach (var btn in BundlesOrAppsItemControl.FindVisualChildren<ToggleButton>().ToList())
            {
                var product = btn.DataContext as AppStoreItemViewModel;
                product.RefreshStatus();
                btn.DataContext = null;
                btn.DataContext = product;
            }
        }

        /// <summary>
        /// An empty cart does nothing; if the sign-in host does not answer a ping, an error is
        /// shown and no dialog opens.
        /// </summary>
        private void shoppingCartCntrl_Click(object sender, RoutedEventArgs e)
        {
            if (_itemsInCart.Count <= 0)
            {
                return;
            }
            if (!PingHelper.PingHost(BWServiceLocator.Current.GetInstance<ProductEnvironment>().SyranexIdUrlBase))
            {
                BWServiceLocator.Current.GetInstance<MessageService>().Show(null,
                    Properties.Resources.AppStoreCart_NeedInternetConnection,
                    Properties.Resources.SyranexIdCart_CheckoutAppsTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
                return;
            }

            // A new dialog is made for each checkout; its three handlers are removed when it
            // reports closing.
            _shoppingCartWindow = new SyranexIdCartWebViewDialog();
            _shoppingCartWindow.AddItemsToPurchaseInAppWebView(_itemsInCart);
            _shoppingCartWindow.OnPurchaseComplete += ShoppingCartWindow_OnPurchaseComplete;
            _shoppingCartWindow.OnDownloadApps += ShoppingCartWindow_OnDownloadApps;
            _shoppingCartWindow.OnDialogClose += ShoppingCartWindow_OnDialogClose;
            _shoppingCartWindow.Owner = Application.Current.MainWindow;
            _shoppingCartWindow.ShowDialog();
        }

        /// <summary>
        /// Empties the cart and the badge, removes the handlers and releases the dialog, on the
        /// page's dispatcher.
        /// </summary>
        private void ShoppingCartWindow_OnDialogClose(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                _itemsInCart.Clear();
                shoppingCartCntrl.ItemCount = 0;
                _shoppingCartWindow.OnPurchaseComplete -= ShoppingCartWindow_OnPurchaseComplete;
                _shoppingCartWindow.OnDownloadApps -= ShoppingCartWindow_OnDownloadApps;
                _shoppingCartWindow.OnDialogClose -= ShoppingCartWindow_OnDialogClose;
                _shoppingCartWindow = null;
            }));
        }

        /// <summary>
        /// Runs the install loop on the page's dispatcher, because it changes SelectedProduct and
        /// shows messages.
        /// </summary>
        private void ShoppingCartWindow_OnDownloadApps(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Action(OnDownloadAppsFromShoppingCart));
        }

        /// <summary>
        /// OnInstall works on SelectedProduct, so each cart item is selected in turn and the
        /// earlier selection is restored at the end.
        /// </summary>
        private void OnDownloadAppsFromShoppingCart()
        {
            AppStoreItemViewModel prevSelectedAppStoreProduct = SelectedProduct;

            foreach (var cartitem in _itemsInCart)
            {
                if (cartitem != SelectedProduct)
                {
                    SelectedProduct = cartitem;
                }

                // Items not installed or needing an update are installed; a WebException from one
                // item is handled inside OnInstall, so the loop moves on to the next.
                if (!cartitem.IsInstalled || cartitem.IsNeedUpdate)
                {
                    OnInstall(this, null);
                }
                else
                {
                    AutoCloseMessageBox.DisplayMessage(string.Format(Properties.Resources.AppStoreCart_ProductHasBeenInstalled, cartitem.TitleString), this, 2);
                }
            }

            SelectedProduct = prevSelectedAppStoreProduct;
        }

        /// <summary>
        /// Only the badge is cleared here; the cart list stays filled, so a later download request
        /// can still install the purchased items.
        /// </summary>
        private void ShoppingCartWindow_OnPurchaseComplete(object sender, EventArgs e)
        {
            Dispatcher.Invoke(new Func<int>(() => shoppingCartCntrl.ItemCount = 0));
        }

        /// <summary>
        /// Opens the pricing dialog modally, owned by the main window.
        /// </summary>
        private void GetPricingClick(object sender, RoutedEventArgs e)
        {
            // Outside the US region the prices come from customer service.
            new ModalDialogWindow(Properties.Resources.GetPricingUserControl_Title, new GetPricingUserControl())
            {
                Owner = Application.Current.MainWindow
            }.ShowDialog();
        }

        /// <summary>
        /// Each tab handler first closes the open details panel, because the tiles it belongs to
        /// are about to be replaced.
        /// </summary>
        private void SuitesClick(object sender, RoutedEventArgs e)
        {
            UnselectCurrentButton();
            this.BundlesOrAppsItemControl.ItemsSource = this.Bundles;
            // The premium list is shown only on the Apps tab; Suites and Layouts clear it.
            this.PremiumAppsItemControl.ItemsSource = null;
            _analyticService.TrackEvent("Navigated To", GetType().FullName + ".SuitesView");
        }

        private void AppsClick(object sender, RoutedEventArgs e)
        {
            UnselectCurrentButton();
            // Regular categories and the premium category are bound to separate item controls.
            BundlesOrAppsItemControl.ItemsSource = this.Groups;
            PremiumAppsItemControl.ItemsSource = this.PremiumApps;
            _analyticService.TrackEvent("Navigated To", GetType().FullName + ".AppsView");
        }

        private void LayoutsClick(object sender, RoutedEventArgs e)
        {
            UnselectCurrentButton();
            // Layouts reuse the main item control, so tile selection and the details panel work
            // the same way as for apps.
            BundlesOrAppsItemControl.ItemsSource = this.Layouts;
            PremiumAppsItemControl.ItemsSource = default;
            _analyticService.TrackEvent("Navigated To", GetType().FullName + ".LayoutsView");
        }
    }
}
