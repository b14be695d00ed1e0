namespace Infusion.BFProxy
{
    public interface IBFFixedAsset
    {
    }
}
