using System.Runtime.Serialization;

namespace Infusion.DataObjects.Reporting
{
    /// <summary>A parameter that a screen hands to the report it opens: its name and value, hidden from the user or not.</summary>
    [DataContract]
    public class DOReportParameterClient
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string Value { get; set; }
        [DataMember] public bool IsHidden { get; set; }
    }
}
