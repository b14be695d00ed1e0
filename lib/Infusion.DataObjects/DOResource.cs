/*
 * Holds two data contracts: a stored file for an entity, with its bytes and thumbnail, and an
 * entry of the server's event log.
 */
using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A file kept by the server for an entity.</summary>
    [DataContract]
    public class DOResource
    {
        [DataMember] public int ResourceID { get; set; }
        [DataMember] public int EntityID { get; set; }
        [DataMember] public InfusionEntity Entity { get; set; }
        [DataMember] public ResourceType ResourceType { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string FileName { get; set; }
        [DataMember] public string FileLocation { get; set; }
        /// <summary>
        /// Byte arrays are serialized inline, as base64 in XML, so the whole file and its thumbnail
        /// travel with every copy of the object.
        /// </summary>
        [DataMember] public byte[] OriginalData { get; set; }
        [DataMember] public byte[] ThumbnailData { get; set; }
    }

    /// <summary>An event or exception logged on the server.</summary>
    [DataContract]
    public class DOEventLog
    {
        /// <summary>
        /// Each event-log member is a plain value, and the entry holds no reference to any other
        /// object.
        /// </summary>
        [DataMember] public int EventLogID { get; set; }
        [DataMember] public DateTime EventDate { get; set; }
        [DataMember] public string Category { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public EventLogEntryTypeInfusion EntryType { get; set; }
        [DataMember] public string Title { get; set; }
    }
}
