using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TORVOVO.Shell.NotificationCenter;

namespace TORVOVO.Shell.Helpers
{
    /// <summary>
    /// Reads the notification features from the notifications blob storage: the bell icon named in
    /// the remote configuration and the list of notifications (both JSON).
    /// </summary>
    internal static class AzureFeatureHelper
    {
        private const string BlobEndPoint = "https://notifications-storage.example/velmenix-notifications/";
        private const string RemoteConfigFileName = "VelmenixRemoteConfigurations.json";
        private const string BellIconKey = "Velmenix_Notifications_BellIcon";
        private const string NotificationsFileName = "VelmenixNotifications.json";

        private static readonly HttpClient Client = new HttpClient();

        /// <summary>The bell icon's URL from the remote configuration; null when it names none.</summary>
        public static async Task<string> GetBellIconImageAsync()
        {
            var json = await Client.GetStringAsync(BlobEndPoint + RemoteConfigFileName).ConfigureAwait(false);
            return (string)JObject.Parse(json)[BellIconKey];
        }

        public static async Task<List<Notification>> GetNotificationsAsync()
        {
            var json = await Client.GetStringAsync(BlobEndPoint + NotificationsFileName).ConfigureAwait(false);
            return JsonConvert.DeserializeObject<List<Notification>>(json);
        }
    }
}
