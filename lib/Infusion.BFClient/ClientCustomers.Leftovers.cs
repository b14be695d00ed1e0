using Infusion.DataObjects.Customers;

namespace Infusion.BFClient
{
    public partial class ClientCustomers
    {
        public DOCustomer GetCustomerByCustomerCode(string customerCode) { return Channel.GetCustomerByCustomerCode(customerCode); }
        public DOCustomer GetCustomerByCustomerIDLite(int customerID) { return Channel.GetCustomerByCustomerIDLite(customerID); }
    }
}
