using System;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace SolriVia
{
	/// <summary>
	/// The e-mail notification settings of the channels (the shape of SolriVia.Config's EmailSettingsDto),
	/// and the sending of a notification by SMTP to the server they name.
	/// </summary>
	public class EmailSettings : SolriVia.Config.EmailSettingsDto
	{
		/// <summary>
		/// Sends the message from and to EmailAddress, with copies to the addresses of EmailCcList
		/// (separated by ';' or ','). Returns the exception instead of throwing it.
		/// </summary>
		public static (bool success, Exception ex) SendEmail(EmailSettings settings, string message)
		{
			try
			{
				using (var mail = new MailMessage())
				using (var client = new SmtpClient(settings.SmtpAddress, settings.PortNumber))
				{
					mail.From = new MailAddress(settings.EmailAddress, settings.EmailDisplayName ?? string.Empty);
					mail.To.Add(settings.EmailAddress);
					foreach (var cc in (settings.EmailCcList ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
						.Select(x => x.Trim()).Where(x => x.Length > 0))
					{
						mail.CC.Add(cc);
					}
					mail.Subject = settings.EmailSubject ?? string.Empty;
					mail.Body = message;

					client.EnableSsl = settings.UseSSL;
					if (!string.IsNullOrEmpty(settings.EmailPassword))
					{
						client.Credentials = new NetworkCredential(settings.EmailAddress, settings.EmailPassword);
					}
					client.Send(mail);
				}
				return (true, null);
			}
			catch (Exception ex)
			{
				return (false, ex);
			}
		}
	}
}
