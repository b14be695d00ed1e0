namespace Infusion.BFClient
{
    public partial class ClientAudit
    {
        public void ReleaseLockByType1(string typeName, object key)
        {
            Channel.ReleaseLockByType1(typeName, key);
        }
    }
}
