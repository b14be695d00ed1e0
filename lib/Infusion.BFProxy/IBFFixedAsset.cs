namespace Infusion.BFProxy
{
    public partial interface IBFFixedAsset
    {
    }
}
