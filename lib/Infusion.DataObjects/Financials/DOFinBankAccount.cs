/*
 * Bank-side details of a ledger bank account: its type, number and country, its opening
 * reconciliation balance, its last statement date and its version.
 */
using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Financials
{
    /// <summary>The bank details of a general-ledger account that is a bank account.</summary>
    [DataContract]
    public class DOFinBankAccount
    {
        [DataMember] public int AccountID { get; set; }
        /// <summary>
        /// Typed as the BankAccountType enum, despite the ID in its name.
        /// </summary>
        [DataMember] public BankAccountType BankAccountTypeID { get; set; }
        [DataMember] public string BankAccountNumber { get; set; }
        [DataMember] public int CountryID { get; set; }
        [DataMember] public double OpeningBankRecBal { get; set; }
        [DataMember] public DateTime LastStatementDate { get; set; }
        [DataMember] public DOCountry Country { get; set; }
        [DataMember] public int Version { get; set; }
    }
}
