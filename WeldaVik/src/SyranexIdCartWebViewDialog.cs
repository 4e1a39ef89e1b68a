/*
 * Hosts an embedded browser for a cart checkout and follows the user's progress through it. The
 * constructor creates the browser and links its back and forward commands. A caller then passes
 * the chosen apps or bundles to AddItemsToPurchaseInAppWebView, which puts their SKUs in the cart
 * and keeps their ids for analytics. Each page load matches the URL to a checkout stage, and the
 * stage only moves forward. Once an order is placed, the back button becomes a download button.
 * Closing asks before leaving an unfinished purchase, reports the final stage to analytics, raises
 * OnDialogClose and detaches from the browser.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using TORVOVO.MEF.Contracts;
using TORVOVO.Presentation;
using TORVOVO.Shell.Helpers;

namespace TORVOVO.Shell
{
    public partial class SyranexIdCartWebViewDialog : CustomizableChromeWindow
    {
        private readonly ProductEnvironment _productEnvironment;
        private ICefSharpControl _webView;
        private readonly WebViewBackForwardCommands _backForwardCommands;
        private WebViewTrackingStatus _checkoutStatus;
        private string _errorMessage;
        private readonly IAnalyticsService _analyticService;
        private string _appsOrBundleIds;
        private bool _isIncompletePurchaseConfirmed;
        private static readonly log4net.ILog _log = ServiceLocatorExtension.GetLogger<SyranexIdCartWebViewDialog>(BWServiceLocator.Current);

        public SyranexIdCartWebViewDialog()
        {
            // This is created before InitializeWebView, because that method connects the browser's
            // commands to it.
            _backForwardCommands = new WebViewBackForwardCommands();
            _checkoutStatus = WebViewTrackingStatus.None;
            _analyticService = BWServiceLocator.Current.GetAnalyticsService();
            InitializeComponent();

            InitializeWebView();
            _productEnvironment = BWServiceLocator.Current.GetInstance<ProductEnvironment>();
            // Gives the back button the back/forward state object as its binding source.
            btnBack.DataContext = _backForwardCommands;
            spWhatsNext.Visibility = Visibility.Collapsed;
        }

        public event System.EventHandler OnPurchaseComplete;
        public event System.EventHandler OnDownloadApps;
        public event System.EventHandler OnDialogClose;

        /// <summary>
        /// With no browser, the getter returns null and the setter does nothing.
        /// </summary>
        public string Url
        {
            get
            {
                return _webView?.Url;
            }

            set
            {
                if (_webView != null)
                {
                    _webView.Url = value;
                }
            }
        }

        #region InternalMethods

        internal void AddItemsToPurchaseInAppWebView(IEnumerable<AppStoreItemViewModel> appsOrBundles)
        {
            if (_webView != null)
            {
                try
                {
                    var itemSku = appsOrBundles.ToList().Select(p => p.SyranexIdSKU);
                    var appSkus = AppSkusInCvsFormat(itemSku);
                    _appsOrBundleIds = GetAppOrBundleIds(appsOrBundles);
                    var errorMessage = _webView.AddItemsToCart(itemSku, _productEnvironment.SyranexIdUrlBase);
                    // A non-empty result means some items were not added. The user-facing message
                    // is kept and shown when the cart page loads, not here.
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        _log.Error(errorMessage);
                        _errorMessage = Properties.Resources.SyranexIdCart_NotAllItemsAddedToTheCart;
                    }
                }
                catch (System.Exception exception)
                {
                    _errorMessage = Properties.Resources.ErrorMessage_AddItemToCart;
                    _log.Error(exception);
                }
            }
        }

        /// <summary>
        /// Joins bundle ids and application ids in input order and skips items of any other type.
        /// For a bundle 7 and an app 12, the string grows to "7,12," and the trim returns "7,12".
        /// Empty input returns an empty string.
        /// </summary>
        private string GetAppOrBundleIds(IEnumerable<AppStoreItemViewModel> appsOrBundles)
        {
            string ids = string.Empty;

            foreach (var item in appsOrBundles)
            {
                if (item is BundleViewModel)
                {
                    ids = ids + ((BundleViewModel)item).BundleId + ",";
                }
                else if (item is ApplicationViewModel)
                {
                    ids = ids + ((ApplicationViewModel)item).ApplicationId + ",";
                }
            }

            return ids.TrimEnd(new [] { ',' });
        }
        #endregion

        #region PrivateMethods
        /// <summary>
        /// Joins SKUs the same way: "A" and "B" give "A,B".
        /// </summary>
        private string AppSkusInCvsFormat(IEnumerable<string> itemSkus)
        {
            string cartItemsByCommaSeparated = string.Empty;
            foreach (var item in itemSkus)
            {
                cartItemsByCommaSeparated = cartItemsByCommaSeparated + item + ",";
            }

            return cartItemsByCommaSeparated.TrimEnd(new[] { ',' });
        }

        private void InitializeWebView()
        {
            webBrowserPresenter.Content = WebViewHelper.GetWebBrowserControlExtension(-2d);
            // If no control comes back, or the control is not an ICefSharpControl, _webView stays
            // null and the members that check it do nothing. Only in the no-control case does an
            // error text fill the presenter.
            if (webBrowserPresenter.Content != null)
            {
                _webView = webBrowserPresenter.Content as ICefSharpControl;
                if (_webView != null)
                {
                    _webView.Loaded += WebView_Loaded;
                    _backForwardCommands.ConnectCommands(_webView);
                }
            }
            else
            {
                webBrowserPresenter.Content = Properties.Resources.ErrorMessage_ExtensionCannotLoad;
            }
        }

        #endregion

        #region EventMethods
        private void WebView_Loaded(object sender, System.EventArgs e)
        {
            // Dispatcher.Invoke runs the handler synchronously on the window's thread, whatever
            // thread raises Loaded, because the handler changes controls.
            Dispatcher.Invoke(WebViewPageLoaded);
        }

        private void WebViewPageLoaded()
        {
            if (_webView == null)
            {
                return;
            }

            // The stage is chosen from the URL: the cart page, the order review page or the order
            // confirmation page. Other pages leave the stage unchanged. A pending cart error is
            // shown once and then cleared.
            if (_webView.Url.EndsWith("shop/shopping-cart?frameless=true"))
            {
                UpdateStatus(WebViewTrackingStatus.CartOpened);

                if (_errorMessage != null)
                {
                    BWServiceLocator.Current.GetInstance<MessageService>().Show(null, _errorMessage, Properties.Resources.SyranexIdCart_CheckoutAppsTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    _errorMessage = null;
                }
            }
            else if (_webView.Url.Contains("en-us/smart-checkout/order-review"))
            {
                UpdateStatus(WebViewTrackingStatus.OrderReviewed);
                _isIncompletePurchaseConfirmed = false;
            }
            else if (_webView.Url.Contains("order-confirmation?OrderNumber="))
            {
                UpdateStatus(WebViewTrackingStatus.OrderPlaced);
                // After the order is placed, the back button becomes the download button, which
                // OnBackClick handles.
                btnBack.Content = Properties.Resources.SyranexIdCart_DownloadYourApps;
                btnBack.IsEnabled = true;
                btnBack.Visibility = Visibility.Visible;
                spWhatsNext.Visibility = Visibility.Visible;
                OnPurchaseComplete?.Invoke(this, new System.EventArgs());
            }

            // Until an order is placed, the back button follows the browser's history. After that
            // it stays enabled for downloading.
            if (_checkoutStatus != WebViewTrackingStatus.OrderPlaced)
            {
                btnBack.IsEnabled = _webView.IsBackEnabled;
            }
        }

        private void UpdateStatus(WebViewTrackingStatus newStatus)
        {
            // Stages only advance, by the enum's order. Revisiting the cart after the order review
            // keeps the stage at OrderReviewed.
            if (_checkoutStatus < newStatus)
            {
                _checkoutStatus = newStatus;
            }
        }

        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            if (_webView != null)
            {
                // If the purchase is unfinished and the user declines to leave, the button's
                // cancel role is cleared and the window stays open.
                if (!_isIncompletePurchaseConfirmed && !WebViewHelper.ContinueWithIncompletePurchase(_checkoutStatus))
                {
                    (sender as Button).IsCancel = false;
                    return;
                }

                // Analytics is sent while the final stage is still known. Then the handlers and
                // the browser are released before the window closes.
                TrackGoogleAnalytics();
                OnDialogClose?.Invoke(this, new System.EventArgs());
                _backForwardCommands.DisconnectCommands();
                _webView.Loaded -= WebView_Loaded;
                _webView.CloseControl();
            }

            Close();
        }

        private void OnBackClick(object sender, RoutedEventArgs e)
        {
            if (_checkoutStatus == WebViewTrackingStatus.OrderPlaced)
            {
                OnDownloadApps?.Invoke(this, new System.EventArgs());
                // This is set directly, not through UpdateStatus, so the analytics sent by
                // CloseDialog report a download.
                _checkoutStatus = WebViewTrackingStatus.Downloaded;
                CloseDialog(this, new RoutedEventArgs()); // close the dialog as we are going back
                return;
            }

            // Otherwise the button acts as an ordinary browser back step when the history allows
            // one.
            if (_backForwardCommands.GoBackCommand.CanExecute(null))
            {
                _backForwardCommands.GoBackCommand.Execute(null);
            }
        }

        private void TrackGoogleAnalytics()
        {
            // Downloaded, OrderPlaced and OrderReviewed each have their own event. None,
            // CartOpened or any other stage counts as abandoned before placing the order.
            if (_checkoutStatus == WebViewTrackingStatus.Downloaded)
            {
                _analyticService.TrackEvent("Apps are purchased and downloaded.", "From App Store: " + _appsOrBundleIds, null);
            }
            else if (_checkoutStatus == WebViewTrackingStatus.OrderPlaced)
            {
                _analyticService.TrackEvent("Apps are purchased but not downloaded.", "From App Store: " + _appsOrBundleIds, null);
            }
            else if (_checkoutStatus == WebViewTrackingStatus.OrderReviewed)
            {
                _analyticService.TrackEvent("Purchase abandoned at Place Order.", "From App Store: " + _appsOrBundleIds, null);
            }
            else
            {
                _analyticService.TrackEvent("Initiated purchase but abandoned before Place Order", "From App Store: " + _appsOrBundleIds, null);
            }
        }

        #endregion
    }
}
