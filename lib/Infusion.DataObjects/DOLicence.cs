using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>The licence of a company: who holds it and what it grants.</summary>
    [DataContract]
    public class DOLicence
    {
        [DataMember] public bool IsDemo { get; set; }
        [DataMember] public string CompanyName { get; set; }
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
        [DataMember] public int ConcurrentUsers { get; set; }
        [DataMember] public int POSTerminals { get; set; }
        [DataMember] public InfusionModules[] Modules { get; set; }
    }
}
