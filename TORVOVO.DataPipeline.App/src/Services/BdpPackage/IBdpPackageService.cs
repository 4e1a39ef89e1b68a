/*
 * Creates a package from a BdpPackageSource at the given output path.
 */
namespace TORVOVO.DataPipeline.App.Services.BdpPackage
{
    public interface IBdpPackageService
    {
        void CreatePackage(BdpPackageSource source, string outputPath);
    }
}
