using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFCommon
    {
        /// <summary>Up to count of the reports of the type that are marked as favourites.</summary>
        List<DOReportFavouriteContext> GetReportFavorites(ReportType reportType, int count);
    }
}
