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
            return _server.Store.Table<DOEmail>().Where(e => !e.IsDeleted && !e.SentDate.HasValue).CopyAll();
        }
    }
}
