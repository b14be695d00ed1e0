using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>A batch of fixed-asset journals exported to the ledger.</summary>
    [DataContract]
    public class DOFixedAssetJournalExport
    {
        [DataMember] public int JournalExportID { get; set; }
        [DataMember] public DateTime ExportDate { get; set; }
    }
}
