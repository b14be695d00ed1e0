// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;

namespace InfusionServer
{
    public partial class BFStaff
    {
        public DOStaffMember GetStaffMemberByUserIDLite(int userID)
        {
            DOStaffMember staffMember = StaffWithUsers().FirstOrDefault(s => s.User.UserID == userID);
            if (staffMember == null)
                return null;
            DOStaffMember lite = Out(staffMember);
            DOContactDetail contact = staffMember.ContactDetail ?? new DOContactDetail();
            lite.FullName = string.Join(" ", new[] { contact.FirstName, contact.LastName }.Where(n => !string.IsNullOrWhiteSpace(n)));
            return lite;
        }

        public DOStaffMember CreateStaffMember()
        {
            return new DOStaffMember
            {
                IsActive = true,
                ContactDetail = new DOContactDetail(),
                Notes = new ObservableCollection<DONoteValue>(),
                CustomFields = new List<DOCustomFieldValue>(),
                Documents = new List<DOResource>(),
                Thumbnails = new List<DOResource>(),
                SignaturesRtf = new List<DOResource>(),
                EmergencyContacts = new List<DOStaffEmergencyContact>()
            };
        }

        /// <summary>A new person like the one copied: no ID and no user of its own yet.</summary>
        public DOStaffMember DuplicateStaffMemberByID(int staffMemberID, bool clearCode)
        {
            DOStaffMember staffMember = StaffNotDeleted.FirstOrDefault(s => s.StaffMemberID == staffMemberID);
            if (staffMember == null)
                return null;
            DOStaffMember copy = staffMember.DeepClone();
            copy.StaffMemberID = 0;
            copy.HasUser = false;
            copy.User = null;
            copy.UserID = 0;
            if (clearCode)
                copy.StaffCode = string.Empty;
            return copy;
        }
    }
}
