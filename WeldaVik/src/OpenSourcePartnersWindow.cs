/*
 * Shows a window listing open source authors and their packages, read from an XML file in a Data
 * folder beside the executing assembly. The constructor parses that file into author entries, each
 * holding its packages, and makes the list the window's data context. Links in the list open
 * through the system's default handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;
using TORVOVO.Presentation;
using PackageInformationTool;

namespace TORVOVO.Shell
{
    public partial class OpenSourcePartnersWindow : Window
    {
        // List view
        private readonly List<OpenSourceAuthorList> _openSourceMasterList = new List<OpenSourceAuthorList>();

        public OpenSourcePartnersWindow()
        {
            InitializeComponent();
            InitializeOpenSourcePartnerList();
            // The list is filled before it becomes the data context, because a plain List raises
            // no change notice for items added later.
            DataContext = _openSourceMasterList;
            Title = TORVOVO.Presentation.Properties.Resources.OpenSourcePartners;
        }

        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            Close();
        }
        
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Process.Start with the link's absolute URI hands it to the shell. Marking the event
            // handled stops any further navigation handling.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        #region Open Source Partners
        /// <summary>
        /// Each AuthorList element under the root becomes one author entry, and each of its Package
        /// elements becomes one package. Missing attributes fall back to placeholder text rather
        /// than failing.
        /// </summary>
        private void InitializeOpenSourcePartnerList()
        {
            //Authors list
            foreach (XElement element in OpenSourcePartnersReader().Root.Elements("AuthorList"))
            {
                OpenSourceAuthorList authorData = new OpenSourceAuthorList(element.Attribute("AuthorName")?.Value ?? "None");

                //Packages list
                foreach (XElement packageList in element.Elements("Package"))
                {
                    string name = packageList.Attribute("PackageName")?.Value ?? "No package name"; ;
                    string version = packageList.Attribute("Version")?.Value ?? "No version";
                    string url = packageList.Attribute("Url")?.Value ?? "";
                    
                    PackageInfo package = new PackageInfo(name, version, url);
                    authorData.PackageList.Add(package);
                }
                _openSourceMasterList.Add(authorData);
            }
        }

        /// <summary>
        /// Opensource Partner reader.
        /// </summary>
        /// <returns></returns>
        public static XDocument OpenSourcePartnersReader()
        {
            // Open Source Partners data are in this XML file.
            string openSourcePartnersXmlPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Data", "OpenSourcePartners.xml");

            // Ensure that the XML file exits.
            if (!File.Exists(openSourcePartnersXmlPath))
            {
                // A missing file throws here, and nothing on the constructor's path catches the
                // exception, so constructing the window fails too.
                throw new FileNotFoundException("File not found: " + openSourcePartnersXmlPath);
            }

            return XDocument.Load(openSourcePartnersXmlPath);
        }
        #endregion
    }
}
