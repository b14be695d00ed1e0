// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.CommonUtilities.Exceptions;

namespace InfusionServer
{
    public partial class BFSecurity
    {
        public void CheckSessionValid()
        {
            if (_server.CurrentSession == null)
                throw new SecurityException("Your session is no longer valid. Please log in again.");
        }
    }
}
