/*
 * Contact-detail calls of ClientSecurity, forwarded unchanged to Channel. SaveContactDetail
 * returns an int from Channel rather than the saved object, unlike the create and get calls.
 */
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientSecurity
    {
        public DOContactDetail CreateContactDetail()
        {
            return Channel.CreateContactDetail();
        }

        public DOContactDetail GetContactDetail(int contactDetailID)
        {
            return Channel.GetContactDetail(contactDetailID);
        }

        public int SaveContactDetail(DOContactDetail contactDetail)
        {
            return Channel.SaveContactDetail(contactDetail);
        }
    }
}
