/*
 * One entry of a user-maintained list. It derives from DOBase, so a screen can edit it and undo
 * the edit, and DOEmailLink stores numbers in its string fields.
 */
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A choice of a list that users maintain (regions, groups, e-mail links, templates...).</summary>
    [DataContract]
    public class DOLookupExternal : DOBase
    {
        [DataMember] public int LookupID { get; set; }
        [DataMember] public LookupExternal Collection { get; set; }
        [DataMember] public string Code { get; set; }
        /// <summary>
        /// DOEmailLink parses this with Convert.ToInt32: "42" reads as 42, null reads as 0, and
        /// non-numeric text throws FormatException.
        /// </summary>
        [DataMember] public string Description { get; set; }
        [DataMember] public string CustomField1 { get; set; }
        [DataMember] public string CustomField2 { get; set; }
        [DataMember] public int Sequence { get; set; }
        [DataMember] public bool IsSystem { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public bool IsActive { get; set; }
        [DataMember] public int ParentID { get; set; }
    }
}
