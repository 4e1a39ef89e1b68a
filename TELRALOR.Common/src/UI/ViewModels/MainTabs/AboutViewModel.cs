/*
 * Backs the About tab, which shows the selected printer's details, regional tech support links and
 * third-party package licenses, and saves printer logs as a support report. AboutInformation is
 * refreshed on each PrinterSelectedEvent, and the support link map is rebuilt on each
 * LanguageUpdatedEvent. ReportUri checks each clicked link against the loaded license URLs, then
 * the user manual, then the quick start guide, then the support links, and sends analytics only
 * for a match. LoadThirdPartyInfoAsync has to run before third-party clicks can be recognised,
 * because it fills the URL lookup those clicks are checked against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Services;
using TELRALOR.Common.Interfaces.UI;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Objects.Printer;
using TELRALOR.Common.Objects.ServiceHelpers;
using TELRALOR.Common.Services;
using TORVOVO.Core.Application;
using Prism.Events;
using Prism.Mvvm;

namespace TELRALOR.Common.UI.ViewModels.MainTabs
{
    public class AboutViewModel : BindableBase, IFolderBrowser, ISaver, IMessageContext, IThirdPartyDataContext, IUriReporter, ICloseTracker
    {
        private AboutInformation _aboutInformation;
        private IPrintEngineService PrintEngineService { get; set; }
        private IFileIO FileIO { get; set; }
        private IAnalyticsService AnalyticsService { get; set; }

        public AboutInformation AboutInformation
        {
            get => _aboutInformation;
            set => SetProperty(ref _aboutInformation, value);
        }

        public string UserManualUri
        {
            get => _userManualUri;
            set => SetProperty(ref _userManualUri, value);
        }

        public string QuickStartUri
        {
            get => _quickStartUri;
            set => SetProperty(ref _quickStartUri, value);
        }

        public Dictionary<string, string> TechSupportLinks
        {
            get => _techSupportLinks;
            set => SetProperty(ref _techSupportLinks, value);
        }

        public string WaitingMessage => TranslationService.Instance["AboutTabReportProcessing"];

        /// <summary>
        /// Maps each translated region name, as used for the keys of TechSupportLinks, to a fixed
        /// English label for analytics. The translations are read only once, when the instance is
        /// built.
        /// </summary>
        private readonly Dictionary<string, string> _techSupportAnalyticsLabels = new Dictionary<string, string>()
        {
            {TranslationService.Instance["AboutTabTechSupportUnitedStates"], "United States"},
            {TranslationService.Instance["AboutTabTechSupportCanada"], "Canada"},
            {TranslationService.Instance["AboutTabTechSupportMexico"], "Mexico"},
            {TranslationService.Instance["AboutTabTechSupportLatinAmerica"], "Latin America"},
            {TranslationService.Instance["AboutTabTechSupportEurope"], "Europe"},
            {TranslationService.Instance["AboutTabTechSupportAustralia"], "Australia"},
            {TranslationService.Instance["AboutTabTechSupportAsiaPacific"], "Asia Pacific"}
        };

        private string _messageBoxHeader;
        private string _messageBoxMessage;
        private ThirdPartyInfo _thirdPartyInfo;
        /// <summary>
        /// Maps license URL to package name and is filled by LoadThirdPartyInfoAsync. Until then it
        /// is empty, so ReportUri goes on to the other link checks.
        /// </summary>
        private Dictionary<string, string> _thirdPartyLinkInfo = new Dictionary<string, string>();

        public string MessageBoxHeader
        {
            get => _messageBoxHeader;
            set => SetProperty(ref _messageBoxHeader, value);
        }

        public string MessageBoxMessage
        {
            get => _messageBoxMessage;
            set => SetProperty(ref _messageBoxMessage, value);
        }

        public ThirdPartyInfo ThirdPartyInfo
        {
            get => _thirdPartyInfo;
            set => SetProperty(ref _thirdPartyInfo, value);
        }

        /// <summary>
        /// Target folder for the support report, which starts as the user's personal documents
        /// folder.
        /// </summary>
        public string FolderPath { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        private string _userManualUri = "http://www.google.com";
        private string _quickStartUri = "https://www.labelmaker.example/";
        private Dictionary<string, string> _techSupportLinks =  new Dictionary<string, string>();

        /// <summary>
        /// Initialized without an event aggregator for designer compatibility.
        /// </summary>
        public AboutViewModel()
        {
            // Sample printer details so the designer view has something to show.
            AboutInformation = new AboutInformation()
            {
                PrintDriverName = "Driver", 
                PrintDriverVersion = "(1.0.4.23)", 
                FirmwareVersion = "1.0", 
                LabelLibraryVersion = "2.3", 
                PrinterSerialNumber = "NOT SET",
                AppVersion = "0.5"
            };

            // Sample vendor groups holding three packages in all, for the designer's third-party
            // list.
            ThirdPartyInfo = new ThirdPartyInfo()
            {
                Packages = new Dictionary<string, PackageInfo[]>()
            };

            ThirdPartyInfo.Packages.Add("Microsoft", new PackageInfo[]
            {
                new PackageInfo() {PackageName = "Package 1", Version = "3.56.1", LicenseUrl = "http://google.com"},
                new PackageInfo() {PackageName = "Package 2", Version = "1.0.0", LicenseUrl = "https://www.labelmaker.example/"}
            });

            ThirdPartyInfo.Packages.Add("Banner, Stark, and Rogers", new PackageInfo[]
            {
                new PackageInfo() {PackageName = "Package 3", Version = "6.1.6", LicenseUrl = "http://google.com"}
            });

            UpdateTechSupportLinks();
        }

        public AboutViewModel(
            IEventAggregator eventAggregator,
            IPrintEngineService engineService,
            IFileIO fileIO,
            IAnalyticsService analyticsService)
        {
            PrintEngineService = engineService;
            FileIO = fileIO;
            AnalyticsService = analyticsService;

            // These subscriptions keep AboutInformation in step with the selected printer and
            // rebuild the translated support links after a language change.
            eventAggregator.GetEvent<PrinterSelectedEvent>().Subscribe(PrinterSelectionReceived);
            eventAggregator.GetEvent<LanguageUpdatedEvent>().Subscribe(UpdateTechSupportLinks);

            // Falls back to an empty AboutInformation when there is no engine service, no selected
            // printer or no details, so the property is not null after construction.
            AboutInformation = PrintEngineService?.SelectedPrinterInfo?.AboutInformation ?? new AboutInformation();
            UpdateTechSupportLinks();
        }

        /// <summary>
        /// Assigns a new dictionary instead of editing the current one, so the setter raises a
        /// change notification and the view re-reads the region names in the current language.
        /// </summary>
        private void UpdateTechSupportLinks() => TechSupportLinks = new Dictionary<string, string>()
        {
            {TranslationService.Instance["AboutTabTechSupportUnitedStates"], "labelmaker.example/techsupport"},
            {TranslationService.Instance["AboutTabTechSupportCanada"], "labelmaker-canada.example/contact-us"},
            {TranslationService.Instance["AboutTabTechSupportMexico"], "labelmaker-mexico.example/es-mx/contacto"},
            {TranslationService.Instance["AboutTabTechSupportLatinAmerica"], "labelmaker-latam.example/es-mx/soporte-técnico"},
            {TranslationService.Instance["AboutTabTechSupportEurope"], "labelmaker-europe.example/services"},
            {TranslationService.Instance["AboutTabTechSupportAustralia"], "labelmaker-australia.example/technical-support"},
            {TranslationService.Instance["AboutTabTechSupportAsiaPacific"], "labelmaker-global.example/landing-pages/global-landing-page"}
        };

        /// <summary>
        /// Writes printer logs into FolderPath on a pool thread and returns true only when FileIO
        /// gives back a non-blank output path. On success it records a "Yes" support report event
        /// and fills the message box texts. On failure it returns false and leaves those texts
        /// unchanged.
        /// </summary>
        public async Task<bool> SaveAsync()
        {
            return await Task.Run(async () =>
            {
                var outputPath = await FileIO.SavePrinterLogsAsync(FolderPath);
                if (string.IsNullOrWhiteSpace(outputPath))
                {
                    return false;
                }

                AnalyticsService?.TrackEvent("About_Support report generated", "Yes");

                MessageBoxHeader = TranslationService.Instance["AboutTabReportCreatedHeader"];
                // The success text gets a line break as format argument 0 and the folder path as
                // argument 1.
                MessageBoxMessage = string.Format(
                    TranslationService.Instance["AboutTabReportSuccessfulMessage"],
                    Environment.NewLine,
                    FolderPath);

                return true;
            });
        }

        /// <summary>
        /// Loads the package list, then flattens all vendor groups into one URL-to-name map. For
        /// example, groups holding two packages and one package give three entries. Two packages
        /// that share a license URL make ToDictionary throw.
        /// </summary>
        public async Task LoadThirdPartyInfoAsync()
        {
            ThirdPartyInfo = await FileIO.LoadThirdPartyInfoAsync();

            _thirdPartyLinkInfo = ThirdPartyInfo.Packages.SelectMany(p => p.Value)
                .ToDictionary(p => p.LicenseUrl, p => p.PackageName);

            AnalyticsService?.TrackEvent("Open_Source_Partners_Opened");
        }

        /// <summary>
        /// Runs on a pool thread, and any exception, including one from a null uri, is logged here
        /// instead of reaching the caller.
        /// </summary>
        public async Task ReportUri(Uri uri)
        {
            await Task.Run(() =>
            {
                try
                {
                    var link = uri.ToString();
                    if (_thirdPartyLinkInfo.TryGetValue(link, out var partner))
                    {
                        AnalyticsService?.TrackEvent("Open_Source_Partners_Clicked", partner);
                    }
                    else if (link.Equals(UserManualUri, StringComparison.OrdinalIgnoreCase))
                    {
                        AnalyticsService?.TrackEvent("About_Printer Guide accessed", "User manual");
                    }
                    else if (link.Equals(QuickStartUri, StringComparison.OrdinalIgnoreCase))
                    {
                        AnalyticsService?.TrackEvent("About_Printer Guide accessed", "Quick start guide");
                    }
                    else
                    {
                        // Looks up the region name from the URL, ignoring case. When nothing
                        // matches, FirstOrDefault returns a default pair whose Key is null.
                        var region = TechSupportLinks.FirstOrDefault(l => l.Value.Equals(link, StringComparison.OrdinalIgnoreCase)).Key;
                        // Converts the translated region name into its fixed English label, so
                        // analytics values stay the same in every UI language.
                        if (_techSupportAnalyticsLabels.TryGetValue(region, out var subRegion))
                        {
                            AnalyticsService?.TrackEvent("About_Tech support link clicked", subRegion);
                        }
                    }
                }
                catch (Exception e)
                {
                    this.GetLogger().Error("Error sending URL click event to Analytics.", e);
                }
            });
        }

        /// <summary>
        /// Records that the tab closed without a support report, the "No" counterpart of the event
        /// sent by SaveAsync.
        /// </summary>
        public async Task TrackOnClose()
        {
            await Task.Run(() =>
            {
                AnalyticsService?.TrackEvent("About_Support report generated", "No");
            });
        }

        /// <summary>
        /// Uses the same fallback as the constructor and runs again each time a printer is
        /// selected.
        /// </summary>
        private void PrinterSelectionReceived()
        {
            AboutInformation = PrintEngineService?.SelectedPrinterInfo?.AboutInformation ?? new AboutInformation();
        }
    }
}
