using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomField
    {
        /// <summary>A new custom field of the entity kind (of fixed assets, of the asset type), not yet saved.</summary>
        DOCustomField CreateCustomField(InfusionEntity entity, int fixedAssetTypeID);

        DOCustomField GetCustomField(int customFieldID);

        /// <summary>The custom fields of the entity kind (of fixed assets, of the asset type), in their order.</summary>
        List<DOCustomField> GetCustomFields(InfusionEntity entity, int fixedAssetTypeID);

        DOCustomField SaveCustomField(DOCustomField customField);

        void PurgeCustomField(DOCustomField customField);

        /// <summary>A value of each custom field of the entity kind for the record (empty where none is kept).</summary>
        List<DOCustomFieldValue> GetCustomFieldValues(int entityID, InfusionEntity entity);

        /// <summary>A value of each custom field of the asset type for the fixed asset (empty where none is kept).</summary>
        List<DOCustomFieldValue> GetFixedAssetCustomFieldValues(int entityID, int fixedAssetTypeID);
    }
}
