/*
 * A saved import or export routine as a data contract built on DOBase. ActualFields lists the
 * fields it uses, and ActualParameters lists its conditions. AvailableFields lists the
 * DOImportExportField entries that could be picked.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.ImportExport
{
    /// <summary>A saved import or export: the kind of data, the file kind and the fields in their order.</summary>
    [DataContract]
    public class DOImportExportRoutine : DOBase
    {
        [DataMember] public int ImportExportRoutineID { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public ImportExportType RoutineType { get; set; }
        [DataMember] public int RoutineDataType { get; set; }
        [DataMember] public ImportExportFileType RoutineFileType { get; set; }
        [DataMember] public bool HasColumnHeaders { get; set; }
        /// <summary>
        /// The order of this list is the routine's field order, because DOImportExportRoutineField
        /// keeps no position of its own.
        /// </summary>
        [DataMember] public List<DOImportExportRoutineField> ActualFields { get; set; }
        [DataMember] public List<DOImportExportParameter> ActualParameters { get; set; }
        [DataMember] public List<DOImportExportField> AvailableFields { get; set; }
    }
}
