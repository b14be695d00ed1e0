using Infusion.DataObjects.Customers;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        /// <summary>A new customer, not saved yet; with its contact detail and lists (images, documents, custom fields) new rather than missing when asked.</summary>
        DOCustomer CreateCustomer(bool withDetails);
    }
}
