// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        /// <summary>A new customer; it takes the next account number when the company numbers its customers.</summary>
        public DOCustomer CreateCustomer(bool withDetails)
        {
            var customer = new DOCustomer
            {
                PromptNotes = string.Empty,
                CustomerIDNatural = CompanySettings.Customers_AutoNumberCustomerAccountID ? NextNumber(AuditNumType.Customer).ToString() : string.Empty
            };
            if (withDetails)
            {
                customer.ContactDetail = new DOContactDetail();
                customer.Thumbnails = new List<DOResource>();
                customer.Documents = new List<DOResource>();
                customer.CustomFields = new List<DOCustomFieldValue>();
            }
            return customer;
        }
    }
}
