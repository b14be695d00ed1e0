// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects.Customers;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        public List<DOCustomerProduct> GetCustomerProducts(int customerID)
        {
            return Records.CopyAll(_server.Store.Table<DOCustomerProduct>().Where(p => p.CustomerID == customerID).OrderByDescending(p => p.TransactionDate));
        }

        /// <summary>Each invoice comes with its customer.</summary>
        public List<DOCustomerInvoice> GetCustomerInvoicesPaged(int customerID, bool option1, bool option2, string filterText, int pageIndex, int pageSize, out long totalRowCount, DateTime dateFrom, DateTime dateTo, InvoiceStatusType statusType)
        {
            var matches = _server.Store.Table<DOCustomerInvoice>()
                .Where(i => (customerID == 0 || i.CustomerID == customerID) && i.TransactionDate.Date >= dateFrom.Date && i.TransactionDate.Date <= dateTo.Date)
                .Where(i => statusType == InvoiceStatusType.All || i.IsActive)
                .Where(i => string.IsNullOrEmpty(filterText) || Holds(i.InvoiceNumber, filterText))
                .OrderBy(i => i.TransactionDate).ToList();
            totalRowCount = matches.Count;
            List<DOCustomerInvoice> page = Records.CopyAll(matches.Skip(pageIndex * pageSize).Take(pageSize));
            foreach (DOCustomerInvoice invoice in page)
                invoice.CustomerObject = GetCustomerByCustomerIDFull(invoice.CustomerID);
            return page;
        }
    }
}
