/*
 * Pack item for a shared component, installed by ComponentInstaller under the environment's shared
 * components path.
 */
using System.Collections.Generic;

namespace TORVOVO.Shell.Packs
{
    public class ComponentPackItem : PackItem
    {
        public override IReadOnlyList<string> GetAffectedAppIds()
        {
            // Returns null rather than an empty list, so callers must handle a missing set of
            // affected apps.
            return null;
        }

        public override IInstaller GetInstaller(ProductEnvironment environment)
        {
            return new ComponentInstaller(environment.SharedComponentsPath);
        }
    }
}
