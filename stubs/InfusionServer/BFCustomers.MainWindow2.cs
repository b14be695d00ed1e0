// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        public DOCustomer CreateCustomer(bool withDetails)
        {
            var customer = new DOCustomer();
            if (withDetails)
                customer.ContactDetail = new DOContactDetail();
            return customer;
        }
    }
}
