namespace Infusion.BFClient
{
    public partial class ClientAudit
    {
        /// <summary>The explicit lock of the record, as the screens that name no lock kind ask for it.</summary>
        public bool AcquireLockByType2(string typeName, object key, bool suppressExceptions = false)
        {
            return AcquireLockByType2(typeName, key, suppressExceptions, true);
        }
    }
}
