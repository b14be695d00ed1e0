using Infusion.DataObjects.ImportExport;
using Infusion.CommonUtilities;
using System.IO;
using System.Collections.Generic;
using System;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientAdmin
    {
        public double GetCurrentTaxRate(DateTime date, DOCountry country) { return Channel.GetCurrentTaxRate(date, country); }
        public List<DOImportExportRoutine> GetImportExportRoutines(ImportExportType routineType) { return Channel.GetImportExportRoutines(routineType); }
        public DOImportExportRoutine GetImportExportRoutineByID(int importExportRoutineID) { return Channel.GetImportExportRoutineByID(importExportRoutineID); }

        public DOImportExportRoutine CreateNewImportExportRoutine(ImportExportType routineType, ImportExportFileType fileType, int routineDataType, string name)
        {
            return Channel.CreateNewImportExportRoutine(routineType, fileType, routineDataType, name);
        }

        public void SaveImportExportRoutine(DOImportExportRoutine routine) { Channel.SaveImportExportRoutine(routine); }
        public void DeleteImportExportRoutine(DOImportExportRoutine routine) { Channel.DeleteImportExportRoutine(routine); }
        public List<DOLookupInternal> GetImportExportDataTypes(ImportExportType routineType) { return Channel.GetImportExportDataTypes(routineType); }

        public List<DOImportExportField> GetImportExportAvailableFields(ImportExportType routineType, int routineDataType)
        {
            return Channel.GetImportExportAvailableFields(routineType, routineDataType);
        }

        public List<DOImportExportParameter> GetImportExportAvailableParameters(int routineDataType, List<DOImportExportField> selectedFields)
        {
            return Channel.GetImportExportAvailableParameters(routineDataType, selectedFields);
        }

        public List<DOImportExportParameter> GetImportExportRoutineParameters(int importExportRoutineID) { return Channel.GetImportExportRoutineParameters(importExportRoutineID); }
        public string ImportData(DOImportExportRoutine routine, MemoryStream file) { return Channel.ImportData(routine, file); }
        public string ExportData(DOImportExportRoutine routine) { return Channel.ExportData(routine); }
    }
}
