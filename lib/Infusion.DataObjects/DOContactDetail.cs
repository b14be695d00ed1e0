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
    }
}
