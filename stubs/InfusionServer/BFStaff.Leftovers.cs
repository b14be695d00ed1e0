// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects;
using Infusion.DataObjects.Staff;

namespace InfusionServer
{
    public partial class BFStaff
    {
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
            return Records.Copy(StaffNotDeleted.FirstOrDefault(s => s.StaffMemberID == staffMemberID));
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
    }
}
