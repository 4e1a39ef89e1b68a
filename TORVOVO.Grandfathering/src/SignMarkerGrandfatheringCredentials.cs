/*
 * Supplies the fixed grandfathering values for the application named by
 * ApplicationConstants.EXPRESS_SIGNS_APP_NAME, which the factory returns for that name.
 */
using TORVOVO.Core.Application;

namespace TORVOVO.Grandfathering
{
    public class SignMarkerGrandfatheringCredentials : IGrandfatheringCredentials
    {
        public string ApplicationId
        {
            get { return ApplicationConstants.EXPRESS_SIGNS_APP_NAME; }
        }

        public string AssemblyFileName
        {
            get
            {
                // Names the application assembly that these credentials pair with.
                return "TORVOVO.SignMarker.App.dll";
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
                // Constant per class, and unlike the ID of every other credentials class here.
                return 3117407;
            }
        }
    }
}
