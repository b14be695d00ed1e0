using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>An e-mail waiting in the queue to be sent.</summary>
    [DataContract]
    public class DOEmail
    {
        [DataMember] public string RecipientEmail { get; set; }
        [DataMember] public int DocumentType { get; set; }
        [DataMember] public bool IsAutoSend { get; set; }
    }
}
