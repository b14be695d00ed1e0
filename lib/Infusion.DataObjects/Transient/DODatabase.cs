using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    /// <summary>A company database on the server.</summary>
    [DataContract]
    public class DODatabase
    {
        [DataMember] public string PhysicalDatabaseName { get; set; }
    }
}
