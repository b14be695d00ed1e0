namespace Infusion.BFProxy
{
    public partial interface IBFAudit
    {
        /// <summary>Locks the record of the type and key for this session, as AcquireLockByType2 does for a lock that is not explicit.</summary>
        bool AcquireLockByType1(string typeName, object key, bool suppressExceptions);

        void ReleaseLockByType1(string typeName, object key);
    }
}
