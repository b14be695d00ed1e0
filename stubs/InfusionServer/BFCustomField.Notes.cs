// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFCustomField
    {
        public DOCustomField CreateCustomField(InfusionEntity entity, int fixedAssetTypeID)
        {
            return new DOCustomField { Entity = entity, FixedAssetTypeID = fixedAssetTypeID };
        }

        public DOCustomField GetCustomField(int customFieldID)
        {
            return Records.Copy(_server.Store.Table<DOCustomField>().FirstOrDefault(f => f.CustomFieldID == customFieldID));
        }

        public List<DOCustomField> GetCustomFields(InfusionEntity entity, int fixedAssetTypeID)
        {
            return Records.CopyAll(_server.Store.Table<DOCustomField>()
                .Where(f => f.Entity == entity && f.FixedAssetTypeID == fixedAssetTypeID).OrderBy(f => f.Sequence));
        }

        public DOCustomField SaveCustomField(DOCustomField customField)
        {
            Records.Save(_server.Store.Table<DOCustomField>(), customField, f => f.CustomFieldID, (f, id) => f.CustomFieldID = id);
            return Records.Copy(customField);
        }

        /// <summary>Deletes the custom field and the values kept for it.</summary>
        public void PurgeCustomField(DOCustomField customField)
        {
            _server.Store.Table<DOCustomField>().RemoveAll(f => f.CustomFieldID == customField.CustomFieldID);
            _server.Store.Table<DOCustomFieldValue>().RemoveAll(v => v.CustomField.CustomFieldID == customField.CustomFieldID);
        }

        public List<DOCustomFieldValue> GetCustomFieldValues(int entityID, InfusionEntity entity)
        {
            return GetValues(entityID, GetCustomFields(entity, 0));
        }

        public List<DOCustomFieldValue> GetFixedAssetCustomFieldValues(int entityID, int fixedAssetTypeID)
        {
            return GetValues(entityID, GetCustomFields(InfusionEntity.FixedAsset, fixedAssetTypeID));
        }

        private List<DOCustomFieldValue> GetValues(int entityID, List<DOCustomField> fields)
        {
            var values = _server.Store.Table<DOCustomFieldValue>();
            return fields.Select(field =>
            {
                var value = Records.Copy(values.FirstOrDefault(v => v.EntityID == entityID && v.CustomField.CustomFieldID == field.CustomFieldID))
                    ?? new DOCustomFieldValue { EntityID = entityID };
                value.CustomField = field;
                return value;
            }).ToList();
        }
    }
}
