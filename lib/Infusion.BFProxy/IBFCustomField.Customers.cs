using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomField
    {
        /// <summary>The custom fields of the kind of record that are shown in its grid.</summary>
        List<DOCustomField> GetCustomFieldsDisplayable(InfusionEntity entity);
    }
}
