// Written for the build: finds the culture's .chm help file beside the application (or in a given
// folder), falling back to the current UI culture and then to the default file, and opens it in the
// Windows help viewer; CloseChmHelp closes the viewers it opened.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace TORVOVO.Common.Components
{
    public static class ChmRunHelper
    {
        /// <summary>
        /// Viewers started by ViewChmHelp. CloseChmHelp closes them and empties the list. Every
        /// access locks the list, so opening and closing may happen on different threads.
        /// </summary>
        private static readonly List<Process> OpenedViewers = new List<Process>();

        public static string GetHelpFilePath(string prefix, string defaultFile, CultureInfo helpCulture, out string usedCulture)
        {
            var baseDir = Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location ?? Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            return GetHelpFilePath(prefix, defaultFile, baseDir, helpCulture, out usedCulture);
        }

        public static string GetHelpFilePath(string prefix, string defaultFile, string folder, CultureInfo helpCulture, out string usedCulture)
        {
            // The requested culture is tried first, then the current UI culture, and a null entry
            // is skipped. For example, prefix "Help_" with culture "de-DE" looks for
            // "Help_de-DE.chm" in the folder.
            foreach (var culture in new[] { helpCulture, CultureInfo.CurrentUICulture })
            {
                if (culture == null)
                {
                    continue;
                }

                var path = Path.Combine(folder ?? string.Empty, prefix + culture.Name + ".chm");
                if (File.Exists(path))
                {
                    usedCulture = culture.Name;
                    return path;
                }
            }

            // This is reported whenever no culture file exists, whatever the default file holds.
            usedCulture = "en-US";
            return Path.Combine(folder ?? string.Empty, defaultFile);
        }

        public static void ViewChmHelp(string helpFile, string topic)
        {
            // The "::/" suffix opens a topic inside the help file instead of its start page.
            var argument = string.IsNullOrEmpty(topic) ? helpFile : helpFile + "::/" + topic;
            var process = Process.Start(new ProcessStartInfo("hh.exe", "\"" + argument + "\"") { UseShellExecute = true });
            if (process != null)
            {
                lock (OpenedViewers)
                {
                    OpenedViewers.Add(process);
                }
            }
        }

        public static void CloseChmHelp()
        {
            lock (OpenedViewers)
            {
                foreach (var process in OpenedViewers)
                {
                    // A process that can no longer be queried is skipped, so the remaining viewers
                    // still get closed.
                    try
                    {
                        if (!process.HasExited)
                        {
                            process.CloseMainWindow();
                        }
                    }
                    catch (InvalidOperationException)
                    {
                    }
                }

                OpenedViewers.Clear();
            }
        }
    }
}
