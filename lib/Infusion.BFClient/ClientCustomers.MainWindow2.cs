using Infusion.DataObjects.Customers;

namespace Infusion.BFClient
{
    public partial class ClientCustomers
    {
        public DOCustomer CreateCustomer(bool withDetails)
        {
            return Channel.CreateCustomer(withDetails);
        }
    }
}
