using System;
using System.Runtime.Serialization;
using Infusion.CommonUtilities;

namespace Infusion.DataObjects
{
    /// <summary>A note kept on a record; a standard note (EntityID -1) is a ready-made text for the notes of an entity kind.</summary>
    [DataContract]
    public class DONoteValue : DOBase
    {
        [DataMember] public int NoteValueID { get; set; }
        [DataMember] public int EntityID { get; set; }
        [DataMember] public InfusionEntity Entity { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string Data { get; set; }
        [DataMember] public int CreatedBy { get; set; }
        [DataMember] public string CreatedByName { get; set; }
        [DataMember] public DateTime CreatedDate { get; set; }
        [DataMember] public bool CanEdit { get; set; }
        [DataMember] public bool CanDelete { get; set; }
        [DataMember] public DateTime UpdatedDate { get; set; }
    }
}
