namespace Infusion.BFProxy
{
    public interface IBFCallBack
    {
    }
}
