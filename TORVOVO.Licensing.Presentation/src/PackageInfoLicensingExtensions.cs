/*
 * Extension methods that build license objects from a package folder, always pointing at a
 * license.lf file inside it. The app and bundle loaders call Initialize(false) on the license
 * before returning it. The facade builder pairs the app's license path with a map from each bundle
 * id to that bundle's license path.
 */
using System.Collections.Generic;
using System.Linq;
using TORVOVO.Core.Application;
using TORVOVO.Core.Bundle;

namespace TORVOVO.Licensing.Presentation
{
    public static class PackageInfoLicensingExtensions
    {
        public static AppLicense LoadApplicationLicense(this ApplicationInfo applicationInfo)
        {
            var licenseFilePath =
                System.IO.Path.Combine(applicationInfo.PackageFolder, "license.lf");
            var appLicense = new AppLicense(applicationInfo.Id, licenseFilePath);
            appLicense.Initialize(false);
            return appLicense;
        }

        public static BundleLicense LoadBundleLicense(this BundleInfo bundleInfo)
        {
            var licenseFilePath =
                System.IO.Path.Combine(bundleInfo.PackageFolder, "license.lf");
            var bundleLicense = new BundleLicense(bundleInfo.Id, licenseFilePath);
            bundleLicense.Initialize(false);
            return bundleLicense;
        }

        public static ApplicationLicenseFacade LoadApplicationLicenseFacade(
            this ApplicationInfo applicationInfo, IEnumerable<BundleInfo> bundleInfos)
        {
            // ToDictionary throws if two bundles share an id, and no Initialize call is made on
            // the facade here.
            return new ApplicationLicenseFacade(
                applicationInfo.Id,
                System.IO.Path.Combine(applicationInfo.PackageFolder, "license.lf"),
                bundleInfos.ToDictionary(
                    item => item.Id,
                    item => System.IO.Path.Combine(item.PackageFolder, "license.lf")));
        }
    }
}
