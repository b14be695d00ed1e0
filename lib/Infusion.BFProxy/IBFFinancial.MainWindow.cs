using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        /// <summary>A report of the ledger's journals that do not balance or name no account.</summary>
        DOReportDto CheckGLIntegrity();
    }
}
