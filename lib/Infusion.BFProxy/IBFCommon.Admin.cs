using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFCommon
    {
        bool FileExists(string path);
        bool FolderExists(string path);
        List<DOEmail> GetQueuedEmails();
    }
}
