/*
 * Carries the licence terms and the licensed company's details between server and client as a data
 * contract. It holds values only: no member here checks expiry, grace days or user counts.
 */
using Infusion.CommonUtilities;
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>The company's licence to use Infusion, as the licensing server issued it.</summary>
    [DataContract]
    public class DOLicence
    {
        [DataMember] public string RegistrationCode { get; set; }
        [DataMember] public string CompanyName { get; set; }
        [DataMember] public string PartnerName { get; set; }
        [DataMember] public bool IsDemo { get; set; }
        [DataMember] public bool IsRegisteredReadOnly { get; set; }
        [DataMember] public DateTime ExpiryDate { get; set; }
        [DataMember] public DateTime LastRenewalDate { get; set; }
        [DataMember] public int GraceDays { get; set; }
        [DataMember] public int JobManUsers { get; set; }
        [DataMember] public string CompanyEmail { get; set; }
        [DataMember] public string CompanyPhone { get; set; }
        [DataMember] public string CompanyFax { get; set; }
        [DataMember] public string AddressLine1 { get; set; }
        [DataMember] public string AddressLine2 { get; set; }
        [DataMember] public string AddressSuburb { get; set; }
        [DataMember] public string AddressCity { get; set; }
        [DataMember] public string ContactName { get; set; }
        [DataMember] public string ContactEmail { get; set; }
        [DataMember] public string ContactPosition { get; set; }
        /// <summary>
        /// The user and terminal counts are plain ints and stay 0 when they are never set.
        /// </summary>
        [DataMember] public int ConcurrentUsers { get; set; }
        [DataMember] public int POSTerminals { get; set; }
        /// <summary>
        /// A null array means no modules were set, and iterating it without a check throws
        /// NullReferenceException.
        /// </summary>
        [DataMember] public InfusionModules[] Modules { get; set; }
    }
}
