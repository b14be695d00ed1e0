using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects
{
    /// <summary>A weekly backup time (the day and hour of ScheduleDateTime); a system one makes rollback points.</summary>
    [DataContract]
    public class DOAdminBackupSchedule
    {
        [DataMember] public int AdminBackupScheduleID { get; set; }
        [DataMember] public int UserID { get; set; }
        [DataMember] public DateTime ScheduleDateTime { get; set; }
        [DataMember] public bool IsSystem { get; set; }
    }
}
