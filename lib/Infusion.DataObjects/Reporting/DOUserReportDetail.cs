using System.Runtime.Serialization;

namespace Infusion.DataObjects.Reporting
{
    /// <summary>The details of the user that a report prints in its header.</summary>
    [DataContract]
    public class DOUserReportDetail
    {
        /// <summary>
        /// The user's title as the report header prints it.
        /// </summary>
        [DataMember] public string Title { get; set; }
    }
}
