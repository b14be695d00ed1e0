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

        /// <summary>Copies of the customers under the parameters, each with its label quantity (none scheduled: 0).</summary>
        public List<DOCustomer> GetCustomerLabels(List<DOReportParameter> parameters)
        {
            var customers = _server.Store.Table<DOCustomer>().Where(c => ReportParameterFilter.Selects(c, parameters)).CopyAll();
            foreach (DOCustomer customer in customers)
                customer.LabelQuantity = Records.Copy(customer.LabelQuantity) ?? new DOLabelQuantity();
            return customers;
        }

        /// <summary>Keeps each customer's label quantity (the number to add is the screen's, already added).</summary>
        public void SaveCustomerLabels(List<DOCustomer> customers)
        {
            foreach (DOCustomer customer in customers)
                _server.Store.Table<DOCustomer>().First(c => c.CustomerID == customer.CustomerID).LabelQuantity = Records.Copy(customer.LabelQuantity);
        }
    }
}
