namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
    }
}
