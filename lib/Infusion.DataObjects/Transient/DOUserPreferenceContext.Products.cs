using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Transient
{
    public partial class DOUserPreferenceContext
    {
        /// <summary>How the user last chose to redo kitset prices.</summary>
        [DataMember] public ProductPricesType Products_KitsetRepriceType { get; set; }
    }
}
