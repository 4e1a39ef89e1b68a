/*
 * Pack item for a bundle. It learns which applications it affects by reading the bundle manifest
 * stored under its entry in the owning pack, and installs through BundleInstaller into the
 * environment's bundles path.
 */
using System.Collections.Generic;
using TORVOVO.Core.Bundle;

namespace TORVOVO.Shell.Packs
{
    public class BundlePackItem : PackItem
    {

        public override IReadOnlyList<string> GetAffectedAppIds()
        {
            if (OwnerPack != null)
            {
                BundleInfo bundle;
                // Example: entry "MyBundle" with the "/" separator gives "MyBundle/" followed by
                // the manifest file name.
                var manifestEntry = this.Entry + OwnerPack.GetEntrySeparator() + BundleInfo.BundleManifestFileName;
                using (var stream = OwnerPack.GetFileStream(manifestEntry))
                {
                    // Reset because a pack may return the stream positioned after its data, as
                    // ZipPack does.
                    stream.Position = 0;
                    bundle = BundleInfo.Load(stream);
                }

                return bundle.ApplicationsIds;
            }
            // Without an owning pack there is no manifest to read, so no applications are
            // reported.
            return new List<string>();
        }

        public override IInstaller GetInstaller(ProductEnvironment environment)
        {
            return new BundleInstaller(environment.BundlesPath);
        }
    }
}
