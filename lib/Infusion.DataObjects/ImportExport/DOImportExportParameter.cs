/*
 * An export condition, linked to its routine by ImportExportRoutineID. DOImportExportRoutine holds
 * these in ActualParameters.
 */
using System.Runtime.Serialization;

namespace Infusion.DataObjects.ImportExport
{
    /// <summary>A condition an export routine asks for.</summary>
    [DataContract]
    public class DOImportExportParameter
    {
        [DataMember] public int ParameterID { get; set; }
        [DataMember] public int ImportExportRoutineID { get; set; }
        [DataMember] public int RoutineDataTypeID { get; set; }
        [DataMember] public bool IsRequired { get; set; }
    }
}
