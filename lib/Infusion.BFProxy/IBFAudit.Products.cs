namespace Infusion.BFProxy
{
    public partial interface IBFAudit
    {
        /// <summary>Locks the record of the type and key for this session; false (or RecordLockException) when another user holds it.</summary>
        bool AcquireLockByType1(string typeName, object key, bool suppressExceptions);
        void ReleaseLockByType1(string typeName, object key);
        /// <summary>Locks the record that the object of the key stands for, as AcquireLockByType1 does by its type.</summary>
        bool AcquireLockByObject1(object record, object key, bool suppressExceptions);
        void ReleaseLockByObject1(object record, object key);
    }
}
