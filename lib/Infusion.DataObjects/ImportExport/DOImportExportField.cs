using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.ImportExport
{
    /// <summary>A field of a kind of data that routines can import or export: the property of the record it stands for.</summary>
    [DataContract]
    public class DOImportExportField
    {
        [DataMember] public int ImportExportFieldID { get; set; }
        [DataMember] public int RoutineDataTypeID { get; set; }
        [DataMember] public string ObjectPropertyName { get; set; }
        [DataMember] public bool IsRequired { get; set; }
        [DataMember] public bool AllowDuplicates { get; set; }
        [DataMember] public List<DOImportExportMapping> MadeUpOfItems { get; set; }
        [DataMember] public string FieldDisplayName { get; set; }
    }
}
