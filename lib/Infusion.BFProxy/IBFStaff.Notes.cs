using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFStaff
    {
        /// <summary>A new resource of the type for a record of the entity kind, not yet saved.</summary>
        DOResource CreateResource(ResourceType type, InfusionEntity entity);

        /// <summary>The stored resource with its data; FileNotFoundException when the server no longer has it.</summary>
        DOResource GetResource(DOResource resource);

        /// <summary>
        /// Removes the stored resource and its data from the server for good.
        /// </summary>
        void PurgeResource(DOResource resource);
    }
}
