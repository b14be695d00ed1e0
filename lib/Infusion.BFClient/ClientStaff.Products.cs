/*
 * Gets ClientStaff's list of all staff results through Channel, with no filter.
 */
using System.Collections.Generic;
using Infusion.DataObjects.Staff;

namespace Infusion.BFClient
{
    public partial class ClientStaff
    {
        public List<DOStaffResult> GetAllStaffResult()
        {
            return Channel.GetAllStaffResult();
        }
    }
}
