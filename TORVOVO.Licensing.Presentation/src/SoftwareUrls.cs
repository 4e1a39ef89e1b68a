/*
 * Holds installed bundles plus purchase and software family URLs as settable properties with no
 * logic of its own.
 */
using AppStoreServiceDtos;
using System.Collections.Generic;

namespace TORVOVO.Licensing.Presentation
{
    public class SoftwareUrls
    {
        public IEnumerable<BundleDto> InstalledBundles { get; set; }
        public string PurchaseSoftwareUrl { get; set; }
        public string SoftwareFamilyUrl { get; set; }

        public SoftwareUrls()
        {
        }
    }
}
