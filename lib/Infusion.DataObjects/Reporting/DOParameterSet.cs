using System.Runtime.Serialization;

namespace Infusion.DataObjects.Reporting
{
    /// <summary>A set of values saved for a report's parameters.</summary>
    [DataContract]
    public class DOParameterSet
    {
        /// <summary>
        /// Identifies the saved set of parameter values.
        /// </summary>
        [DataMember] public int ParameterSetID { get; set; }
    }
}
