using System.Collections.Generic;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Reporting
{
    /// <summary>A report the server runs: its parameters, its saved parameter sets and, in a list of reports, the reports under it.</summary>
    [DataContract]
    public class DOReport
    {
        [DataMember] public int ReportID { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public ReportType ReportType { get; set; }
        [DataMember] public string DefaultTitle { get; set; }
        [DataMember] public bool IsFavourite { get; set; }
        [DataMember] public bool NoData { get; set; }
        [DataMember] public List<DOReportParameter> Parameters { get; set; }
        [DataMember] public List<DOParameterSet> ParameterSets { get; set; }
        [DataMember] public List<DOReport> Reports { get; set; }
        [DataMember] public DOUserReportDetail UserReportDetail { get; set; }
    }
}
