namespace Infusion.BFProxy
{
    public partial interface IBFCustomField
    {
    }
}
