/*
 * Declares the security service calls that create, fetch by ID and save a contact detail.
 */
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFSecurity
    {
        DOContactDetail CreateContactDetail();

        DOContactDetail GetContactDetail(int contactDetailID);

        /// <summary>Saves the address; returns its ID.</summary>
        int SaveContactDetail(DOContactDetail contactDetail);
    }
}
