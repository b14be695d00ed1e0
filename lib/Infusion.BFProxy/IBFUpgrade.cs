namespace Infusion.BFProxy
{
    public partial interface IBFUpgrade
    {
    }
}
