namespace Infusion.BFProxy
{
    public partial interface IBFLookup
    {
    }
}
