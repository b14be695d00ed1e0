/*
 * Data contract for a stock location: its number, description, a staff member number, its address
 * as a contact detail, and its bins, each of which points back by location number.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A place stock is kept.</summary>
    [DataContract]
    public class DOProductLocation
    {
        [DataMember] public int ProductLocationID { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public int StaffMemberID { get; set; }
        [DataMember] public List<DOProductLocationBin> BinLocations { get; set; }
        [DataMember] public DOContactDetail AddressDetail { get; set; }
    }
}
