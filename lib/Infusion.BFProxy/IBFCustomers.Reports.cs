using System.Collections.Generic;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        DOCustomer GetCustomerByCustomerIDNatural(string customerIDNatural);

        /// <summary>The customers the label report's parameters select, with their label quantities.</summary>
        List<DOCustomer> GetCustomerLabels(List<DOReportParameter> parameters);

        /// <summary>Saves the customers' label quantities.</summary>
        void SaveCustomerLabels(List<DOCustomer> customers);
    }
}
