using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Financials
{
    /// <summary>The bank details of a general-ledger account.</summary>
    [DataContract]
    public class DOFinAccountBank
    {
        [DataMember] public BankAccountType BankAccountTypeID { get; set; }
    }
}
