/*
 * Reads the feedback endpoint from appSettings and picks the function key that goes with it.
 */
using System;
using System.Configuration;
using System.Linq;

namespace TORVOVO.Shell.Dialogs.FeedbackDialog
{
    public static class UrlAndKey
    {
        private const string FeedbackXFunctionsKeyNonProd = @"<FEEDBACK_FUNCTIONS_KEY_NONPROD>";
        private const string FeedbackXFunctionsKeyProd = @"<FEEDBACK_FUNCTIONS_KEY_PROD>";

        public static void GetUrlAndKey(out string url, out string key)
        {

            // Forces the next read to come from the config file rather than the cached section, so
            // an edited URL is seen without restart.
            ConfigurationManager.RefreshSection(@"appSettings");
            url = ConfigurationManager.AppSettings["VelmenixCustomerFeedbackUrl"];

            // The non-production key is the default; a null URL keeps it.
            key = FeedbackXFunctionsKeyNonProd;

            // Quick and dirty mechanism: Intended as temporary
            if ( (url != null) && url.ToUpperInvariant().Contains(@"PROD"))
            {
                // Chosen by a case-insensitive substring test, so any URL containing prod in any
                // letter case gets this key.
                key = FeedbackXFunctionsKeyProd;
            }
        }
    }
}
