using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>A country an address can be in.</summary>
    [DataContract]
    public class DOCountry
    {
    }
}
