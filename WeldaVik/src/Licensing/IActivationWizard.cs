using System.Collections.Generic;
using TORVOVO.Core.Application;
using TORVOVO.Core.Bundle;
using TORVOVO.Licensing;
using TORVOVO.Shell.Helpers;

namespace TORVOVO.Shell.Licensing
{
    using AppStoreServiceDtos;
    /// <summary>
    /// Contract the activation wizard pages read from. The purchase web view writes SKU, purchase
    /// URLs, target ID and status back through the settable members.
    /// </summary>
    public interface IActivationWizard
    {
        ApplicationInfo ApplicationInfo { get; }

        /// <summary>
        /// Gets the license for the app.
        /// </summary>
        ApplicationLicenseFacade License { get; }

        ActivationWizardState WizardState { get; }

        string BundlesToDisplay { get; }

        bool AreBundlesAvailable { get; }

        string GetActivatedBundledAppsToDisplay(string bundleId);

        bool IsOnInternet { get;  }
        IEnumerable<BundleDto> InstalledBundles { get; }
        IReadOnlyList<BundleInfo> BundleInfos { get;}
        string SyranexIdSKU { get; set; }
        string SyranexIdBaseUrl { get; }
        Dictionary<string, string> SyranexIdPurchaseUrls { get; set; }
        /// <summary>
        /// Expected to pick from SyranexIdPurchaseUrls, so set that dictionary before calling.
        /// </summary>
        string GetSyranexIdPurchaseUrl();
        string AppOrBundleId { get; set; }
        /// <summary>
        /// This is required to pass purchase result back to the wizard from the web view.
        /// </summary>
        bool IsPurchaseComplete { get; }
        bool IsBuyBundle { get; set; }
        /// <summary>
        /// Settable so the web view can report purchase tracking progress to the wizard.
        /// </summary>
        WebViewTrackingStatus ActivationStatus { get; set; }
    }
}
