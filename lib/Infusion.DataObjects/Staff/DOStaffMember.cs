/*
 * Data contract for a staff member's full record, on top of DOStaffMemberBase. It holds the code,
 * active and deleted flags, start and finish dates, and department and default location numbers.
 * The contact detail and the linked user each come as an object and a number. It also carries
 * point-of-sale and job management flags, and lists of notes, custom fields, documents,
 * thumbnails, signatures and emergency contacts. None of the collections is created here, so each
 * is null until filled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Staff
{
    /// <summary>A member of staff; a user logs in as one.</summary>
    [DataContract]
    public class DOStaffMember : DOStaffMemberBase
    {
        [DataMember] public bool IsReadOnly { get; set; }
        [DataMember] public int StaffMemberID { get; set; }
        [DataMember] public string StaffCode { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public DOUser User { get; set; }
        [DataMember] public DOContactDetail ContactDetail { get; set; }
        [DataMember] public bool IsPOSUser { get; set; }
        [DataMember] public bool IsJobManagementUser { get; set; }
        [DataMember] public bool HasUser { get; set; }
        [DataMember] public DateTime StartDate { get; set; }
        [DataMember] public DateTime FinishDate { get; set; }
        [DataMember] public int DepartmentID { get; set; }
        [DataMember] public int UserID { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        /// <summary>
        /// Notes is an ObservableCollection, so a view bound to it sees items added or removed. The
        /// other lists are plain Lists and raise no such events.
        /// </summary>
        [DataMember] public ObservableCollection<DONoteValue> Notes { get; set; }
        [DataMember] public List<DOCustomFieldValue> CustomFields { get; set; }
        [DataMember] public List<DOResource> Documents { get; set; }
        [DataMember] public List<DOResource> Thumbnails { get; set; }
        [DataMember] public List<DOResource> SignaturesRtf { get; set; }
        [DataMember] public List<DOStaffEmergencyContact> EmergencyContacts { get; set; }
        [DataMember] public int DefaultLocationID { get; set; }
        [DataMember] public int ContactDetailID { get; set; }
        /// <summary>The staff member's name, first and last.</summary>
        [DataMember] public string FullName { get; set; }
    }
}
