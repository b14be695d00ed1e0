using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>An e-mail in the server's queue.</summary>
    [DataContract]
    public class DOEmail
    {
        [DataMember] public int DocumentType { get; set; }
        [DataMember] public bool IsAutoSend { get; set; }
    }
}
