/*
 * Data model for one notification, read with Json.NET; Priority is explicitly mapped to the JSON
 * key "Priority".
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TORVOVO.Shell.NotificationCenter
{
    public class Notification
    {
        #region Public Properties

        public Guid Id { get; set; }

        public string Name { get; set; }

        [JsonProperty("Priority")]
        public NotificationPriority Priority { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public bool IsProdNotification { get; set; }

        public List<string> Images { get; set; }

        public List<string> TargetPrinterModels { get; set; }

        public List<string> TargetApps { get; set; }

        public bool HasBeenViewed { get; set; }

        public string XamlFileUrl { get; set; }

        #endregion

        /// <summary>
        /// Starts unviewed, with empty non-null lists so callers can enumerate or add without null
        /// checks.
        /// </summary>
        public Notification()
        {
            HasBeenViewed = false;
            Images = new List<string>();
            TargetPrinterModels = new List<string>();
            TargetApps = new List<string>();
        }
    }
}
