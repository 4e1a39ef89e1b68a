/*
 * Describes the fixed per-application values that the factory hands out for grandfathering.
 */
namespace TORVOVO.Grandfathering
{
    public interface IGrandfatheringCredentials
    {
        string ApplicationId { get; }
        int GrandfatherUserID { get; }
        string GrandfatherPassword { get; }
        string AssemblyFileName { get; }
    }
}
