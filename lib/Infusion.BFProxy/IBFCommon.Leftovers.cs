using System;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFCommon
    {
        void SaveQueuedEmail(DOEmail email);
        void SendQueuedEmail(DOEmail email);
        int PurgeSentEmails(DateTime beforeDate);
    }
}
