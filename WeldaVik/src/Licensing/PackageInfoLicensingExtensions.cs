/*
 * Extension methods that build license objects from a file named "license.lf" in each package
 * folder. The single-package loaders create an application or bundle license and initialize it.
 * LoadApplicationLicenseFacade first reduces the bundles to one per Id, keeping the highest
 * version as judged by IsNewerVersion, and then maps each remaining bundle Id to its license file
 * path.
 */
namespace TORVOVO.Shell.Licensing
{
    using TORVOVO.Core.Application;
    using TORVOVO.Core.Bundle;
    using TORVOVO.Licensing;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    public static class PackageInfoLicensingExtensions
    {
        public static AppLicense LoadApplicationLicense(this ApplicationInfo applicationInfo)
        {
            var licenseFile = Path.Combine(applicationInfo.PackageFolder, "license.lf");
            var license = new AppLicense(applicationInfo.Id, licenseFile);
            license.Initialize(false);
            return license;
        }

        public static BundleLicense LoadBundleLicense(this BundleInfo bundleInfo)
        {
            var licenseFile = Path.Combine(bundleInfo.PackageFolder, "license.lf");
            var license = new BundleLicense(bundleInfo.Id, licenseFile);
            license.Initialize(false);
            return license;
        }

        public static ApplicationLicenseFacade LoadApplicationLicenseFacade(
            this ApplicationInfo applicationInfo,
            IEnumerable<BundleInfo> bundleInfos)
        {
            // Only process latest version of bundle
            var mutableListOfBundleInfos = bundleInfos.ToList(); // List needs to be mutable
            // Holds the Ids already seen, so a repeat of one of them marks a duplicate to resolve.
            var listOfProcessedBundleIds = new List<string>();

            foreach (var bundle in bundleInfos)
            {
                // For a repeated Id, the first other entry with that Id still in the list is the
                // one survivor kept so far, so each duplicate takes away exactly one entry.
                if (listOfProcessedBundleIds.Contains(bundle.Id))
                {
                    // Bundle was already processed. Find a bundles with the same id and remove the lowest version. 
                    var bundleWithSameId
                        = mutableListOfBundleInfos.Where(
                            b => b.Id == bundle.Id && (b != bundle))
                            .FirstOrDefault();

                    if (bundleWithSameId != null)
                    {
                        // When versions are equal, or either one cannot be compared,
                        // IsNewerVersion is false, so the entry seen first is the one kept.
                        if (IsNewerVersion(bundle.Version, bundleWithSameId.Version))
                        {
                            // Remove lower versioned bundleWithSameId
                            mutableListOfBundleInfos.Remove(bundleWithSameId);
                        }
                        else
                        {
                            // Remove lower versioned bundle
                            mutableListOfBundleInfos.Remove(bundle);
                        }
                    }
                }
                else
                {
                    listOfProcessedBundleIds.Add(bundle.Id);
                }
            }

            // ToDictionary throws on a duplicate key, which is why the loop above reduces each Id
            // to a single entry first.
            return new ApplicationLicenseFacade(
                applicationInfo.Id,
                Path.Combine(applicationInfo.PackageFolder, "license.lf"),
                mutableListOfBundleInfos.ToDictionary(
                    item => item.Id, item => Path.Combine(item.PackageFolder, "license.lf")));
        }

        private static bool IsNewerVersion(
            string versionOne,
            string versionTwo)
        {
            if (string.IsNullOrWhiteSpace(versionOne))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(versionTwo))
            {
                return true;
            }

            var versionOneArray = versionOne.Split('.');
            var versionTwoArray = versionTwo.Split('.');

            if (!versionOneArray.Count().Equals(4))
            {
                return false;
            }

            if (!versionTwoArray.Count().Equals(4))
            {
                return true;
            }

            // A segment that is not a number, or that overflows Int32, makes Convert.ToInt32
            // throw, and the catch turns that into false.
            try
            {
                for (var index = 0; index < versionOneArray.Count(); index++)
                {
                    var versionOneSegment = Convert.ToInt32(versionOneArray[index]);
                    var versionTwoSegment = Convert.ToInt32(versionTwoArray[index]);
                    if (versionOneSegment > versionTwoSegment)
                    {
                        return true;
                    }

                    if (versionTwoSegment > versionOneSegment)
                    {
                        return false;
                    }

                    continue;
                }
            }
            catch
            {
                return false;
            }

            // Reached only when all four segments are equal.
            return false;
        }
    }
}
