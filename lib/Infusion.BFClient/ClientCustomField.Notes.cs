/*
 * Custom field calls forwarded to Channel: fields are created, fetched, listed, saved and purged,
 * and values are listed either by entity or by fixed asset type.
 */
using System.Collections.Generic;
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientCustomField
    {
        /// <summary>
        /// Creation and listing both take an InfusionEntity with a fixedAssetTypeID.
        /// </summary>
        public DOCustomField CreateCustomField(InfusionEntity entity, int fixedAssetTypeID)
        {
            return Channel.CreateCustomField(entity, fixedAssetTypeID);
        }

        public DOCustomField GetCustomField(int customFieldID)
        {
            return Channel.GetCustomField(customFieldID);
        }

        public List<DOCustomField> GetCustomFields(InfusionEntity entity, int fixedAssetTypeID)
        {
            return Channel.GetCustomFields(entity, fixedAssetTypeID);
        }

        /// <summary>
        /// Returns the channel's DOCustomField. The argument is sent as is and is not updated by
        /// this wrapper.
        /// </summary>
        public DOCustomField SaveCustomField(DOCustomField customField)
        {
            return Channel.SaveCustomField(customField);
        }

        public void PurgeCustomField(DOCustomField customField)
        {
            Channel.PurgeCustomField(customField);
        }

        public List<DOCustomFieldValue> GetCustomFieldValues(int entityID, InfusionEntity entity)
        {
            return Channel.GetCustomFieldValues(entityID, entity);
        }

        /// <summary>
        /// Uses a fixedAssetTypeID in place of the InfusionEntity that GetCustomFieldValues takes.
        /// </summary>
        public List<DOCustomFieldValue> GetFixedAssetCustomFieldValues(int entityID, int fixedAssetTypeID)
        {
            return Channel.GetFixedAssetCustomFieldValues(entityID, fixedAssetTypeID);
        }
    }
}
