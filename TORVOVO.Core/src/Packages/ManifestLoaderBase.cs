/*
 * Turns a manifest stream into metadata; PackageInfoBase treats a null result as unrecognised.
 */
using System.IO;

namespace TORVOVO.Core.Packages
{
    public abstract class ManifestLoaderBase
    {
        public abstract ManifestMetadataBase Load(Stream stream);
    }
}
