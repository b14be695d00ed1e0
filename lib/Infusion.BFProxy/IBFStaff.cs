namespace Infusion.BFProxy
{
    public interface IBFStaff
    {
    }
}
