using System.Collections.Generic;

namespace TORVOVO.Common.Components.Helpers
{
    /// <summary>
    /// Represents a single component within a PICL-Lite upgrade package.
    /// </summary>
    public class PiclLiteUpgradePackageComponent
    {
        /// <summary>Gets or sets the name of the update component (ex. PICL-Lite, Bootstrapper, etc).</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the MD5 hash of the update component to validate its data.</summary>
        public string MD5 { get; set; }

        /// <summary>Gets or sets the version of the specific component.</summary>
        public string Version { get; set; }

        /// <summary>Gets or sets the location of the component in reference to the absolute path of the output folder.</summary>
        public string Location { get; set; }
    }

    /// <summary>
    /// Represents metadata for PICL-Lite upgrades.
    /// </summary>
    public class PiclLiteUpgradePackageComponents
    {
        /// <summary>Gets or sets the PICL-Lite Upgrade Package components.</summary>
        public List<PiclLiteUpgradePackageComponent> Components { get; set; }
    }
}
