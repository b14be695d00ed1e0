/*
 * Serializable queue entry for an outgoing e-mail: the recipient, the document kind and number,
 * the send flags, and its creation and sent times.
 */
using System;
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
        [DataMember] public int EmailID { get; set; }
        [DataMember] public bool IsTagged { get; set; }
        [DataMember] public bool IsHeld { get; set; }
        [DataMember] public bool IsDeleted { get; set; }
        [DataMember] public DateTime CreatedDate { get; set; }
        [DataMember] public int DocAuditNumber { get; set; }
        /// <summary>
        /// Nullable, unlike CreatedDate, so it can hold no value at all rather than
        /// DateTime.MinValue.
        /// </summary>
        [DataMember] public DateTime? SentDate { get; set; }
    }
}
