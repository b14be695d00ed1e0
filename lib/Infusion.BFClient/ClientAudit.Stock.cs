namespace Infusion.BFClient
{
    public partial class ClientAudit
    {
        public bool AcquireLockByType1(string typeName, object key, bool suppressExceptions)
        {
            return Channel.AcquireLockByType1(typeName, key, suppressExceptions);
        }

        public void ReleaseLockByType1(string typeName, object key)
        {
            Channel.ReleaseLockByType1(typeName, key);
        }
    }
}
