using Infusion.DataObjects.Transient;

namespace Infusion.BFClient
{
    public partial class ClientSecurity
    {
    }
}
