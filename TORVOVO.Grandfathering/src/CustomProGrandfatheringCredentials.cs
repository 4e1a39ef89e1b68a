/*
 * Supplies the fixed grandfathering values for the application named by
 * ApplicationConstants.CUSTOM_PRO_APP_NAME, which the factory returns for that name.
 */
using TORVOVO.Core.Application;

namespace TORVOVO.Grandfathering
{
    public class CustomProGrandfatheringCredentials : IGrandfatheringCredentials
    {
        public string ApplicationId
        {
            get { return ApplicationConstants.CUSTOM_PRO_APP_NAME; }
        }

        public string AssemblyFileName
        {
            get
            {
                // Names the application assembly that these credentials pair with.
                return "TORVOVO.CustomPro.App.dll";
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
                return 3113264;
            }
        }
    }
}
