namespace Infusion.BFProxy
{
    public partial interface IBFAudit
    {
        /// <summary>Releases the current user's lock on the record.</summary>
        void ReleaseLockByType1(string typeName, object key);
    }
}
