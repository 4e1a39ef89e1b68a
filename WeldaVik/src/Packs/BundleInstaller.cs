/*
 * Installs one bundle entry of a pack into the folder named after that entry under the bundles
 * path. Files are written through PackBase.ExtractFiles without clearing the target, so files
 * already there that the pack lacks are kept.
 */
using System;
using System.IO;
using System.Linq;

namespace TORVOVO.Shell.Packs
{
    public class BundleInstaller : IInstaller
    {
        private const string LicenseFileExtension = ".lf";
        private readonly string _bundlesFolderPath;

        public BundleInstaller(string bundlesFolderPath)
        {
            _bundlesFolderPath = bundlesFolderPath;
        }

        /// <summary>
        /// Update extracts the whole bundle over the existing folder. Any other installation type
        /// keeps only license, XML and PNG files from the pack.
        /// </summary>
        public InstallationResult Install(PackBase pack, string name, string entry, InstallationType installationType)
        {
            var bundleFolder = Path.Combine(_bundlesFolderPath, entry);

            // Extract bundle batch
            if (installationType == InstallationType.Update)
            {
                Directory.CreateDirectory(bundleFolder);

                pack.ExtractFiles(entry, bundleFolder, false);

            }
            else
            {
                // The temporary folder sits inside the bundle folder under a new GUID name, so it
                // can't collide with existing bundle content, and the path replace below maps each
                // file back one level up.
                var bundleFolderTemp = Path.Combine(bundleFolder, Guid.NewGuid().ToString());
                Directory.CreateDirectory(bundleFolderTemp);
                pack.ExtractFiles(entry, bundleFolderTemp, false);

                var licenseFiles =
                    Directory.GetFiles(bundleFolderTemp, "*.*", SearchOption.AllDirectories)
                        .Where(x => string.Equals(Path.GetExtension(x), LicenseFileExtension, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Path.GetExtension(x), ".xml", StringComparison.OrdinalIgnoreCase)
                        || string.Equals(Path.GetExtension(x), ".png", StringComparison.OrdinalIgnoreCase));

                foreach (var file in licenseFiles)
                {
                    // Example: with bundle folder B and temporary folder B/g, the file
                    // B/g/sub/a.lf is copied to B/sub/a.lf, overwriting any existing copy.
                    File.Copy(file, file.Replace(bundleFolderTemp, bundleFolder), true);
                }

                // Removing the temporary folder recursively discards every extracted file that
                // wasn't copied back.
                Directory.Delete(bundleFolderTemp, true);
            }

            return InstallationResult.Succeeded;
        }
    }
}
