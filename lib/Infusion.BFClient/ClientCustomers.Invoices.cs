using System;
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;

namespace Infusion.BFClient
{
    public partial class ClientCustomers
    {
        public List<DOCustomerProduct> GetCustomerProducts(int customerID)
        {
            return Channel.GetCustomerProducts(customerID);
        }

        public List<DOCustomerInvoice> GetCustomerInvoicesPaged(int customerID, bool option1, bool option2, string filterText, int pageIndex, int pageSize, out long totalRowCount, DateTime dateFrom, DateTime dateTo, InvoiceStatusType statusType)
        {
            return Channel.GetCustomerInvoicesPaged(customerID, option1, option2, filterText, pageIndex, pageSize, out totalRowCount, dateFrom, dateTo, statusType);
        }
    }
}
