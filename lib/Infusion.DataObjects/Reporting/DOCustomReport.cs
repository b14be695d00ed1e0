using System.Runtime.Serialization;

namespace Infusion.DataObjects.Reporting
{
    /// <summary>An editable copy of a standard report, for the company or shared by all companies.</summary>
    [DataContract]
    public class DOCustomReport
    {
        [DataMember] public int CustomReportID { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public bool IsCommon { get; set; }
        [DataMember] public DOReport ParentReport { get; set; }
    }
}
