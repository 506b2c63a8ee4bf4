// Replacement for the data-management library's mail: templates and queued mail are records
// of the in-memory database; MailHelper sends through the framework's SmtpClient.
using System.Net;
using System.Net.Mail;
using Acquire.Library.Database;

namespace Acquire.Library.Mail
{
    public class MailConfigurationModel
    {
        public string MailServerName { get; set; }
        public string MailServerFromAddress { get; set; }
        public string MailServerUserName { get; set; }
        public string MailServerPassword { get; set; }
        public int MailServerPort { get; set; }
        public bool MailServerUseSsl { get; set; }
    }

    public class MailModel
    {
        /// <summary>
        /// A mail made from a template takes its addresses, subject and body; null gives an empty
        /// mail.
        /// </summary>
        public MailModel(MailTemplateModel template)
        {
            ToAddresses = template?.ToAddresses;
            Subject = template?.Subject;
            Body = template?.Body;
        }

        public string ToAddresses { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public enum MailTemplateStatus { Active, Disabled }

    public class MailTemplateModel
    {
        public int? MailTemplateId { get; set; }
        public MailTemplateStatus Status { get; set; }
        public string Name { get; set; }
        public string ToAddresses { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// A mail made from this template.
        /// </summary>
        public MailModel MailModel => new MailModel(this);

        public void Save(DatabaseAccess database) => database.Use(s => MailTemplateId = DatabaseAccess.Upsert(s, s.MailTemplates, this, MailTemplateId, t => t.MailTemplateId));

        public void Delete(DatabaseAccess database) => database.Use(s =>
        {
            if (s.MailTemplates.RemoveAll(t => t.MailTemplateId == MailTemplateId) == 0)
                database.LastError = $"Mail template {MailTemplateId} does not exist";
        });
    }

    public static class MailHelper
    {
        /// <summary>
        /// Sends the mail through the configured SMTP server to every address in ToAddresses
        /// (separated by ';' or ','); throws when the server refuses it or cannot be reached.
        /// </summary>
        public static void Send(MailConfigurationModel config, MailModel mail)
        {
            using (var message = new MailMessage { From = new MailAddress(config.MailServerFromAddress), Subject = mail.Subject, Body = mail.Body })
            using (var client = new SmtpClient(config.MailServerName, config.MailServerPort) { EnableSsl = config.MailServerUseSsl })
            {
                foreach (var address in (mail.ToAddresses ?? "").Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    message.To.Add(address.Trim());
                if (!string.IsNullOrEmpty(config.MailServerUserName))
                    client.Credentials = new NetworkCredential(config.MailServerUserName, config.MailServerPassword);
                client.Send(message);
            }
        }
    }
}
