namespace Infusion.BFProxy
{
    public partial interface IBFAudit
    {
    }
}
