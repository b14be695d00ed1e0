// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
namespace InfusionServer
{
    public partial class BFAudit
    {
        public void ReleaseLockByType1(string typeName, object key)
        {
            ReleaseLockByType2(typeName, key, _server.CurrentUserID);
        }
    }
}
