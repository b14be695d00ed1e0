using System;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        /// <summary>Deletes the pending quotes whose expiry date is up to the one given; returns how many went.</summary>
        int DeleteExpiredCustomerQuotes(DateTime expiryDate);
    }
}
