// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFCustomField
    {
        public List<DOCustomField> GetCustomFieldsDisplayable(InfusionEntity entity)
        {
            return _server.Store.Table<DOCustomField>().Where(f => f.Entity == entity && f.IsDisplayable).Select(Records.Copy).ToList();
        }
    }
}
