/*
 * One change to an asset's value under one depreciation group, as a data contract keyed by AssetID
 * and DepreciationID. It carries the amount, the kind of change and an audit number.
 */
using Infusion.CommonUtilities;
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A change to an asset's value under one of its depreciation groups.</summary>
    [DataContract]
    public class DOFixedAssetTransaction
    {
        [DataMember] public int FixedAssetTransactionID { get; set; }
        [DataMember] public int AssetID { get; set; }
        [DataMember] public int DepreciationID { get; set; }
        [DataMember] public int AuditNum { get; set; }
        [DataMember] public AssetTransactionType TransactionType { get; set; }
        [DataMember] public string Detail { get; set; }
        [DataMember] public DateTime CreatedDate { get; set; }
        /// <summary>
        /// This flag travels with the row; nothing in this class works it out.
        /// </summary>
        [DataMember] public bool CanReverseTransaction { get; set; }
        /// <summary>
        /// This matches DOFixedAssetJournalExport.JournalExportID, and it stays at the int default
        /// of 0 unless it is set.
        /// </summary>
        [DataMember] public int JournalExportID { get; set; }
        [DataMember] public double Amount { get; set; }
    }
}
