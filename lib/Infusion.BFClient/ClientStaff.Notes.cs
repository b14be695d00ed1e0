/*
 * Resource calls of ClientStaff, each forwarded to the same-named Channel member. GetResource
 * takes a DOResource rather than an ID and returns the one Channel gives back.
 */
using Infusion.BFProxy;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientStaff
    {
        public DOResource CreateResource(ResourceType type, InfusionEntity entity)
        {
            return Channel.CreateResource(type, entity);
        }

        public DOResource GetResource(DOResource resource)
        {
            return Channel.GetResource(resource);
        }

        public void PurgeResource(DOResource resource)
        {
            Channel.PurgeResource(resource);
        }
    }
}
