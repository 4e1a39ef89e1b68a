/*
 * Holds SMTP notification settings: account, server, port, SSL, recipients, display name, subject
 * and which severity levels to send. Every member is a string, bool or int, so MemberwiseClone
 * gives a fully independent copy.
 */
using System;

namespace SolriVia.Config
{
    public class EmailSettingsDto : ICloneable
    {
        /// <summary>
        /// New instances send errors and warnings but not informational messages;
        /// EmailNotificationsAreEnabled and UseSSL start false and PortNumber at 0.
        /// </summary>
        public EmailSettingsDto()
        {
            SendErrorNotifications = true;
            SendWarningNotifications = true;
            SendInformationalNotifications = false;
        }

        public bool EmailNotificationsAreEnabled { get; set; }

        public string EmailAddress { get; set; }

        public string EmailPassword { get; set; } 

        public string SmtpAddress { get; set; }

        public string EmailCcList { get; set; }

        public string EmailDisplayName { get; set; }

        public string EmailSubject { get; set; }

        public bool UseSSL { get; set; }

        public int PortNumber { get; set; }

        public bool SendInformationalNotifications { get; set; }

        public bool SendWarningNotifications { get; set; }

        public bool SendErrorNotifications { get; set; }

        public EmailSettingsDto Clone()
        {
            return (EmailSettingsDto)this.MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }
    }
}
