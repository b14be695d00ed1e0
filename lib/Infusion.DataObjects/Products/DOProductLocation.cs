using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Products
{
    /// <summary>A place where stock is kept, with its bins and the staff member in charge of it.</summary>
    [DataContract]
    public class DOProductLocation
    {
        [DataMember] public int ProductLocationID { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public int StaffMemberID { get; set; }
        [DataMember] public List<DOProductLocationBin> BinLocations { get; set; }
    }
}
