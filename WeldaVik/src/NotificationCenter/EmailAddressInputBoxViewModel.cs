/*
 * Backs an email entry box. InputText holds the typed address and drives the clear-button
 * visibility flag, and two commands expose clearing and submitting. Submitting first checks the
 * command parameter: a boxed true records a failed submission and stops without touching the text.
 * Otherwise the lowercased address is sent, together with form, site, region, software and
 * analytics client values, as query parameters of a GET request to a fixed tracking URL, and the
 * box is then cleared whatever the outcome. Empty input and success are reported to analytics,
 * while exceptions are only logged.
 */
using log4net;
using TORVOVO.Core;
using TORVOVO.Core.Application;
using PrintEngine.UI.Common;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Web;

namespace TORVOVO.Shell.NotificationCenter
{
    public class EmailAddressInputBoxViewModel: INotifyPropertyChanged
    {
        #region Fields
        private ILog _logger;
        private IAnalyticsService _analyticService;
        private string _inputText = string.Empty;
        private bool _shouldClearTextButtonBeVisible = false;

        #region Eloqua form post params
        /// <summary>
        /// Keys and fixed values for the form submission; SendEmailCaptureToEloqua adds them to the
        /// tracking URL's query string rather than sending them as HTTP headers.
        /// </summary>
        private const string EloquaFormNameHeader = "elqFormName";
        private const string EloquaSiteIDHeader = "elqSiteID";
        private const string EloquaEmailHeader = "EmailAddress";
        private const string EloquaRegionHeader = "Region";
        private const string EloquaSoftwareHeader = "SoftwareName";
        private const string EloquaUserIDHeader = "WeldaVikUserID";
        private const string EloquaTrackingUrl = "https://tracking.example/e/f2.aspx";
        private const string EloquaFormNameValue = "BNASoftware_ePlan_Signup";
        private const string EloquaSiteIDValue = "YOUR_ELOQUA_SITE_ID";
        private const string EloquaSoftwareValue = "velmenix";
        #endregion
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Properties
        /// <summary>
        /// A different value raises change notification and then recomputes the clear-button flag:
        /// "a" makes it true, while " " or "" makes it false. Assigning the same value does
        /// nothing.
        /// </summary>
        public string InputText
        {
            get => _inputText;
            set
            {
                if (_inputText != value)
                {
                    _inputText = value;
                    OnPropertyChanged(nameof(InputText));

                    ShouldClearTextButtonBeVisible = !string.IsNullOrWhiteSpace(_inputText);
                }
            }
        }

        /// <summary>
        /// Notifies only when the value actually changes, so the InputText setter can assign it on
        /// every edit without raising duplicate events.
        /// </summary>
        public bool ShouldClearTextButtonBeVisible
        {
            get => _shouldClearTextButtonBeVisible;
            set
            {
                if (_shouldClearTextButtonBeVisible != value)
                {
                    _shouldClearTextButtonBeVisible = value;
                    OnPropertyChanged(nameof(ShouldClearTextButtonBeVisible));
                }
            }
        }
        #endregion

        #region RelayCommands
        public RelayCommand ClearSearchTextCommand { get; set; }

        /// <summary>
        /// The parameter object is passed through unchanged to SendEmailCapture, which treats a
        /// boxed true specially.
        /// </summary>
        public RelayCommand<object> SendEmailToEloqua { get; set; }
        #endregion

        public EmailAddressInputBoxViewModel()
        {
            // The logger is keyed by the view type, not by this view model.
            _logger = BWServiceLocator.Current.GetLogger<EmailAddressInputBox>();
            _analyticService = BWServiceLocator.Current.GetAnalyticsService();

            ClearSearchTextCommand = new RelayCommand(ClearSearchTextExecute);

            SendEmailToEloqua = new RelayCommand<object>((parameter) => { SendEmailCapture(parameter); });
        }
    
        private void ClearSearchTextExecute(object parameter)
        {
            ClearText();
        }
    
        private void ClearText()
        {
            InputText = string.Empty;
        }

        /// <summary>
        /// A parameter that is a boxed bool true ends here with a failed-submission event and
        /// leaves the text in place. Null, false or any other object goes on to submit and then
        /// clear.
        /// </summary>
        private void SendEmailCapture(object parameter)
        {
            if (parameter is bool hardwareError && 
               hardwareError)
            {
                _analyticService.TrackEvent("Notification_Email_Submission", "false");
                return;
            }
            SendEmailCaptureToEloqua();
            // Runs after every submission attempt, including empty input and failures, because
            // SendEmailCaptureToEloqua handles its own exceptions.
            ClearText();
        }

        private void SendEmailCaptureToEloqua()
        {
            // Reads the text once, so the same value is checked and sent.
            string enteredEmail = InputText;
            if (string.IsNullOrWhiteSpace(enteredEmail))
            {
                _analyticService.TrackEvent("Notification_Email_Submission", "false");
                return;
            }

            try
            {
                // Region from the current system settings; its EnglishName is sent as the region
                // value.
                RegionInfo CurrentCultureRegionInfo = RegionInfo.CurrentRegion;

                //Some computers's (Ex: Win 7) Systems do not support TLS1.2 by default. TLS1.2 is required for Eloqua Gateway to pass email addresses. 
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Any query already on the fixed URL is parsed into the collection, so the added
                // keys merge with it instead of replacing it.
                var uriBuilder = new UriBuilder(EloquaTrackingUrl);
                var query = HttpUtility.ParseQueryString(uriBuilder.Query);

                // Add new params to the collection
                query[EloquaFormNameHeader] = EloquaFormNameValue;
                query[EloquaSiteIDHeader] = EloquaSiteIDValue;
                // Lowercased using the current culture's rules before sending.
                query[EloquaEmailHeader] = enteredEmail.ToLower();
                query[EloquaRegionHeader] = CurrentCultureRegionInfo.EnglishName;
                query[EloquaSoftwareHeader] = EloquaSoftwareValue;
                query[EloquaUserIDHeader] = _analyticService.GetClientId();

                // The collection's ToString URL-encodes keys and values, so a plus sign or space
                // in the address is escaped in the final URL.
                uriBuilder.Query = query.ToString();
                var urlWithEmail = uriBuilder.ToString();

                using (HttpClient httpClient = new HttpClient())
                {
                    // Blocks the calling thread until the GET completes. The response is not read,
                    // so any completed request leads to the success event below.
                    var response = httpClient.GetAsync(urlWithEmail).Result;
                }

                _analyticService.TrackEvent("Notification_Email_Submission", "true");

            }
            catch (Exception ex)
            {
                // Only the exception message is logged, and no analytics event is recorded on this
                // path.
                _logger.Error($"Failed to send email to Eloqua from the Notification Center:  {ex.Message}");
            }
        }

        #region Private Methods
        /// <summary>
        /// With no subscribers the event is null and nothing is raised.
        /// </summary>
        private void OnPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion
    }
}
