using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>The default message e-mailed with a kind of document (DocumentType).</summary>
    [DataContract]
    public class DOEmailMessage
    {
        [DataMember] public int DocumentType { get; set; }
        [DataMember] public string SendersEmail { get; set; }
        [DataMember] public bool IsSendBCC { get; set; }
        [DataMember] public bool IsUserDefaultEmail { get; set; }
    }
}
