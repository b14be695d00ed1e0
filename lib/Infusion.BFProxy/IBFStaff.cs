namespace Infusion.BFProxy
{
    public partial interface IBFStaff
    {
    }
}
