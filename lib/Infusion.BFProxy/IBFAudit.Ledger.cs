namespace Infusion.BFProxy
{
    public partial interface IBFAudit
    {
        /// <summary>Locks the record of the type and key for this session, as AcquireLockByType2 does.</summary>
        bool AcquireLockByType1(string typeName, object key, bool suppressExceptions);
    }
}
