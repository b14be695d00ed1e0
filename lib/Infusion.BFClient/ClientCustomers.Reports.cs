/*
 * Customer lookup by its natural ID string, plus reading customer label data from report
 * parameters and saving it back, each forwarded unchanged to the inherited Channel.
 */
using System.Collections.Generic;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientCustomers
    {
        public DOCustomer GetCustomerByCustomerIDNatural(string customerIDNatural)
        {
            return Channel.GetCustomerByCustomerIDNatural(customerIDNatural);
        }

        public List<DOCustomer> GetCustomerLabels(List<DOReportParameter> parameters)
        {
            return Channel.GetCustomerLabels(parameters);
        }

        public void SaveCustomerLabels(List<DOCustomer> customers)
        {
            Channel.SaveCustomerLabels(customers);
        }
    }
}
