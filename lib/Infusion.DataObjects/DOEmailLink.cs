using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>
    /// A link that sends a kind of document to one of a record's contacts. It is kept as a lookup of the
    /// CustomerEmailLinks collection: Description holds the record's ID, CustomField1 the contact's, CustomField2 the
    /// kind of document and Code which of the contact's addresses is used.
    /// </summary>
    [DataContract]
    public class DOEmailLink
    {
        [DataMember] public DOLookupExternal LookupExternal { get; set; }
        [DataMember] public DOAssociatedContact AssociatedContact { get; set; }

        public int EntityID
        {
            get { return Convert.ToInt32(LookupExternal.Description); }
            set { LookupExternal.Description = value.ToString(); }
        }

        public int AssociatedContactID
        {
            get { return Convert.ToInt32(LookupExternal.CustomField1); }
            set { LookupExternal.CustomField1 = value.ToString(); }
        }

        public EmailLinkTypes EmailLinkType
        {
            get { return (EmailLinkTypes)Convert.ToInt32(LookupExternal.CustomField2); }
            set { LookupExternal.CustomField2 = ((int)value).ToString(); }
        }

        public EmailToUse EmailToUseType
        {
            get { return (EmailToUse)Convert.ToInt32(LookupExternal.Code); }
            set { LookupExternal.Code = ((int)value).ToString(); }
        }
    }
}
