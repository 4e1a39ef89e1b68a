/*
 * Represents a bundle read from its manifest. Load either opens the manifest file in a bundle
 * folder or reads a given stream, then passes it to the base class's LoadManifest, which uses the
 * loaders registered in the static constructor. A null result from LoadManifest means no loader
 * accepted the content, and Load turns that into an exception.
 */
using System;
using System.IO;
using TORVOVO.Core.Packages;

namespace TORVOVO.Core.Bundle
{
    public sealed class BundleInfo : PackageInfoBase<BundleManifest>
    {
        public static readonly string BundleManifestFileName;

        public string BundleType { get { return this.Type; } }

        public string[] ApplicationsIds { get { return this.Manifest.ApplicationsIds; } }

        /// <summary>
        /// As a static constructor, this registers the version-1 loader before the first Load call
        /// reaches LoadManifest.
        /// </summary>
        static BundleInfo()
        {
            BundleManifestFileName = "MWBundle.xml";

            RegisterLoader( new BundleManifestLoaderV1() );
        }

        private BundleInfo( string bundleFolder, BundleManifest manifest, string cultureName )
            : base( bundleFolder, manifest, cultureName ) {}

        public static BundleInfo Load( string bundleFolder, string cultureName )
        {
            string filePath = Path.Combine( bundleFolder, BundleManifestFileName );
            if ( !File.Exists( filePath ) )
            {
                throw new Exception( string.Format( "Bundle manifest file '{0}' doesn't exists", bundleFolder ) );
            }

            using ( var stream = File.OpenRead( filePath ) )
            {
                var manifest = PackageInfoBase<BundleManifest>.LoadManifest( stream );
                if ( manifest != null ) return new BundleInfo( bundleFolder, manifest, cultureName );
            }

            throw new Exception( string.Format( "Unknown version of bundle manifest file '{0}'", bundleFolder ) );
        }

        /// <summary>
        /// A manifest read from a stream has no folder or culture, so both are passed as null.
        /// </summary>
        public static BundleInfo Load( Stream manifestStream )
        {
            var manifest = PackageInfoBase<BundleManifest>.LoadManifest( manifestStream );
            if ( manifest != null ) return new BundleInfo( null, manifest, null );

            throw new Exception( "Unknown version of bundle manifest file stream" );
        }
    }
}
