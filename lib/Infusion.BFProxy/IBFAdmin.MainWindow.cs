using System;

namespace Infusion.BFProxy
{
    public partial interface IBFAdmin
    {
        /// <summary>Restores the company database from its factory-defaults file (named after the database) in the default backup folder.</summary>
        void RestoreDatabaseFactoryDefaults(string databaseFileName);

        /// <summary>Closes the current financial year (the financial year moves ahead by one year), or re-closes the prior one (the financial year stays).</summary>
        bool CloseFinancialYear(bool closeOff, bool reclosePriorYear, DateTime toDate);
    }
}
