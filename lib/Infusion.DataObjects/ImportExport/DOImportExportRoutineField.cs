using System.Runtime.Serialization;

namespace Infusion.DataObjects.ImportExport
{
    /// <summary>A field a routine reads or writes, in the routine's order.</summary>
    [DataContract]
    public class DOImportExportRoutineField
    {
        [DataMember] public int ImportExportFieldID { get; set; }
        [DataMember] public int ImportExportRoutineID { get; set; }
        [DataMember] public DOImportExportField ImportExportField { get; set; }
    }
}
