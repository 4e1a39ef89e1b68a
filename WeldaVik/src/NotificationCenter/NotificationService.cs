/*
 * Builds the content of the notification center. LoadNotificationsAsync reads the user's view
 * history from an XML file, adds a built-in default notification, and, when online, adds remote
 * notifications filtered by date window and environment; it then marks the ones already seen,
 * sorts them and parses each into a WPF element from embedded or downloaded XAML.
 * GetViewableNotifications and the two Should... checks read the state that this load leaves in
 * the shared lists, so the load must run first. Calling the load again appends to those lists
 * instead of replacing them. UpdateStateOfNotificationsAfterViewing records unseen notifications
 * in the history file, and RetrieveRemoteConfigurationAsync picks the bell icon path, falling back
 * to the embedded image.
 */
using AppStoreServiceDtos;
using log4net;
using TORVOVO.Core;
using TORVOVO.Shell.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Serialization;

namespace TORVOVO.Shell.NotificationCenter
{
    public class NotificationService
    {
        private readonly ProductEnvironment _productEnvironment = BWServiceLocator.Current.GetInstance<ProductEnvironment>();

        /// <summary>
        /// A manifest resource name follows the pattern default namespace plus folder path plus
        /// file name, so moving or renaming the embedded file breaks loading the default
        /// notification.
        /// </summary>
        private const string DefaultNotificationEmbeddedFileName = "TORVOVO.Shell.NotificationCenter.DefaultNotification.DefaultNotification.txt";

        private const string UsersSettingsFolder = "Users Settings";

        private const string NotificationHistoryFileSuffix = ".NotificationHistory.xml";

        private const string TestRemoteConfigFileName = "VelmenixRemoteConfigurations.json";

        private const string TestRemoteConfigKey = "Velmenix_Notifications_BellIcon";

        // Default embedded bell icon source path used when remote icon cannot be loaded.
        private const string EmbeddedBellIconPath = "/Images/ic_notifications_bell_filled.png";

        /// <summary>
        /// Base for the remote configuration file, and the prefix every remote notification XAML
        /// URL must start with before it is downloaded.
        /// </summary>
        private const string VelmenixNotificationsBlobEndPoint = "https://notifications-storage.example/velmenix-notifications/";

        public string NotificationHistoryFilePath { get; set; }

        private List<Notification> _availableNotifications;
        private List<System.Windows.UIElement> _viewableNotifications;
        /// <summary>
        /// Starts as the embedded icon, so RetrieveRemoteConfiguration returns a usable path even
        /// before the async retrieval has run.
        /// </summary>
        private string _notificationsIconImageSource = EmbeddedBellIconPath;

        private List<NotificationHistoryItem> _notificationHistoryItems;

        public NotificationService()
        {
            var userNotificationsSettingsFolder = Path.Combine(_productEnvironment.AddinsCommonDataPath, UsersSettingsFolder);
            // Gives one history file per Windows user name, for example
            // "<AddinsCommonDataPath>\Users Settings\<user>.NotificationHistory.xml"; this
            // constructor does not create that folder.
            NotificationHistoryFilePath = Path.Combine(userNotificationsSettingsFolder, Environment.UserName + NotificationHistoryFileSuffix);
            _availableNotifications = new List<Notification>();
            _viewableNotifications = new List<System.Windows.UIElement>();
            _notificationHistoryItems = new List<NotificationHistoryItem>();
        }

        /// <summary>
        /// The order matters: history must be loaded before SetViewStatusOfNotifications compares
        /// against it, the default notification must be added before sorting so it is placed with
        /// the rest, and sorting must come before the elements are created so the view list follows
        /// that order.
        /// </summary>
        public async Task LoadNotificationsAsync()
        {
            LoadNotificationsHistory();
            LoadDefaultNotification();
            await GetNotificationsFromAzureAsync();
            SetViewStatusOfNotifications();
            OrderAvailableNotifications();
            await CreateViewableNotificationsAsync();
        }

        public List<System.Windows.UIElement> GetViewableNotifications()
        {
            return _viewableNotifications;
        }

        private async Task CreateViewableNotificationsAsync()
        {
            if (_viewableNotifications == null)
            {
                _viewableNotifications = new List<System.Windows.UIElement>();
            }

            // A null result means the XAML URL was rejected and is skipped. Any other failure
            // inside the conversion still yields a blank element, which is added.
            foreach (var notification in _availableNotifications)
            {
                // Recognition is by name, case-insensitive, so any notification named "Default" is
                // built from the embedded XAML instead of its URL.
                var isDefaultNotification = notification.Name.Equals("Default", StringComparison.InvariantCultureIgnoreCase);
                var xamlUiElement = await ConvertNotificationToUIElementAsync(notification, isDefaultNotification);
                if (xamlUiElement != null)
                {
                    _viewableNotifications.Add(xamlUiElement);
                }
            }
        }

        private void LoadDefaultNotification()
        {
            // As a P1 notification with a fixed Id, it forces the window open until that Id
            // appears in the history file, and after that it stays marked as viewed.
            var defaultNotification = new Notification
            {
                Name = "Default",
                Priority = NotificationPriority.P1,
                IsProdNotification = true,
                StartDate = new DateTime(2025, 1, 1),
                Id = new Guid("3B16B4B3-DE19-434F-ADAC-D4E797AEC396"),
                XamlFileUrl = string.Empty
            };

            if (_availableNotifications == null)
            {
                _availableNotifications = new List<Notification>();
            }

            _availableNotifications.Add(defaultNotification);
        }

        public void UpdateStateOfNotificationsAfterViewing()
        {
            // Must run before the flags are set below, because it selects the notifications whose
            // HasBeenViewed is still false; with the order swapped, nothing new would be saved.
            UpdateNotificationsHistory();
            foreach (var notification in _availableNotifications)
            {
                notification.HasBeenViewed = true;
            }
        }

        public bool ShouldForceOpenNotificationCenterWindow()
        {
            return _availableNotifications.Any(x => !x.HasBeenViewed && x.Priority == NotificationPriority.P1);
        }

        /// <summary>
        /// True only when some unviewed P2 exists and no unviewed P1 does; with one of each
        /// unviewed the result is false, because the P1 case forces the window open instead.
        /// </summary>
        public bool ShouldNotificationsArrowBeVisible()
        {
            var bellWithArrowModeOn = _availableNotifications.Any(x => !x.HasBeenViewed && x.Priority == NotificationPriority.P1);
            var bellWithDotModeOn = _availableNotifications.Any(x => !x.HasBeenViewed && x.Priority == NotificationPriority.P2);
            
            if (bellWithArrowModeOn == false && bellWithDotModeOn == true)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the path cached by the last RetrieveRemoteConfigurationAsync call, or the
        /// embedded icon path if that call has not run.
        /// </summary>
        public string RetrieveRemoteConfiguration()
        {
            return _notificationsIconImageSource;
        }

        /// <summary>
        /// The remote icon is used only when the host is online, the configuration file request
        /// succeeds, the icon path from AzureFeatureHelper is an absolute http or https URL, and a
        /// request for that URL also succeeds. Every other outcome, including any exception, stores
        /// and returns the embedded path.
        /// </summary>
        public async Task<string> RetrieveRemoteConfigurationAsync()
        {
            try
            {
                if (await IsOnlineAsync())
                {
                    // Only the success status of this request is used; its body is not read here.
                    var response = await GetAzureBlobResourceAsync(VelmenixNotificationsBlobEndPoint + TestRemoteConfigFileName);
                    if (response.IsSuccessStatusCode)
                    {
                        var retrievedBellIconImgPath = await AzureFeatureHelper.GetBellIconImageAsync();
                        // If the helper returns null, ToString throws, and the catch below falls
                        // back to the embedded icon.
                        var imgPathString = retrievedBellIconImgPath.ToString();

                        // Validate the URI is an absolute HTTP/HTTPS URL before attempting to fetch it.
                        // Reject any path that is not a proper absolute HTTP/HTTPS URL to prevent
                        // local/relative path manipulation via a compromised config endpoint.
                        if (Uri.TryCreate(imgPathString, UriKind.Absolute, out var imgUri) &&
                            (imgUri.Scheme == Uri.UriSchemeHttp || imgUri.Scheme == Uri.UriSchemeHttps))
                        {
                            var bellIconResponse = await GetAzureBlobResourceAsync(imgPathString);
                            if (bellIconResponse.IsSuccessStatusCode)
                            {
                                _notificationsIconImageSource = imgPathString;
                                return _notificationsIconImageSource;
                            }
                        }

                        _notificationsIconImageSource = EmbeddedBellIconPath;
                        return _notificationsIconImageSource;
                    }
                }
                
                _notificationsIconImageSource = EmbeddedBellIconPath;
                return _notificationsIconImageSource;
            }
            catch (Exception e)
            {
                Log.Error($"Error in NotificationService while attempting to retrieve and deserialize " + $"remote configuration resource: {e.Message}");
                _notificationsIconImageSource = EmbeddedBellIconPath;
                return _notificationsIconImageSource;
            }
        }

        private static Task<bool> IsOnlineAsync()
        {
            // Online status is judged by pinging this host, not the notifications storage
            // endpoint.
            return PingHelper.PingHostAsync("http://workstation-status.example");
        }

        private static readonly ILog Log = BWServiceLocator.Current.GetLogger<NotificationService>();

        private async Task GetNotificationsFromAzureAsync()
        {
            // When offline, no remote notifications are added, so the list keeps only what was
            // already there, such as the default notification.
            if (await IsOnlineAsync() == false)
            {
                Log.Debug("Device is offline, skipping Azure notification retrieval");
                return;
            }

            List<Notification> notifications = null;

            try
            {
                notifications = await AzureFeatureHelper.GetNotificationsAsync();
                // A null result or an exception both become an empty list, so the filter then adds
                // nothing.
                if (notifications == null)
                {
                    Log.Warn("AzureFeatureHelper.GetNotificationsAsync() returned null");
                    notifications = new List<Notification>();
                }
                Log.Debug($"Retrieved {notifications.Count} notification(s) from Azure");
            }
            catch (Exception e)
            {
                Log.Error("Error getting notifications from Azure: " + e.Message, e);
                notifications = new List<Notification>();
            }

            FilterAzureNotifications(notifications);
        }

        private void FilterAzureNotifications(List<Notification> notifications)
        {
            try
            {
                var inProd = IsProdEnvironment();
                var curTime = DateTime.Now;
                // Keeps notifications that have started, have not ended (no EndDate, or one later
                // than now, using local time) and whose production flag matches the current
                // environment; a notification whose EndDate passed an hour ago is dropped.
                List<Notification> filteredNotifications = notifications
                    .Where(x => x.StartDate <= curTime 
                    && (x.EndDate == null || x.EndDate > curTime) 
                    && (x.IsProdNotification == inProd)).ToList();
                if (_availableNotifications == null)
                {
                    _availableNotifications = filteredNotifications;
                }
                else
                {
                    foreach (var notification in filteredNotifications)
                    {
                        _availableNotifications.Add(notification);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Error filtering notifications from Azure: " + e.Message);
            }
        }

        private async Task<System.Windows.UIElement> ConvertNotificationToUIElementAsync(Notification notification, bool isDefault)
        {
            // Starting from a blank element means that after an exception the method returns this
            // blank element, with no Uid, rather than null.
            var notificationUIElement = new System.Windows.UIElement();

            try
            {
                // Build the XAML reader parse context up front so both the embedded Default and
                // the remote-loaded notifications resolve local:/Properties: mappings to this
                // assembly identically.
                var executingAssemblyName = Assembly.GetExecutingAssembly().GetName();
                // AssemblyName.ToString gives the full display name (name, version, culture,
                // public key token), so the clr-namespace mapping points at this exact assembly.
                var localXmlPrefix = $"clr-namespace:TORVOVO.Shell.NotificationCenter;assembly={executingAssemblyName}";
                var propertiesXmlPrefix = $"clr-namespace:TORVOVO.Shell.Properties;assembly={executingAssemblyName}";
                var parseContext = new ParserContext();
                // Mapping the default and "x" prefixes to the standard WPF namespaces lets the
                // notification XAML use ordinary WPF elements without declaring those namespaces
                // itself.
                parseContext.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
                parseContext.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");
                parseContext.XmlnsDictionary.Add("local", localXmlPrefix);
                parseContext.XmlnsDictionary.Add("Properties", propertiesXmlPrefix);
                parseContext.XamlTypeMapper = new System.Windows.Markup.XamlTypeMapper(new string[] { "WeldaVik" });
                parseContext.XamlTypeMapper.AddMappingProcessingInstruction("local", "TORVOVO.Shell.NotificationCenter", "WeldaVik");
                parseContext.XamlTypeMapper.AddMappingProcessingInstruction("Properties", "TORVOVO.Shell.Properties", "WeldaVik");

                if (isDefault)
                {
                    // The Default notification ships as an embedded resource; load it from the
                    // assembly manifest instead of fetching over HTTP.
                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(DefaultNotificationEmbeddedFileName))
                    {
                        // If the resource name does not match, GetManifestResourceStream returns
                        // null, XamlReader.Load throws, and the catch below logs the error.
                        notificationUIElement = (System.Windows.UIElement)XamlReader.Load(stream, parseContext);
                    }
                }
                else
                {
                    var client = new HttpClient();
                    var uriBuilder = new UriBuilder(notification.XamlFileUrl);
                    var uri = uriBuilder.ToString();
                    if (!Uri.TryCreate(uri, UriKind.Absolute, out var xamlUri) ||
                        !xamlUri.AbsoluteUri.StartsWith(VelmenixNotificationsBlobEndPoint, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Warn("Notification XAML location is outside the notifications storage endpoint; skipping: " + notification.Name);
                        return null;
                    }
                    // The response status is not checked, so the body of an error response goes
                    // straight to the XAML parser; a parse failure is caught below.
                    using (var stream = await (await client.GetAsync(uri)).Content.ReadAsStreamAsync())
                    {
                        notificationUIElement = (System.Windows.UIElement)XamlReader.Load(stream, parseContext);
                    }
                }

                // Tags the element with the notification Id, which ties the displayed element back
                // to its notification.
                notificationUIElement.Uid = notification.Id.ToString();
            }
            catch (Exception e)
            {
                Log.Error("Error in ConvertNotificationToUIElement: " + e.Message);
            }

            return notificationUIElement;
        }

        private void LoadNotificationsHistory()
        {
            var serializer = new XmlSerializer(typeof(NotificationHistoryItemsRoot));

            if (_notificationHistoryItems == null)
            {
                _notificationHistoryItems = new List<NotificationHistoryItem>();
            }

            // With no history file, the history stays empty and every notification counts as
            // unviewed.
            if (!File.Exists(NotificationHistoryFilePath))
            {
                return;
            }

            try
            {
                using (FileStream stream = new FileStream(NotificationHistoryFilePath, FileMode.Open))
                {
                    if (serializer.Deserialize(stream) is NotificationHistoryItemsRoot xmlNodesRoot)
                    {
                        _notificationHistoryItems = (xmlNodesRoot as NotificationHistoryItemsRoot).HistoryItems;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error reading in {Environment.UserName}.." +
                          $"NotificationHistory.xml, {e.Message}");
            }

            Log.Debug("Successfully loaded NotificationsHistory xml file.");
        }

        private void UpdateNotificationsHistory()
        {
            // Taken before UpdateStateOfNotificationsAfterViewing sets the flags, so this is the
            // set the user is seeing for the first time.
            var newlyViewedNotifications = _availableNotifications?
                .Where(x => x.HasBeenViewed == false)
                .ToList();
            var notificationHistoryItemsRootNode = new NotificationHistoryItemsRoot();

            if (newlyViewedNotifications == null || !newlyViewedNotifications.Any())
            {
                return;
            }

            foreach (var notification in newlyViewedNotifications)
            {
                var notificationHistoryItemNode = new NotificationHistoryItem();
                notificationHistoryItemNode.NotificationId = notification.Id;
                notificationHistoryItemNode.NotificationName = notification.Name;
                _notificationHistoryItems.Add(notificationHistoryItemNode);
            }

            // The whole history, old entries plus new, is written out, and FileMode.Create
            // truncates the previous file.
            notificationHistoryItemsRootNode.HistoryItems = _notificationHistoryItems;

            try
            {
                using (FileStream stream = new FileStream(NotificationHistoryFilePath, FileMode.Create))
                {
                    var serializer = new XmlSerializer(typeof(NotificationHistoryItemsRoot));
                    serializer.Serialize(stream, notificationHistoryItemsRootNode);
                }
            }
            catch (Exception e)
            {
                Log.Error($"Error updating {Environment.UserName}.." +
                          $"NotificationHistory.xml, {e.Message}");
            }

            Log.Debug("Successfully updated NotificationsHistory xml file.");
        }

        private void SetViewStatusOfNotifications()
        {
            foreach (var notification in _availableNotifications)
            {
                // Matching is by Id, not name. Using |= keeps a flag that is already true even
                // when no history entry matches.
                notification.HasBeenViewed |= _notificationHistoryItems.Any(h => h.NotificationId == notification.Id);
            }
        }

        private void OrderAvailableNotifications()
        {
            // Sorting example: an unviewed P2 comes before a viewed P1, because the viewed state
            // is compared before priority; priority orders by ascending enum value, then earlier
            // StartDate, then Name.
            _availableNotifications = _availableNotifications
                .OrderBy(x => x.HasBeenViewed ? 1 : 0) // non-viewed notifications first
                .ThenBy(y => (int) y.Priority) // then in order of priority
                .ThenBy(z => z.StartDate) // then in chronological order 
                .ThenBy(n => n.Name).ToList(); // then in alphabetical/numerical order
        }

        private bool IsProdEnvironment()
        {
            // Stays true when the URL is blank or its lookup fails, so production notifications
            // are shown by default.
            var inProd = true;
            var normalizedAppStoreUrl = GetNormalizedAppStoreUrl();
            if (!string.IsNullOrWhiteSpace(normalizedAppStoreUrl))
            {
                inProd = normalizedAppStoreUrl.Equals("appstoreapi.example", StringComparison.InvariantCultureIgnoreCase);
            }

            return inProd;
        }

        private string GetNormalizedAppStoreUrl() 
        {
            try
            {
                string productionAppStoreUrl = BWServiceLocator.Current.GetInstance<ProductEnvironment>().AppSettings.AppStoreServerUrl;
                if (!string.IsNullOrWhiteSpace(productionAppStoreUrl))
                {
                    // Remove forward slashes from the App Store server URL (for http:// and/or https://).
                    productionAppStoreUrl = productionAppStoreUrl.Replace("/", string.Empty);
                    if (productionAppStoreUrl.StartsWith("https:"))
                    {
                        productionAppStoreUrl = productionAppStoreUrl.Substring("https:".Length);
                    }
                    if (productionAppStoreUrl.StartsWith("http:"))
                    {
                        productionAppStoreUrl = productionAppStoreUrl.Substring("http:".Length);
                    }
                }
                return productionAppStoreUrl;
            }
            catch (Exception e)
            {
                Log.Error($"Error getting and normalizing AppStoreServerUrl from AppSettings: {e.Message}");
                return string.Empty;
            }
        }

        /// <summary>
        /// Creates a new HttpClient for each call and does not check the status; callers test
        /// IsSuccessStatusCode themselves.
        /// </summary>
        private async Task<HttpResponseMessage> GetAzureBlobResourceAsync(string resourceUrl)
        {
            var client = new HttpClient();
            var uriBuilder = new UriBuilder(resourceUrl);
            var uri = uriBuilder.ToString();
            return await client.GetAsync(uri);
        }
    }
}
