namespace Infusion.BFClient
{
    public partial class ClientAudit
    {
    }
}
