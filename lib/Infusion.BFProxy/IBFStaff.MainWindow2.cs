using Infusion.DataObjects.Staff;

namespace Infusion.BFProxy
{
    public partial interface IBFStaff
    {
        /// <summary>The staff member whose user it is, with the user; null when no staff member has that user.</summary>
        DOStaffMember GetStaffMemberByUserIDLite(int userID);

        /// <summary>A new staff member, not saved yet.</summary>
        DOStaffMember CreateStaffMember();

        /// <summary>A copy of the staff member to be saved as a new one (its code blank when asked); null when there is none.</summary>
        DOStaffMember DuplicateStaffMemberByID(int staffMemberID, bool clearCode);
    }
}
