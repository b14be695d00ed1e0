// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Linq;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFSecurity
    {
        public DOContactDetail CreateContactDetail()
        {
            return new DOContactDetail();
        }

        public DOContactDetail GetContactDetail(int contactDetailID)
        {
            return Records.Copy(_server.Store.Table<DOContactDetail>().FirstOrDefault(c => c.ContactDetailID == contactDetailID));
        }

        public int SaveContactDetail(DOContactDetail contactDetail)
        {
            return _server.Store.Table<DOContactDetail>().Save(contactDetail, c => c.ContactDetailID, (c, id) => c.ContactDetailID = id).ContactDetailID;
        }
    }
}
