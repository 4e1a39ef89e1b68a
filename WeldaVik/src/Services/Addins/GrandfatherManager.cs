/*
 * Forwards license-check skip decisions for a license path and file path to the shared
 * grandfathering helper.
 */
namespace TORVOVO.Shell.Services.Addins
{
    public class GrandfatherManager
    {
        public GrandfatherManager()
        {
        }

        public bool ShouldSkipLicenseCheck(string licensePath, string filePath)
        {
            return TORVOVO.Grandfathering.GrandfatheringHelper.ShouldSkipLicenseCheck(licensePath, filePath);
        }
    }
}
