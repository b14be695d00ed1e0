namespace Infusion.BFProxy
{
    public interface IBFUpgrade
    {
    }
}
