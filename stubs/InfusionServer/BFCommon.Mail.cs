// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFCommon
    {
        /// <summary>
        /// Where the server delivers each e-mail it sends, as a message file (.eml): no mail server is reached from here.
        /// </summary>
        public static string MailFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "InfusionServer", "Mail"); }
        }

        /// <summary>What an e-mail sends, by its document type (EmailLinkTypes).</summary>
        private static readonly string[] Documents =
            { "Document", "Invoice", "Account statement", "Quote", "Receipt", "Packing slip", "Remittance advice", "Purchase order", "Letter" };

        /// <summary>
        /// Sends the queued e-mail from its document type's default sender, when one is set (BCC'd to it when the defaults say
        /// so), else from the outgoing mail settings' sender, into the mail folder and marks it sent. A held
        /// e-mail (or one already sent) stays as it is; with no outgoing mail settings the send is refused and the e-mail stays queued.
        /// </summary>
        public void SendQueuedEmail(DOEmail email)
        {
            DOEmail stored = _server.Store.Table<DOEmail>().FirstOrDefault(e => e.EmailID == email.EmailID && !e.IsDeleted);
            if (stored == null)
                throw new ValidationException("The e-mail to " + email.RecipientEmail + " is no longer in the queue.");
            if (stored.IsHeld || email.IsHeld || stored.SentDate.HasValue)
                return;
            DOApplicationSettingContext settings = _server.Store.Table<DOApplicationSettingContext>().First();
            if (string.IsNullOrWhiteSpace(settings.Email_OutgoingMailHost) || string.IsNullOrWhiteSpace(settings.Email_OutgoingMailFrom))
                throw new ValidationException("E-mail cannot be sent: the outgoing mail server and sender address have not been set up in the mail settings. The e-mail stays in the queue.");

            Directory.CreateDirectory(MailFolder);
            string document = stored.DocumentType > 0 && stored.DocumentType < Documents.Length ? Documents[stored.DocumentType] : Documents[0];
            DOEmailMessage defaults = _server.Store.Table<DOEmailMessage>().FirstOrDefault(m => m.DocumentType == stored.DocumentType && !string.IsNullOrWhiteSpace(m.SendersEmail));
            using (var message = new MailMessage(defaults == null ? settings.Email_OutgoingMailFrom : defaults.SendersEmail, stored.RecipientEmail))
            using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = MailFolder })
            {
                message.Subject = string.Format("{0} {1}", document, stored.DocAuditNumber);
                message.Body = string.Format("E-mail {0}: {1}, audit number {2}, queued {3:yyyy-MM-dd HH:mm}.", stored.EmailID, document, stored.DocAuditNumber, stored.CreatedDate);
                if (!string.IsNullOrWhiteSpace(settings.Email_OutgoingMailCC))
                    message.CC.Add(settings.Email_OutgoingMailCC);
                if (!string.IsNullOrWhiteSpace(settings.Email_OutgoingMailBCC))
                    message.Bcc.Add(settings.Email_OutgoingMailBCC);
                if (defaults != null && defaults.IsSendBCC)
                    message.Bcc.Add(defaults.SendersEmail);
                // Mono's pickup file names no envelope recipient: the BCC is written as a header for the file to show it.
                if (message.Bcc.Count > 0)
                    message.Headers.Add("Bcc", message.Bcc.ToString());
                client.Send(message);
            }
            stored.SentDate = DateTime.Now;
        }
    }
}
