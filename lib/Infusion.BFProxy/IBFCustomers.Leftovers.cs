using Infusion.DataObjects.Customers;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        /// <summary>The customer of the code, or null.</summary>
        DOCustomer GetCustomerByCustomerCode(string customerCode);
        /// <summary>The customer of the ID, or null.</summary>
        DOCustomer GetCustomerByCustomerIDLite(int customerID);
    }
}
