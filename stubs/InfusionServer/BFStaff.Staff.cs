// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;
using System.Collections.ObjectModel;
using Infusion.CommonUtilities.Helpers;

namespace InfusionServer
{
    public partial class BFStaff
    {
        public List<DOStaffMember> GetStaffMembersWithUsers(bool includeInactive)
        {
            return StaffWithUsers().Where(s => includeInactive || s.IsActive).Select(Out).ToList();
        }

        public List<DOStaffMember> GetStaffMembersByGroupID(int securityGroupID)
        {
            var userIDs = UserIDsIn(securityGroupID);
            return StaffWithUsers().Where(s => userIDs.Contains(s.User.UserID)).Select(Out).ToList();
        }

        public List<DOStaffMember> GetAvailableStaffMembersByGroupID(int securityGroupID)
        {
            var userIDs = UserIDsIn(securityGroupID);
            return StaffWithUsers().Where(s => !userIDs.Contains(s.User.UserID)).Select(Out).ToList();
        }

        public DOStaffMemberBudget GetStaffMemberBudget(DateTime financialYear, int staffMemberID)
        {
            return Records.Copy(_server.Store.Table<DOStaffMemberBudget>()
                .FirstOrDefault(b => b.StaffMemberID == staffMemberID && b.FinancialYear.Date == financialYear.Date));
        }

        public DOStaffMemberBudget CreateStaffMemberBudget(DateTime financialYear, int staffMemberID)
        {
            return new DOStaffMemberBudget { FinancialYear = financialYear, StaffMemberID = staffMemberID };
        }

        private IEnumerable<DOStaffMember> StaffWithUsers()
        {
            return _server.Store.Table<DOStaffMember>().Where(s => s.User != null && s.User.UserID > 0);
        }

        private List<int> UserIDsIn(int securityGroupID)
        {
            return _server.Store.Table<SecurityGroupMember>().Where(m => m.SecurityGroupID == securityGroupID).Select(m => m.UserID).ToList();
        }

        /// <summary>A copy of the staff member with its user as saved.</summary>
        private DOStaffMember Out(DOStaffMember staffMember)
        {
            var copy = Records.Copy(staffMember);
            var user = _server.Store.Table<DOUser>().FirstOrDefault(u => u.UserID == staffMember.User.UserID);
            if (user != null)
                copy.User = Records.Copy(user);
            return copy;
        }

        private IEnumerable<DOStaffMember> StaffNotDeleted
        {
            get { return _server.Store.Table<DOStaffMember>().Where(s => !s.IsDeleted); }
        }

        public List<DOStaffResult> SearchStaffMembers(bool includeActive, bool includeInactive)
        {
            return (from s in StaffNotDeleted
                    where s.IsActive ? includeActive : includeInactive
                    let contact = s.ContactDetail ?? new DOContactDetail()
                    select new DOStaffResult
                    {
                        StaffMemberID = s.StaffMemberID, StaffCode = s.StaffCode, FirstName = contact.FirstName, LastName = contact.LastName,
                        EmailPersonal = contact.EmailPersonal, EmailBusiness = contact.EmailBusiness
                    }).OrderBy(r => r.StaffCode).ToList();
        }

        public DOStaffMember GetStaffMember(int staffMemberID)
        {
            DOStaffMember staffMember = Records.Copy(StaffNotDeleted.FirstOrDefault(s => s.StaffMemberID == staffMemberID));
            // The member's images are those the screen stored for it (apart from the member).
            if (staffMember != null)
                staffMember.Thumbnails = Records.CopyAll(_server.Store.Table<DOResource>()
                    .Where(r => r.Entity == InfusionEntity.Staff && r.EntityID == staffMemberID && r.ResourceType == ResourceType.Image));
            return staffMember;
        }

        public DOStaffMember GetStaffMemberByCode(string staffCode)
        {
            return Records.Copy(StaffNotDeleted.FirstOrDefault(s => string.Equals(s.StaffCode, staffCode, StringComparison.OrdinalIgnoreCase)));
        }

        public DOStaffMember SaveStaffMember(DOStaffMember staffMember)
        {
            if (staffMember.HasUser && staffMember.User != null)
            {
                staffMember.User = _server.Store.Table<DOUser>().Save(staffMember.User, u => u.UserID, (u, id) => u.UserID = id);
                staffMember.UserID = staffMember.User.UserID;
            }
            // The screen saves its images apart and sends no thumbnails: the member keeps those it has (a new one none).
            if (staffMember.Thumbnails == null)
            {
                DOStaffMember stored = _server.Store.Table<DOStaffMember>().FirstOrDefault(s => s.StaffMemberID == staffMember.StaffMemberID);
                staffMember.Thumbnails = stored == null || stored.Thumbnails == null ? new List<DOResource>() : stored.Thumbnails;
            }
            return _server.Store.Table<DOStaffMember>().Save(staffMember, s => s.StaffMemberID, (s, id) => s.StaffMemberID = id);
        }

        public bool IsStaffCodeUnique(string staffCode)
        {
            return GetStaffMemberByCode(staffCode) == null;
        }

        public DOStaffEmergencyContact CreateStaffEmergencyContact(int staffMemberID)
        {
            return new DOStaffEmergencyContact { StaffMemberID = staffMemberID, ContactDetail = new DOContactDetail() };
        }

        public void SaveStaffMemberBudget(DOStaffMemberBudget budget)
        {
            var budgets = _server.Store.Table<DOStaffMemberBudget>();
            budgets.RemoveAll(b => b.StaffMemberID == budget.StaffMemberID && b.FinancialYear.Date == budget.FinancialYear.Date);
            budgets.Add(Records.Copy(budget));
        }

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
                User = new DOUser(),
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
