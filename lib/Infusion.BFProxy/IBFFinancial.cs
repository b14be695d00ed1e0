namespace Infusion.BFProxy
{
    public interface IBFFinancial
    {
    }
}
