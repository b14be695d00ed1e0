using Infusion.DataObjects.Transient;

namespace Infusion.BFProxy
{
    public partial interface IBFSecurity
    {
    }
}
