// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        public DOCustomer GetCustomerByCustomerIDNatural(string customerIDNatural)
        {
            return Records.Copy(_server.Store.Table<DOCustomer>().FirstOrDefault(c => c.CustomerIDNatural == customerIDNatural));
        }

        /// <summary>The customers under the parameters, each with its label quantity (none scheduled: 0).</summary>
        public List<DOCustomer> GetCustomerLabels(List<DOReportParameter> parameters)
        {
            var customers = _server.Store.Table<DOCustomer>().Where(c => ReportParameterFilter.Selects(c, parameters)).CopyAll();
            foreach (DOCustomer customer in customers.Where(c => c.LabelQuantity == null))
                customer.LabelQuantity = new DOLabelQuantity();
            return customers;
        }

        public void SaveCustomerLabels(List<DOCustomer> customers)
        {
            var stored = _server.Store.Table<DOCustomer>();
            foreach (DOCustomer customer in customers)
            {
                stored.RemoveAll(c => c.CustomerID == customer.CustomerID);
                stored.Add(customer);
            }
        }
    }
}
