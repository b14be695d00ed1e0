using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientCommon
    {
        public bool FileExists(string path) { return Channel.FileExists(path); }
        public bool FolderExists(string path) { return Channel.FolderExists(path); }
        public List<DOEmail> GetQueuedEmails() { return Channel.GetQueuedEmails(); }
    }
}
