/*
 * General-ledger account as a serializable tree node, with its types, bank and currency details,
 * notes, custom fields and audit stamps. DOBase's undo copies properties back from a shallow
 * MemberwiseClone, so Children and Notes come back as the same list references, not as their
 * earlier contents.
 */
using Infusion.DataObjects.Common;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Financials
{
    /// <summary>A general-ledger account.</summary>
    [DataContract]
    public class DOFinAccountGL : DOBase
    {
        [DataMember] public int AccountID { get; set; }
        [DataMember] public int CurrencyID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string AccountCode { get; set; }
        [DataMember] public double SortNumber { get; set; }
        [DataMember] public int ParentID { get; set; }
        [DataMember] public int ForeignCurrencyParentID { get; set; }
        /// <summary>
        /// Each ID here and its object member (FinObjectType, AccountType) are set separately, and
        /// nothing keeps them in step.
        /// </summary>
        [DataMember] public int FinObjectTypeID { get; set; }
        [DataMember] public DOLookupInternal FinObjectType { get; set; }
        [DataMember] public string FinObjectTypeDisplayName { get; set; }
        [DataMember] public int AccountTypeID { get; set; }
        [DataMember] public DOLookupInternal AccountType { get; set; }
        [DataMember] public string AccountTypeDisplayName { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public int Version { get; set; }
        /// <summary>
        /// Without reference preservation in the data contract, an account that can be reached from
        /// itself through Children cannot be serialized.
        /// </summary>
        [DataMember] public List<DOFinAccountGL> Children { get; set; }
        [DataMember] public DOFinBankAccount BankAccount { get; set; }
        /// <summary>
        /// DOFinAccountGLResult declares its own OpeningBalance, which hides this one, so which
        /// value is read depends on the reference's static type.
        /// </summary>
        [DataMember] public double OpeningBalance { get; set; }
        [DataMember] public string BankAccountWebsite { get; set; }
        [DataMember] public DOCurrency Currency { get; set; }
        [DataMember] public IList<DONoteValue> Notes { get; set; }
        [DataMember] public bool Visible { get; set; }
        [DataMember] public DOFinAccountGL InventoryAccount { get; set; }
        [DataMember] public DOFinAccountGL ClosingInventoryAccount { get; set; }
        [DataMember] public List<DOFinAccountConsolidation> ConsolidatedAccounts { get; set; }
        [DataMember] public List<DOCustomFieldValue> CustomFields { get; set; }
        [DataMember] public DateTime CreatedDate { get; set; }
        [DataMember] public int CreatedBy { get; set; }
        [DataMember] public DateTime UpdatedDate { get; set; }
        [DataMember] public int UpdatedBy { get; set; }
    }
}
