/*
 * One asset's depreciation under a single group: its method, its rate and its running totals.
 * DOFixedAsset keeps a list of these in AssetDepreciations.
 */
using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.FixedAsset
{
    /// <summary>How an asset depreciates in one depreciation group (accounting, tax...), and how far it has.</summary>
    [DataContract]
    public class DOAssetDepreciation
    {
        [DataMember] public DOLookupExternal Depreciation { get; set; }
        [DataMember] public int DepreciationType { get; set; }
        [DataMember] public double DepreciationRate { get; set; }
        [DataMember] public double AccumulatedDepreciation { get; set; }
        [DataMember] public double CurrentYearDepreciation { get; set; }
        /// <summary>
        /// This class does not compute the book value from the other totals; the sender sets it.
        /// </summary>
        [DataMember] public double CurrentBookValue { get; set; }
        /// <summary>
        /// If this is never set, it stays at DateTime.MinValue, the default for a DateTime that is
        /// not nullable.
        /// </summary>
        [DataMember] public DateTime DepLastProcessed { get; set; }
        [DataMember] public int AssetDepreciationID { get; set; }
        [DataMember] public bool IsActive { get; set; }
    }
}
