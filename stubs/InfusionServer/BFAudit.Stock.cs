// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
namespace InfusionServer
{
    public partial class BFAudit
    {
        public bool AcquireLockByType1(string typeName, object key, bool suppressExceptions)
        {
            return AcquireLockByType2(typeName, key, suppressExceptions, false);
        }

        public void ReleaseLockByType1(string typeName, object key)
        {
            ReleaseLockByType2(typeName, key, _server.CurrentUserID);
        }
    }
}
