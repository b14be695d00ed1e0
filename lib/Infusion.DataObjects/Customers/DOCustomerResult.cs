using System.Runtime.Serialization;

namespace Infusion.DataObjects.Customers
{
    /// <summary>A customer as a row of the customers grid.</summary>
    [DataContract]
    public class DOCustomerResult : DOCustomerBase
    {
    }
}
