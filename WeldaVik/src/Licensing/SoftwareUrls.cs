/*
 * A mutable holder with no behavior that groups installed bundle DTOs, an SKU string, an
 * application Id and a string-to-string map of purchase application URLs.
 */
namespace TORVOVO.Shell.Licensing
{
    using AppStoreServiceDtos;
    using System.Collections.Generic;

    public class SoftwareUrls
    {
        public SoftwareUrls()
        {
        }

        public IEnumerable<BundleDto> InstalledBundles { get; set; }

        public string SyranexIdSKU { get; set; }

        public string AppId { get; set; }
        
        public Dictionary<string, string> PurchaseApplicationUrls { get; set; }
    }
}
