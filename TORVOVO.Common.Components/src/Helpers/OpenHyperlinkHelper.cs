/*
 * Opens the application's compiled HTML help at a topic, and rewrites plain <Hyperlink> tags in
 * message strings so they carry a command binding or a web address. For help, the ApplicationBase
 * comes from the service locator and a culture-specific .chm file is picked from its Help folder,
 * falling back first to the bare language and then to English.
 */
using TORVOVO.Core;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using TORVOVO.Core.Services;

namespace TORVOVO.Common.Components.Helpers
{
    public class OpenHyperlinkHelper
    {
        public static void OpenHelpLink(string helpTopic)
        {
            var appBase = BWServiceLocator.Current.GetInstance<ApplicationBase>();
            // With no registered application there is no help folder to search, so the call
            // quietly does nothing.
            if (appBase is null)
            {
                return;
            }

            CultureInfo helpLanguage = appBase.Environment.CurrentCultureForHelp;
            string helpFilePath = GetHelpFilePath(appBase, helpLanguage);
            // GetHelpFilePath returns the en-US path without checking that it exists, so this
            // check is what keeps ShowHelp from running on a missing file.
            if (File.Exists(helpFilePath))
            {
                Help.ShowHelp(null, helpFilePath, HelpNavigator.Topic, helpTopic);
            }
        }

        public static string AddCommandToHyperlink(string msgWithHyperlink, string commandName)
        {
            string hyperlinkStart = "<Hyperlink>";
            string hyperlinkBindingString = "<Hyperlink Command=\"{Binding " + commandName + "}\">";
            // Replace rewrites every bare <Hyperlink>, while a tag that already has attributes
            // does not match and stays as it is.
            if (msgWithHyperlink.Contains(hyperlinkStart))
                msgWithHyperlink = msgWithHyperlink.Replace(hyperlinkStart, hyperlinkBindingString);
            return msgWithHyperlink;
        }

        public static string AddCommandToHyperlink(string msgWithHyperlink, string commandName, string commandParameter)
        {
            string hyperlinkStart = "<Hyperlink>";
            // The parameter goes inside braces as given, so passing "Binding Item" yields
            // CommandParameter="{Binding Item}".
            string hyperlinkBindingString = "<Hyperlink Command=\"{Binding " + commandName + "}\" CommandParameter=\"{" + commandParameter + "}\">";
            if (msgWithHyperlink.Contains(hyperlinkStart))
                msgWithHyperlink = msgWithHyperlink.Replace(hyperlinkStart, hyperlinkBindingString);

            return msgWithHyperlink;
        }


        public static string AddWebsiteToHyperlink(string msgWithHyperlink, string siteURL)
        {
            string hyperlinkStart = "<Hyperlink>";
            string hyperlinkBindingString = "<Hyperlink NavigateUri=\"" + siteURL + "\">";
            if (msgWithHyperlink.Contains(hyperlinkStart))
                msgWithHyperlink = msgWithHyperlink.Replace(hyperlinkStart, hyperlinkBindingString);
            return msgWithHyperlink;
        }

        private static string GetHelpFilePath(ApplicationBase appBase, CultureInfo culture)
        {
            string twoLetterCode = culture.IetfLanguageTag;

            // The doubled braces leave a {0} placeholder, so an Id of X gives XHelp_{0}.chm.
            string helpFileName = $"{appBase.Id}Help_{{0}}.chm";
            string helpDirPath = Path.Combine(appBase.ApplicationDir, "Help");
            string helpFilePath = Path.Combine(helpDirPath, string.Format(helpFileName, twoLetterCode));

            if (File.Exists(helpFilePath))
            {
                return helpFilePath;
            }

            // Example: if the de-DE file is absent, the code tries the de file next, then the
            // en-US path.
            if (twoLetterCode.Contains("-"))
            {
                twoLetterCode = twoLetterCode.Substring(0, 2);
                helpFilePath = Path.Combine(helpDirPath, string.Format(helpFileName, twoLetterCode));
                if (File.Exists(helpFilePath))
                {
                    return helpFilePath;
                }
            }

            return Path.Combine(helpDirPath, string.Format(helpFileName, "en-US"));
        }
    }
}
