namespace Infusion.BFProxy
{
    public interface IBFCustomField
    {
    }
}
