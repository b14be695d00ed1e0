namespace Infusion.BFProxy
{
    public interface IBFProduct
    {
    }
}
