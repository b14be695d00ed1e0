using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>How the e-mails of one kind of document are sent.</summary>
    [DataContract]
    public class DOEmailMessage
    {
        [DataMember] public int DocumentType { get; set; }
        [DataMember] public string SendersEmail { get; set; }
        [DataMember] public bool IsSendBCC { get; set; }
        [DataMember] public bool IsUserDefaultEmail { get; set; }
    }
}
