using Infusion.DataObjects.Staff;

namespace Infusion.BFClient
{
    public partial class ClientStaff
    {
        public DOStaffMember GetStaffMemberByUserIDLite(int userID)
        {
            return Channel.GetStaffMemberByUserIDLite(userID);
        }

        public DOStaffMember CreateStaffMember()
        {
            return Channel.CreateStaffMember();
        }

        public DOStaffMember DuplicateStaffMemberByID(int staffMemberID, bool clearCode)
        {
            return Channel.DuplicateStaffMemberByID(staffMemberID, clearCode);
        }
    }
}
