using System;
using System.Runtime.Serialization;

namespace Infusion.DataObjects.Transient
{
    /// <summary>The session the server opened for a logged-in user.</summary>
    [DataContract]
    public partial class DOUserSession
    {
        [DataMember] public DOUser User { get; set; }
        [DataMember] public DOUserPreferenceContext UserPreferenceContext { get; set; }
    }

    [DataContract]
    public partial class DOUser
    {
        [DataMember] public int UserID { get; set; }
    }

    /// <summary>The logged-in user's preferences.</summary>
    [DataContract]
    public partial class DOUserPreferenceContext
    {
        [DataMember] public int Financials_DefaultBankAccount { get; set; }
    }

    /// <summary>The company's application settings.</summary>
    [DataContract]
    public partial class DOApplicationSettingContext
    {
        [DataMember] public DateTime System_FinancialYear { get; set; }
    }

    /// <summary>Tells the screens that a record is locked.</summary>
    public class DORecordLockInfo
    {
        public DORecordLockInfo(Exception lockException, RecordLockingType lockingType)
        {
            LockException = lockException;
            LockingType = lockingType;
        }

        public Exception LockException { get; private set; }
        public RecordLockingType LockingType { get; private set; }
    }

    public enum RecordLockingType
    {
        ExplicitLock,
        FixedAsset
    }
}
