/*
 * Serializable country with its ID and two name members, CountryName and Name, which are set
 * independently.
 */
using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    [DataContract]
    public class DOCountry
    {
        [DataMember] public string CountryName { get; set; }
        [DataMember] public int CountryID { get; set; }
        [DataMember] public string Name { get; set; }
    }
}
