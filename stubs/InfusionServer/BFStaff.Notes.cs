// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.IO;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFStaff
    {
        public DOResource CreateResource(ResourceType type, InfusionEntity entity)
        {
            return new DOResource { ResourceType = type, Entity = entity };
        }

        public DOResource GetResource(DOResource resource)
        {
            DOResource stored = _server.Store.Table<DOResource>().FirstOrDefault(r => r.ResourceID == resource.ResourceID);
            if (stored == null)
                throw new FileNotFoundException("The server has no resource " + resource.ResourceID + ".");
            return Records.Copy(stored);
        }

        public void PurgeResource(DOResource resource)
        {
            _server.Store.Table<DOResource>().RemoveAll(r => r.ResourceID == resource.ResourceID);
        }
    }
}
