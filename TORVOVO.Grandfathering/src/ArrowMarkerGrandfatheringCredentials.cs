/*
 * Supplies the fixed grandfathering values for the application named by
 * ApplicationConstants.ARROWTAPE_APP_NAME, which GrandfatheringCredentialsFactory returns for that
 * name.
 */
using TORVOVO.Core.Application;

namespace TORVOVO.Grandfathering
{
    public class ArrowMarkerGrandfatheringCredentials : IGrandfatheringCredentials
    {
        public string ApplicationId
        {
            get { return ApplicationConstants.ARROWTAPE_APP_NAME; }
        }

        public string AssemblyFileName
        {
            get
            {
                // Names the application assembly that these credentials pair with.
                return "TORVOVO.ArrowMarker.App.dll";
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
                return 3117416;
            }
        }
    }
}
