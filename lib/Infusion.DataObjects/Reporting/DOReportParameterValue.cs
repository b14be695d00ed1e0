using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Reporting
{
    /// <summary>One choice of a report parameter: a named value or date range.</summary>
    [DataContract]
    public class DOReportParameterValue
    {
        [DataMember] public string Value { get; set; }
        [DataMember] public DateTime DateTimeValue { get; set; }
        [DataMember] public DateTime DateTimeValueTo { get; set; }
    }
}
