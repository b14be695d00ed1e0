using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.ImportExport
{
    /// <summary>Where a routine's field comes from in the file (a column, for one).</summary>
    [DataContract]
    public class DOImportExportMapping
    {
        [DataMember] public int ImportExportMappingID { get; set; }
        [DataMember] public int ImportExportFieldID { get; set; }
        [DataMember] public int ImportExportRoutineID { get; set; }
        [DataMember] public ImportExportMappingRuleType RuleType { get; set; }
        [DataMember] public int RuleValue { get; set; }
        [DataMember] public string RuleDisplayName { get; set; }
    }
}
