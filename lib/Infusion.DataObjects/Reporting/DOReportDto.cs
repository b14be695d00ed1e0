using System.IO;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Reporting
{
    /// <summary>A rendered report and what came with it.</summary>
    [DataContract]
    public class DOReportDto
    {
        [DataMember] public MemoryStream ReportStream { get; set; }
        [DataMember] public string UserData { get; set; }
        [DataMember] public string ReportDisplayName { get; set; }
    }
}
