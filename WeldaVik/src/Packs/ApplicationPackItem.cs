/*
 * Pack item for a single application. It reports its own Name as the only affected app and
 * installs through an AppInstaller built from three environment paths.
 */
using System.Collections.Generic;

namespace TORVOVO.Shell.Packs
{
    public class ApplicationPackItem : PackItem
    {
        public override IReadOnlyList<string> GetAffectedAppIds()
        {
            return new[] { Name };
        }

        public override IInstaller GetInstaller(ProductEnvironment environment) => new AppInstaller(environment.AddinsDataPath, environment.AddinsBinariesPath, environment.DocumentsPath);
    }
}
