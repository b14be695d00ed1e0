/*
 * General ledger integrity check, forwarded to the inherited Channel; its report object is
 * returned unchanged.
 */
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
        public DOReportDto CheckGLIntegrity()
        {
            return Channel.CheckGLIntegrity();
        }
    }
}
