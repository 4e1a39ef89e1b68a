using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows;
using TORVOVO.Core;
using TORVOVO.MEF.Contracts;
using TORVOVO.Shell.Helpers;

namespace TORVOVO.Shell
{
    /// <summary>
    /// The embedded web browser of the checkout dialog: an ICefSharpControl exported by a shared
    /// component, found with MEF; and the question asked before an unfinished purchase is left.
    /// </summary>
    public static class WebViewHelper
    {
        /// <summary>The browser control, zoomed to zoomLevel; null when no component exports one.</summary>
        public static object GetWebBrowserControlExtension(double zoomLevel)
        {
            var sharedComponentsPath = BWServiceLocator.Current.GetInstance<ProductEnvironment>().SharedComponentsPath;
            if (string.IsNullOrEmpty(sharedComponentsPath) || !Directory.Exists(sharedComponentsPath))
            {
                return null;
            }

            var catalog = new AggregateCatalog();
            foreach (var folder in Directory.GetDirectories(sharedComponentsPath))
            {
                catalog.Catalogs.Add(new DirectoryCatalog(folder));
            }
            var webView = new CompositionContainer(catalog).GetExportedValueOrDefault<ICefSharpControl>();
            if (webView != null)
            {
                webView.InitialZoomLevel = zoomLevel;
            }
            return webView;
        }

        /// <summary>
        /// True when the dialog may close: no purchase was started, or it was placed, or the user
        /// confirms leaving it unfinished.
        /// </summary>
        public static bool ContinueWithIncompletePurchase(WebViewTrackingStatus status)
        {
            if (status != WebViewTrackingStatus.CartOpened && status != WebViewTrackingStatus.OrderReviewed)
            {
                return true;
            }
            return MessageBox.Show(Properties.Resources.SyranexIdCart_ConfirmIncompletePurchase, string.Empty,
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }
    }
}
