/*
 * Returns the channel's list of displayable custom fields for one InfusionEntity, unchanged.
 */
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientCustomField
    {
        public List<DOCustomField> GetCustomFieldsDisplayable(InfusionEntity entity)
        {
            return Channel.GetCustomFieldsDisplayable(entity);
        }
    }
}
