/*
 * Code-behind for an About window that fills two text blocks from the running assembly: its
 * version number, and a month and year taken from the creation time of the assembly file.
 */
using System.Reflection;
using TORVOVO.Presentation;
using Application = System.Windows.Application;

namespace TORVOVO.NetworkPrinters.App
{    
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : CustomizableChromeWindow
    {
        public AboutWindow()
        {
            this.InitializeComponent(); 
            
            // The creation time of the assembly file on disk serves as the release date, so
            // copying or reinstalling the file can change what is shown.
            var releaseDate = this.GetAppReleaseDate();

            // Assigns the version based off Assembly Attribute
            this.txtVersion.Text = this.GetAppVersion().ToString();
            this.txtReleaseDate.Text = $"{System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(releaseDate.Month)} {releaseDate.Year}";
        }

        private System.DateTime GetAppReleaseDate()
        {
            return System.IO.File.GetCreationTime(Assembly.GetExecutingAssembly().Location);
        }

        private System.Version GetAppVersion()
        {
            if (this._assembly == null)
            {
                this._assembly = Assembly.GetExecutingAssembly();
            }

            if (this._assembly != null)
            {
                return this._assembly.GetName().Version;
            }
        
            // This fallback version prints as "0.0".
            return new System.Version();
        }

        private Assembly _assembly;
    }
}
