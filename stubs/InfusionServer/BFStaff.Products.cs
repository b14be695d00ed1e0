// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using Infusion.DataObjects.Staff;

namespace InfusionServer
{
    public partial class BFStaff
    {
        public List<DOStaffResult> GetAllStaffResult()
        {
            return _server.Store.Table<DOStaffResult>().CopyAll();
        }
    }
}
