using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    public partial class DOApplicationSettingContext
    {
        /// <summary>The last month end that depreciation was processed to.</summary>
        [DataMember] public DateTime FixedAsset_DepreciationLastProcessed { get; set; }
    }
}
