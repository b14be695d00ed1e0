/*
 * Holds the members that the customer contracts deriving from it share, and itself derives from
 * DOBase. DataContractSerializer writes base members with the derived ones, and each class in the
 * chain is marked DataContract.
 */
using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Customers
{
    /// <summary>What every form of a customer record carries: a full customer or a row of the customers grid.</summary>
    [DataContract]
    public class DOCustomerBase : DOBase
    {
        [DataMember] public int CustomerID { get; set; }
        [DataMember] public string CustomerIDNatural { get; set; }
        [DataMember] public string CustomerCode { get; set; }
        [DataMember] public CustomerAccountType CustomerAccountType { get; set; }
        [DataMember] public int ContactDetailID { get; set; }
        /// <summary>
        /// Carried beside ContactDetailID; nothing here keeps the two in step.
        /// </summary>
        [DataMember] public DOContactDetail ContactDetail { get; set; }
        [DataMember] public int CreatedBy { get; set; }
        [DataMember] public string CreatedByName { get; set; }
        [DataMember] public DateTime CreatedDate { get; set; }
        [DataMember] public int Version { get; set; }
        [DataMember] public string CustomerDisplayName { get; set; }
    }
}
