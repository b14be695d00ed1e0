// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFCommon
    {
        public List<DOReportFavouriteContext> GetReportFavorites(ReportType reportType, int count)
        {
            return Reports.Where(r => r.ReportType == reportType && r.IsFavourite).Take(count)
                .Select(r => new DOReportFavouriteContext { Report = Records.Copy(r) }).ToList();
        }
    }
}
