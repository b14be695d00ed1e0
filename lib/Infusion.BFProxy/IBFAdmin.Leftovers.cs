using Infusion.DataObjects.ImportExport;
using Infusion.CommonUtilities;
using System.IO;
using System.Collections.Generic;
using System;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFAdmin
    {
        /// <summary>The company's tax rate (a percentage) in force on the day.</summary>
        double GetCurrentTaxRate(DateTime date, DOCountry country);
        List<DOImportExportRoutine> GetImportExportRoutines(ImportExportType routineType);
        DOImportExportRoutine GetImportExportRoutineByID(int importExportRoutineID);
        DOImportExportRoutine CreateNewImportExportRoutine(ImportExportType routineType, ImportExportFileType fileType, int routineDataType, string name);
        void SaveImportExportRoutine(DOImportExportRoutine routine);
        void DeleteImportExportRoutine(DOImportExportRoutine routine);
        /// <summary>The kinds of data that routines import or export (ImportRoutineDataTypes).</summary>
        List<DOLookupInternal> GetImportExportDataTypes(ImportExportType routineType);
        /// <summary>The fields that routines of the kind of data can read or write.</summary>
        List<DOImportExportField> GetImportExportAvailableFields(ImportExportType routineType, int routineDataType);
        /// <summary>The conditions that exports of the kind of data can ask for.</summary>
        List<DOImportExportParameter> GetImportExportAvailableParameters(int routineDataType, List<DOImportExportField> selectedFields);
        List<DOImportExportParameter> GetImportExportRoutineParameters(int importExportRoutineID);
        /// <summary>Adds a record of the routine's kind of data for each line of the CSV file; says how many it added.</summary>
        string ImportData(DOImportExportRoutine routine, MemoryStream file);
        /// <summary>The server file that holds the routine's kind of data as CSV, or null when there is none.</summary>
        string ExportData(DOImportExportRoutine routine);
    }
}
