using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        /// <summary>The products the customer bought, the latest first.</summary>
        List<DOCustomerProduct> GetCustomerProducts(int customerID);

        /// <summary>One page of the customer's invoices (0: every customer's) dated between the dates, whose number holds the filter text, the active ones or all.</summary>
        /// <param name="option1">No caller tells what it asks for; the stand-in does not filter on it.</param>
        /// <param name="option2">No caller tells what it asks for; the stand-in does not filter on it.</param>
        List<DOCustomerInvoice> GetCustomerInvoicesPaged(int customerID, bool option1, bool option2, string filterText, int pageIndex, int pageSize, out long totalRowCount, DateTime dateFrom, DateTime dateTo, InvoiceStatusType statusType);
    }
}
