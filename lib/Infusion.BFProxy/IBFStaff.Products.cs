/*
 * Declares the staff service call that returns the staff results list.
 */
using System.Collections.Generic;
using Infusion.DataObjects.Staff;

namespace Infusion.BFProxy
{
    public partial interface IBFStaff
    {
        List<DOStaffResult> GetAllStaffResult();
    }
}
