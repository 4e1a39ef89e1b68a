/*
 * Supplies the fixed grandfathering values for the application named by
 * ApplicationConstants.AUSTRALIAN_PIPEMARKER_APP_NAME, which the factory returns for that name.
 */
using TORVOVO.Core.Application;

namespace TORVOVO.Grandfathering
{
    public class AustralianPipeMarkerGrandfatheringCredentials : IGrandfatheringCredentials
    {
        public string ApplicationId
        {
            get { return ApplicationConstants.AUSTRALIAN_PIPEMARKER_APP_NAME; }
        }

        public string AssemblyFileName
        {
            get
            {
                // Names the application assembly that these credentials pair with.
                return "TORVOVO.AustralianPipeMarker.App.dll";
            }
        }

        public string GrandfatherPassword
        {
            get
            {
                return "<GRANDFATHER_PASSWORD>";
            }
        }

        public int GrandfatherUserID
        {
            get
            {
                // Constant per class, and unlike the ID of every other credentials class here, so
                // callers can tell applications apart.
                return 3117410;
            }
        }
    }
}
