using TELRALOR.Common.Data;
using TELRALOR.Common.Extensions;
using TELRALOR.Common.Interfaces.Data;
using TELRALOR.Common.Interfaces.Services;
using TELRALOR.Common.Objects.Enums;
using TELRALOR.Common.Objects.Events;
using TELRALOR.Common.Objects.Events.Args;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Events;
using TORVOVO.Core.Application;

namespace TELRALOR.Common.Services
{
    /// <summary>
    /// Keeps ink and label-level notifications in step with the selected printer and publishes the
    /// highest current severity.
    /// </summary>
    public class NotificationService : INotificationService
    {

        /// <summary>
        /// Last known severity for each level-gauge key. The keys must match the
        /// NotificationPropertyKey values used below, because lookups by a missing key throw.
        /// </summary>
        internal Dictionary<string, NotificationSeverity> _gasGaugeNotifications =
            new[]
                {
                    "CMY",
                    "MONO",
                    "Substrate"
                }
                .ToDictionary(
                    x => x,
                    _ => NotificationSeverity.None
                );

        #region Properties
        private INotificationRepo NotificationRepo { get; set; }
        private IPrintEngineService PrintEngineService { get; set; }
        private IEventAggregator EventAggregator { get; set; }
        private IAnalyticsService AnalyticsService { get; set; }

        private Notification SavedNotification { get; set; }

        private NotificationSeverity HighestNotificationSeverity { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="auditRepo">this is what gets injected by Autofac/Prism/EntityFramework</param>
        /// <param name="eventAggregator">this is what keeps notifications refreshing upon TORVOVO getting a new/updated notification</param>
        public NotificationService(INotificationRepo auditRepo, IPrintEngineService printEngineService, IEventAggregator eventAggregator, IAnalyticsService analyticsService)
        {
            AnalyticsService = analyticsService;
            NotificationRepo = auditRepo;
            PrintEngineService = printEngineService;
            EventAggregator = eventAggregator;

            // Refreshes when a new printer is selected and, through the filter, only for record
            // updates that concern notifications.
            eventAggregator.GetEvent<PrinterSelectedEvent>().Subscribe(async () => await UpdateNotifications().ConfigureAwait(false));
            eventAggregator.GetEvent<RecordsAvailableEvent>().Subscribe(async (FunctionalGroupUpdateEventArgs args) => await UpdateNotifications().ConfigureAwait(false), ThreadOption.PublisherThread, false, args => args.NotificationsGroup);
            eventAggregator.GetEvent<DeletePassingNotification>().Subscribe(async notification => await DeletePassingNotification(notification).ConfigureAwait(false));

            // Not awaited, so the constructor returns before the first refresh finishes and any
            // exception it raises is not observed here.
            UpdateNotifications();
        }

        #endregion
        #region Generic Notification Methods

        /// <summary>
        /// Grabs ALL notifications, dismissed, and not dismissed, by PRINTER ID
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<INotification>> GetAllNotificationsForPrinter()
        {
            // With no printer ID selected, returns an empty list and leaves the gauge cache
            // unchanged.
            if (!string.IsNullOrWhiteSpace(PrintEngineService.SelectedPrinterInfo?.PrinterID))
            {
                var notifications = await NotificationRepo.EnumerateNotificationsAsync(PrintEngineService.SelectedPrinterInfo.PrinterID).ConfigureAwait(false);

                // Update all the severities of the gas gauge notifications
                foreach (var k in _gasGaugeNotifications.Keys.ToArray())
                {
                    // Reset before refilling, so a key with no stored notification goes back to
                    // None. If several notifications share a key, the last one in the list wins.
                    _gasGaugeNotifications[k] = NotificationSeverity.None;
                }

                var gasGaugeNotifications = notifications
                    .Where(
                        n =>
                            n.NotificationPropertyKey == "CMY"
                            || n.NotificationPropertyKey == "MONO"
                            || n.NotificationPropertyKey == "Substrate");

                foreach (var notification in gasGaugeNotifications)
                {
                    _gasGaugeNotifications[notification.NotificationPropertyKey] = notification.Severity;
                }

                return notifications;
            }
            else
            {
                return Enumerable.Empty<INotification>();
            }
        }


        /// <summary>
        /// Add a notification to the correct list
        /// </summary>
        /// <param name="notification">The notification in question</param>
        /// <returns>this method is awaitable but doesn't return anything back</returns>
        public async Task NewNotificationReceived(INotification notification)
        {
            // Add the notification to the database, the information we are storing
            //  for notifications are the ones that are going to be
            //  stored when one needs to lookup notifications from the past
            //  and show the audit report system events for that notification
            //  the fields that are going to be saved are the new ones that 
            //  were added to the INotification interface, also the option to delete 
            //  a notification by ID and NOT event ID
            //  look more information about this on the TELRALOR.Common.Data.Notification class
            var wasNotificationAdded = await NotificationRepo.AddNotificationAuditAsync(notification).ConfigureAwait(false);
            // Analytics is tracked only when the repository reports the record as new, so repeated
            // notifications are not counted twice.
            if (wasNotificationAdded)
            {
                AnalyticsService?.TrackEvent("Notifications_Message_displayed", notification.NotificationDetails);
            }
        }


        /// <summary>
        /// Clears all the notifications stored for the given printer.
        /// </summary>
        /// <returns>Task without any return value</returns>
        public async Task ClearAllNotifications(string printerId)
        {
            await NotificationRepo.ClearAllNotificationsAsync(printerId);
        }

        /// <summary>
        /// This method calls the DB dismissing the notification
        /// in the DismissedNotifications table.
        /// </summary>
        /// <param name="notification">the notification to dismiss</param>
        public async Task DismissNotification(INotification notification)
        {
            await NotificationRepo.DismissNotificationAsync(notification);
            AnalyticsService?.TrackEvent("Notifications_Message_dismissed", notification.NotificationDetails);
        }

        /// <summary>
        /// Deletes a notification whose condition has passed.
        /// </summary>
        /// <param name="notification">the notification that needs to be deleted</param>
        /// <returns></returns>
        public async Task DeletePassingNotification(INotification notification)
        {
            await NotificationRepo.DeletePassingNotificationAsync(notification);
        }

        /// <summary>
        /// Method used by the NotificationsListView to call to the methods that goes and fetch the updated notifications
        /// </summary>
        /// <returns>List of notifications to send back to the NotificationsListView</returns>
        public async Task<List<INotification>> ReloadNotifications()
        {
            var NotificationsToSend = new List<INotification>();

            // Run the method on a separate thread delegate
            // pull all the notifications, regardless if user read/dismissed them
            var allNotificationsInDb = await Task.Run(async () => await GetAllNotificationsForPrinter());

            // Set the highest severity notification, default to None (the lowest)
            var highestNotificationSeverity = PrintEngineService.SelectedPrinterInfo?.IsConnected == true? NotificationSeverity.None : NotificationSeverity.Unknown;

            foreach (var notification in allNotificationsInDb)
            {
                // Find only the ones for that printer ID that are NOT dismissed
                if (!notification.HasBeenDismissed)
                {
                    NotificationsToSend.Add(notification);
                }

                // Dismissed notifications are hidden from the list but still count toward the
                // highest severity.
                if (notification.Severity > highestNotificationSeverity)
                {
                    highestNotificationSeverity = notification.Severity;
                }
            }

            // Did the highest notification severity change? If so, publish the HighestNotificationSeverityUpdatedEvent
            if (HighestNotificationSeverity != highestNotificationSeverity)
            {
                EventAggregator.GetEvent<HighestNotificationSeverityUpdatedEvent>().Publish(highestNotificationSeverity);
                HighestNotificationSeverity = highestNotificationSeverity;
            }

            return NotificationsToSend;
        }

        public async Task UpdateNotifications()
        {
            // A disconnected printer clears its stored notifications. With no printer selected at
            // all, a null ID is passed to the repository.
            if (PrintEngineService.SelectedPrinterInfo == null ||
                PrintEngineService.SelectedPrinterInfo.IsConnected != true)
            {
                await ClearAllNotifications(PrintEngineService.SelectedPrinterInfo?.PrinterID).ConfigureAwait(false);
                EventAggregator.GetEvent<NotificationAvailableEvent>().Publish();
                return;
            }

            await PercentageNotificationsHandler().ConfigureAwait(false);
            await CreateGeneralNotification().ConfigureAwait(false);
        }

        #endregion

        #region CMY/MONO BidiInfo/Tag 18 Notification         

        /// <summary>
        /// creates a percentage notification and sees if the property has changed
        /// because if it has, it needs to add the notification data to the database
        /// </summary>
        /// <returns>null if for some reason didn't get created or the notification</returns>
        public async Task<INotification> PercentageNotificationsHandler()
        {
            // Levels are compared as percentages: 15 or below is a warning and 0 or below is
            // critical.
            int cmyRemaining = PrintEngineService.LevelTypeValue(Objects.Enums.LevelTypes.CMY);
            int kRemaining = PrintEngineService.LevelTypeValue(Objects.Enums.LevelTypes.K);
            int labelRemaining = PrintEngineService.LevelTypeValue(Objects.Enums.LevelTypes.Label);

            // Create class of notification
            var percentageNotification = new Notification
            {
                Date = DateTime.Now.ToShortDateString(),
                PrinterId = PrintEngineService.SelectedPrinterInfo.PrinterID,
                HasBeenDismissed = false,
                Severity = NotificationSeverity.Warning
            };

            // Check each gas gauge value
            // If the value is <= 15, add/update a notification
            // Otherwise, dismiss the (passing) notification
            //   Check if the CMY got below 15
            if (cmyRemaining <= 15)
            {
                // Look to see if the saved notification is of a new severity
                var newSeverity = cmyRemaining <= 0 ? NotificationSeverity.Critical : NotificationSeverity.Warning;
                // A notification is saved only when the level moves into a new band. Example:
                // going from 12 to 9 stays Warning and saves nothing; going from 9 to 0 saves a
                // Critical one.
                if (_gasGaugeNotifications["CMY"] != newSeverity)
                {
                    // Create a notification
                    percentageNotification.NotificationPropertyKey = "CMY";
                    percentageNotification.NotificationDetails = TranslationService.Instance["PrinterErrorStatusShortTitle_InkCartridgeLow"];
                    _gasGaugeNotifications["CMY"] = NotificationSeverity.Warning;
                    if (cmyRemaining <= 0)
                    {
                        percentageNotification.Severity = NotificationSeverity.Critical;
                        percentageNotification.NotificationDetails = TranslationService.Instance["PrinterErrorStatusShortTitle_InkCartridgeOut"];
                        _gasGaugeNotifications["CMY"] = NotificationSeverity.Critical;
                    }

                    // Save the notification
                    await NewNotificationReceived(percentageNotification).ConfigureAwait(false);
                    EventAggregator.GetEvent<NotificationAvailableEvent>().Publish();
                }
            }
            else
            {
                // Create a notification
                percentageNotification.NotificationPropertyKey = "CMY";
                percentageNotification.NotificationDetails = TranslationService.Instance["PrinterErrorStatusShortTitle_InkCartridgeLow"];
                _gasGaugeNotifications["CMY"] = NotificationSeverity.None;
                // Once the level is back above 15, the cache is reset and listeners are told to
                // delete the passing notification for this key.
                EventAggregator.GetEvent<DeletePassingNotification>().Publish(percentageNotification);
            }

            // Check if Mono got below 15
            if (kRemaining <= 15)
            {
                // Look to see if the saved notification is of a new severity
                var newSeverity = kRemaining <= 0 ? NotificationSeverity.Critical : NotificationSeverity.Warning;
                if (_gasGaugeNotifications["MONO"] != newSeverity)
                {
                    // Create notification
                    percentageNotification.NotificationPropertyKey = "MONO";
                    percentageNotification.NotificationDetails = TranslationService.Instance["PrinterErrorStatusShortTitle_InkCartridgeLow"];
                    _gasGaugeNotifications["MONO"] = NotificationSeverity.Warning;
                    percentageNotification.Severity = NotificationSeverity.Warning;

                    if (kRemaining <= 0)
                    {
                        percentageNotification.Severity = NotificationSeverity.Critical;
                        percentageNotification.NotificationDetails = TranslationService.Instance["PrinterErrorStatusShortTitle_InkCartridgeOut"];
                        _gasGaugeNotifications["MONO"] = NotificationSeverity.Critical;
                    }

                    // Save the notification
                    await NewNotificationReceived(percentageNotification).ConfigureAwait(false);
                    EventAggregator.GetEvent<NotificationAvailableEvent>().Publish();
                }
            }
            else
            {
                // Create notification
                percentageNotification.NotificationPropertyKey = "MONO";
                percentageNotification.NotificationDetails = TranslationService.Instance["PrinterErrorStatusShortTitle_InkCartridgeLow"];
                _gasGaugeNotifications["MONO"] = NotificationSeverity.None;
                EventAggregator.GetEvent<DeletePassingNotification>().Publish(percentageNotification);
            }

            if (labelRemaining <= 15)
            {
                var newSeverity = labelRemaining <= 0 ? NotificationSeverity.Critical : NotificationSeverity.Warning;
                if (_gasGaugeNotifications["Substrate"] != newSeverity)
                {
                    // Create notification
                    percentageNotification.NotificationPropertyKey = "Substrate";
                    percentageNotification.NotificationDetails = TranslationService.Instance["LabelsLowWarning"];
                    _gasGaugeNotifications["Substrate"] = NotificationSeverity.Warning;
                    percentageNotification.Severity = NotificationSeverity.Warning;

                    if (labelRemaining <= 0)
                    {
                        percentageNotification.Severity = NotificationSeverity.Critical;
                        percentageNotification.NotificationDetails = TranslationService.Instance["PrinterErrorStatusShortTitle_SensorSubstrateOut"];
                        _gasGaugeNotifications["Substrate"] = NotificationSeverity.Critical;
                    }

                    // Save the notification
                    await NewNotificationReceived(percentageNotification).ConfigureAwait(false);
                    EventAggregator.GetEvent<NotificationAvailableEvent>().Publish();
                }
            }
            else
            {
                // Dismiss the notification
                // Create notification
                percentageNotification.NotificationPropertyKey = "Substrate";
                _gasGaugeNotifications["Substrate"] = NotificationSeverity.None;
                EventAggregator.GetEvent<DeletePassingNotification>().Publish(percentageNotification);
            }

            return percentageNotification;
        }

        #endregion

        #region local device notifications

        /// <summary>
        /// on the home page, we want to add a local device notification
        /// whenever a local device notification is available we need to create a notification
        /// some of the properties cannot be written, cause its already write protected so
        /// we do a clean assigment
        /// </summary>
        /// <returns>a notification with the data of the error notification</returns>
        public async Task<INotification> CreateGeneralNotification()
        {
            try
            {
                var notification = new Notification
                {
                    Date = DateTime.Now.ToShortDateString(),
                    PrinterId = PrintEngineService.SelectedPrinterInfo.PrinterID
                };
                notification = SetGeneralNotificationInfo(notification);
                // An empty "General" notification is stored as dismissed so it never shows in the
                // list.
                notification.HasBeenDismissed = string.IsNullOrEmpty(notification.NotificationDetails) && notification.NotificationPropertyKey == "General";
                // Skips saving when the result matches the last saved general notification.
                if (SavedNotification != null && SavedNotification.PropertyCheck(notification))
                {
                    return notification;
                }

                // Returned unsaved when SetGeneralNotificationInfo exited early and left the
                // notification unfilled.
                if (notification.Severity == default(NotificationSeverity) &&
                    notification.NotificationDetails == null &&
                    notification.NotificationPropertyKey == null)
                {
                    return notification;
                }

                await NewNotificationReceived(notification).ConfigureAwait(false);
                EventAggregator.GetEvent<NotificationAvailableEvent>().Publish();
                SavedNotification = notification;
                return notification;
            }
            catch (Exception ex)
            {
                this.GetLogger().Error("Error creating General Notification", ex);
                return null;
            }
        }

        private Notification SetGeneralNotificationInfo(Notification notification)
        {
            // Check if the title is none of the percentage notification errors or the 'labels low' message
            if (PrintEngineService.SelectedPrinterInfo.BidiInfo.ErrorShortTitle.Equals(TranslationService.Instance["PrinterErrorStatusShortTitle_InkCartridgeOut"])
                || PrintEngineService.SelectedPrinterInfo.BidiInfo.ErrorShortTitle.Equals(TranslationService.Instance["PrinterErrorStatusShortTitle_InkCartridgeLow"])
                || PrintEngineService.SelectedPrinterInfo.BidiInfo.ErrorShortTitle.Equals(TranslationService.Instance["PrinterErrorStatusShortTitle_SensorSubstrateOut"])
                || PrintEngineService.SelectedPrinterInfo.BidiInfo.ErrorShortTitle.Equals(TranslationService.Instance["LabelsLowWarning"]))
            {
                return notification;
            }

            notification.NotificationDetails = PrintEngineService.SelectedPrinterInfo.BidiInfo.GetNotificationTitle();

            // "Error" and "Critical" both map to Critical. Any other text, or null, maps to None.
            var severity = PrintEngineService.SelectedPrinterInfo.BidiInfo.ErrorSeverity switch
            {
                "Warning" => NotificationSeverity.Warning,
                "Error" => NotificationSeverity.Critical,
                "Critical" => NotificationSeverity.Critical,
                "Unknown" => NotificationSeverity.Unknown,
                "Question" => NotificationSeverity.Question,
                _ => NotificationSeverity.None,
            };

            notification.Severity = severity;
            notification.NotificationPropertyKey ??= "General";

            return notification;
        }
        #endregion
    }
}
