using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientCommon
    {
        public List<DOReportFavouriteContext> GetReportFavorites(ReportType reportType, int count)
        {
            return Channel.GetReportFavorites(reportType, count);
        }

        /// <summary>Forgets what the client keeps of the answers whose keys start with the prefix.</summary>
        public void ClearCache(string keyPrefix)
        {
            ClientCache.Remove(keyPrefix);
        }
    }
}
