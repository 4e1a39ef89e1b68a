/*
 * Maps an application name to the credentials class that serves it, creating a new instance on
 * each call. The name is matched with string equality against the ApplicationConstants values, one
 * branch per supported application. Callers get null for any name that matches no branch and must
 * check for it before reading the credentials.
 */
using TORVOVO.Core.Application;

namespace TORVOVO.Grandfathering
{
    public static class GrandfatheringCredentialsFactory
    {
        // Gets the grandfathering credentials for the given application.
        public static IGrandfatheringCredentials GetGrandfatheringCredentials(string appName)
        {
            // Equality is ordinal and case-sensitive, so a name differing only in case falls
            // through to null, as does a null name.
            if (appName == ApplicationConstants.CUSTOM_PRO_APP_NAME)
            {
                return new CustomProGrandfatheringCredentials();
            }
            else if (appName == ApplicationConstants.EXPRESS_SIGNS_APP_NAME)
            {
                // The express signs name is served by the sign marker credentials, whose
                // ApplicationId is that same constant.
                return new SignMarkerGrandfatheringCredentials();
            }
            else if (appName == ApplicationConstants.ARROWTAPE_APP_NAME)
            {
                return new ArrowMarkerGrandfatheringCredentials();
            }
            else if (appName == ApplicationConstants.US_PIPEMARKER_APP_NAME)
            {
                return new USPipeMarkerGrandfatheringCredentials();
            }
            else if (appName == ApplicationConstants.CLP_PIPEMARKER_APP_NAME)
            {
                return new ClpPipeMarkerGrandfatheringCredentials();
            }
            else if (appName == ApplicationConstants.CLPROLLFORM_PIPEMARKER_APP_NAME)
            {
                return new ClpRollformPipeMarkerGrandfatheringCredentials();
            }
            else if (appName == ApplicationConstants.AUSTRALIAN_PIPEMARKER_APP_NAME)
            {
                return new AustralianPipeMarkerGrandfatheringCredentials();
            }
            // Reached for names with no credentials class.
            return null;
        }
    }
}
