namespace Infusion.BFProxy
{
    public interface IBFLookup
    {
    }
}
