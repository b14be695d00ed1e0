// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFCommon
    {
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool FolderExists(string path)
        {
            return Directory.Exists(path);
        }

        public List<DOEmail> GetQueuedEmails()
        {
            return _server.Store.Table<DOEmail>().ToList();
        }

        public DOEmailMessage GetEmailMessage(EmailLinkTypes emailLinkType)
        {
            return _server.Store.Table<DOEmailMessage>().FirstOrDefault(m => m.DocumentType == (int)emailLinkType);
        }

        /// <summary>Keeps the message as the one of its kind of document.</summary>
        public void SaveEmailMessage(DOEmailMessage message)
        {
            var messages = _server.Store.Table<DOEmailMessage>();
            messages.RemoveAll(m => m.DocumentType == message.DocumentType);
            messages.Add(message);
        }
    }
}
