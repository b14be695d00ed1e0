namespace Infusion.BFProxy
{
    public partial interface IBFCallBack
    {
    }
}
