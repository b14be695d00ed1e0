using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects.Reporting
{
    /// <summary>A parameter of a report and the value given for it: one value, or a range from and to.</summary>
    [DataContract]
    public class DOReportParameter
    {
        [DataMember] public int ReportID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public string DisplayValue { get; set; }
        [DataMember] public ReportParameterType ParameterType { get; set; }
        [DataMember] public ReportDataType DataType { get; set; }
        [DataMember] public string LookupList { get; set; }
        [DataMember] public object Value { get; set; }
        [DataMember] public string RangeValueFrom { get; set; }
        [DataMember] public string RangeValueTo { get; set; }
        [DataMember] public bool IsValid { get; set; }
        [DataMember] public DateTime DateTimeValue { get; set; }
        /// <summary>The order the parameter shows in; 99999 keeps it out of sight.</summary>
        [DataMember] public int Sequence { get; set; }
        [DataMember] public bool BooleanValue { get; set; }
        [DataMember] public DateTime DateTimeValueTo { get; set; }
    }
}
