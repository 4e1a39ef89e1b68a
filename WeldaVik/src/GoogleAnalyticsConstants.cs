using System;
using System.Linq;

namespace TORVOVO.Shell
{
    /// <summary>
    /// Values are sent as event names to the analytics service; changing one splits its history
    /// under a new name.
    /// </summary>
    public static class GoogleAnalyticsConstants
    {
        /// <summary>
        /// Same text as ActionCategoryShell.
        /// </summary>
        public const string ShellAppName = @"WeldaVik";
        public const string UserOptsInToPIIViaSettings = @"Opts in to PII via Shell settings";
        public const string UserOptsOutOfPIIViaSettings = @"Opts out of PII via Shell settings";
        /// <summary>
        /// The App category for Shell Events.
        /// </summary>
        public const string ActionCategoryShell = @"WeldaVik";

        /// <summary>
        /// Category to send to GA for App Launch's country's location
        /// </summary>
        public const string AppLaunchCountry = @"App Launch Country";
        /// <summary>
        /// Category to send to GA for App Launch's region's location
        /// </summary>
        public const string AppLaunchRegion = @"App Launch Region";
        /// <summary>
        /// Category to send to GA for App Launch's city's location
        /// </summary>
        public const string AppLaunchCity = @"App Launch City";
        /// <summary>
        /// Category to send to GA for App Launch's latitude
        /// </summary>
        public const string AppLaunchLatitude = @"App Launch Latitude";
        /// <summary>
        /// Category to send to GA for App Launch's longitude
        /// </summary>
        public const string AppLaunchLongitude = @"App Launch Longitude";

        /// <summary>
        /// This is used along with Application Package Id to Send Application Download Event to GA
        /// </summary>
        public const string AppStoreAppNameEvent = @"AppStore. Download application";

        /// <summary>
        /// This is used along with Application Package Id to Send Application Update Event to GA
        /// </summary>
        public const string AppUpdatedEvent = @"Application updated.";

        /// <summary>
        /// This is used along with Layout Pack Id to Send LayoutPack Update Event to GA
        /// </summary>
        public const string LayoutPackUpdatedEvent = "LayoutPack updated.";

        /// <summary>
        /// Setting of Language Custom Event
        /// </summary>
        public const string SettingsLanguageEvent = "Settings. Language changed";

        /// <summary>
        /// Change Default Location Path Settings Custom Event
        /// </summary>
        public const string ChangeDafaultLocationEvent = "Settings. Default location path changed";

        /// <summary>
        /// This is used to send Trial Events when there are Trial Apps in VELMENIX instance
        /// </summary>
        public const string LicenseExpiredEvent = "License trial period expired";

        /// <summary>
        /// This is used to send Trial Events when there are Licenses activated on VELMENIX instance
        /// </summary>
        public const string LicenseActivatedEvent = "License is activated";

        /// <summary>
        /// This is used to Send LicenseID in GA Trial Custom Events
        /// </summary>
        public const string LicenseIdEvent = "License Id";

        /// <summary>
        /// Delete Application from VELMENIX custom Event
        /// </summary>
        public const string AppRemovedEvent = "Application removed";

        /// <summary>
        /// Release Notes opened in VELMENIX custom Event
        /// </summary>
        public const string ReleaseNoteEvent = "Release Notes opened";

        /// <summary>
        /// Knowledge base link clicked custom Event
        /// </summary>
        public const string KnowledgeBaseClickedEvent = "Knowledge base link clicked";

        /// <summary>
        /// Self-serve portal link clicked custom Event
        /// </summary>
        public const string SelfServeClickedEvent = "Self-serve portal link clicked";

        /// <summary>
        /// License Activation Wizard Screen
        /// </summary>
        public const string LicenseActivationScreen = "License Activation Wizard Screen";

        /// <summary>
        /// Transfer License Dialog
        /// </summary>
        public const string TransferLicenseDialog = "Transfer License Dialog";

        /// <summary>
        /// License Activation Error Custom Event
        /// </summary>
        public const string LicenseActivationErrorEvent = "Activation error";

        /// <summary>
        /// License Activation Error Invalid License ID or Password
        /// </summary>
        public const string InvalidIdOrPassword = "Invalid license ID or password";

        /// <summary>
        /// License Activation Error No Licenses Remaining
        /// </summary>
        public const string NoLicenseRemain = "No licenses remaining";

        /// <summary>
        /// Abandoned Purchase Custom Event before Place Order
        /// </summary>
        public const string InitiatedPurchaseEvent = "Initiated purchase but abandoned before Place Order";

        /// <summary>
        /// Abandoned Purchase Custom Event after Place Order is clicked
        /// </summary>
        public const string AbandonedPurchaseEvent = "Purchase abandoned at Place Order.";

        /// <summary>
        /// App purchased and Activate Now chosen
        /// </summary>
        public const string PurchaseCompleteActivateNowEvent = "App purchased. Activate now";

        /// <summary>
        /// App purchased but activation abandoned
        /// </summary>
        public const string PurchaseCompleteActivateLaterEvent = "App purchased. Activation abandoned";

        /// <summary>
        /// Activated By Activate Now Path Event
        /// </summary>
        public const string ActivatedByActivateNow = "App activated through Activate Now after purchase.";

        /// <summary>
        /// Activated Without Online Purchase
        /// </summary>
        public const string ActivatedWithoutOnlinePurchase = "App activated without online purchase";

        /// <summary>
        /// Abandoned Activation Path Event when activating app(s) by clicking Activate Now Button
        /// </summary>
        public const string AbandonedActivationOnActivateNowPath = "App activation abandoned on activate now path.";

        /// <summary>
        /// License Offline Activation is Used Event
        /// </summary>
        public const string LicenseOfflineActivationEvent = "Offline activation process used";

        /// <summary>
        /// Used Offline Activation Process
        /// </summary>
        public const string OfflineActivationUsed = "Offline activation process used";

        /// <summary>
        /// Count of Apps that are purchased and downloaded
        /// </summary>
        public const string AppsPurchasedAndDownloaded = "Apps are purchased and downloaded.";

        /// <summary>
        /// Count of Apps that are Purchased but not downloaded
        /// </summary>
        public const string AppsPurchasedButNotDownloaded = "Apps are purchased but not downloaded.";

        /// <summary>
        /// About Box is Opened on Tools on Launch Window
        /// </summary>
        public const string AboutWindowOpened = "About Window Opened";

        /// <summary>
        /// Copy to Clipboard is triggered
        /// </summary>
        public const string VersionInfoExported = "Version Info Exported";

        /// <summary>
        /// Fips State when Shell is Launched for the first time.
        /// </summary>
        public const string FIPSStateUponLaunchEvent = "FIPS is enabled";

        /// <summary>
        /// This is used along with Layout Pack Package Id to Send Layout Pack Download Event to GA
        /// </summary>
        public const string AppStoreLayoutPackInstalled = "AppStore. Download layout pack";

        /// <summary>
        /// This is used to Send Layout pack Downloaded on VELMENIX instance
        /// </summary>
        public const string ShellLayoutPackInstalledFromWebsiteEvent = "Install layout pack";

        /// <summary>
        /// This events includes details on if duplicate addin was attempted to add
        /// </summary>
        public const string DuplicateAddinEvent = "Duplicate addin attempted to add";

        /// <summary>
        /// This event keeps track of App Info Tooltip Interactions.
        /// </summary>
        public const string AppInfoToolClickedEvent = "Info Tooltip Displayed for App";

        /// <summary>
        /// This is used to send printer status found changes 
        /// </summary>
        public const string PrinterUpdateAvailable = "Printer Update Available";

        /// <summary>
        /// This is used to send Privacy Link Clicked GA Event
        /// </summary>
        public const string PrivacyLinkClicked = "Privacy_Link_Clicked";

        /// <summary>
        /// This is used to send Notification Window Opened GA Event
        /// </summary>
        public const string NotificationWindowOpened = "Notification_Window_Opened";

        /// <summary>
        /// This is used to send Notification Email Submission GA Event
        /// </summary>
        public const string NotificationEmailSubmission = "Notification_Email_Submission";

        /// <summary>
        /// This is used to send Notification Viewed GA Event
        /// </summary>
        public const string NotificationViewed = "Notification_Viewed";

        /// <summary>
        /// VELMENIX Feedback Event - Feedback window closed using X button
        /// </summary>
        public const string VelmenixFeedbackWindowClosed = "VELMENIX_Feedback_Window_Closed";

        /// <summary>
        /// VELMENIX Feedback Event - Submit button on feedback window clicked
        /// </summary>
        public const string VelmenixFeedbackSubmitButtonClicked = "VELMENIX_Feedback_Submit_Button_Clicked";

        /// <summary>
        /// VELMENIX Feedback Event - optionally provide email address along with feedback comments
        /// </summary>
        public const string VelmenixFeedbackEmailProvidedOnSubmit = "VELMENIX_Feedback_Email_Provided";

    }
}
