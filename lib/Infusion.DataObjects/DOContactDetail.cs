/*
 * Serializable contact of a person or business: name parts, several e-mail and phone fields, a
 * postal address with a country, and status flags. The class holds values only, and no member is
 * derived from another.
 */
using System;
using Infusion.CommonUtilities;
using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>The contact details of a person or business.</summary>
    [DataContract]
    public class DOContactDetail
    {
        [DataMember] public int ContactDetailID { get; set; }
        [DataMember] public string EmailPersonal { get; set; }
        [DataMember] public string EmailBusiness { get; set; }
        [DataMember] public PartyTitle Title { get; set; }
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string StreetNumber { get; set; }
        [DataMember] public string Address1 { get; set; }
        [DataMember] public string Address2 { get; set; }
        [DataMember] public string Suburb { get; set; }
        [DataMember] public string City { get; set; }
        [DataMember] public string PostCode { get; set; }
        /// <summary>
        /// CountryID and Country are filled separately, and nothing here keeps this ID equal to the
        /// object's own CountryID.
        /// </summary>
        [DataMember] public int CountryID { get; set; }
        [DataMember] public DOCountry Country { get; set; }
        [DataMember] public string PhoneHome { get; set; }
        [DataMember] public string PhoneHomeMobile { get; set; }
        [DataMember] public string PhoneBusiness { get; set; }
        [DataMember] public string PhoneBusinessExt { get; set; }
        [DataMember] public string PhoneBusinessMobile { get; set; }
        [DataMember] public string Fax { get; set; }
        [DataMember] public string VoIP { get; set; }
        [DataMember] public string Relationship { get; set; }
        /// <summary>
        /// FullName is stored, not built from FirstName and LastName, so changing those leaves it
        /// as it was.
        /// </summary>
        [DataMember] public string FullName { get; set; }
        [DataMember] public string Position { get; set; }
        [DataMember] public string PreferredName { get; set; }
        /// <summary>
        /// DateOfBirth is not nullable, so a birth date that was never set shows up as
        /// DateTime.MinValue.
        /// </summary>
        [DataMember] public DateTime DateOfBirth { get; set; }
        /// <summary>
        /// IsActive, IsDefault and IsDeleted are independent flags, and the class allows any mix of
        /// them.
        /// </summary>
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public bool IsDefault { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public int Version { get; set; }
        [DataMember] public string CompanyName { get; set; }
    }
}
