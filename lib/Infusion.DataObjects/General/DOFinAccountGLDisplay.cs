/*
 * One node of the chart of accounts, held as display strings.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.General
{
    /// <summary>A general-ledger account as the chart of accounts' tree shows it.</summary>
    [DataContract]
    public class DOFinAccountGLDisplay
    {
        [DataMember] public int AccountID { get; set; }
        [DataMember] public string AccountCode { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string FinObjectTypeDisplayName { get; set; }
        [DataMember] public string AccountTypeDisplayName { get; set; }
        /// <summary>
        /// Children holds nodes of this same type, so the tree can be any depth. The whole subtree
        /// is serialized along with its parent.
        /// </summary>
        [DataMember] public List<DOFinAccountGLDisplay> Children { get; set; }
    }
}
