namespace Infusion.BFProxy
{
    public partial interface IBFProduct
    {
    }
}
