// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        /// <summary>A new customer; it takes the next account number when the company numbers its customers.</summary>
        public DOCustomer CreateCustomer(bool withDetails)
        {
            bool autoNumber = _server.Store.Table<DOApplicationSettingContext>().First().Customers_AutoNumberCustomerAccountID;
            var customer = new DOCustomer { PromptNotes = string.Empty, CustomerIDNatural = autoNumber ? NextNumber(AuditNumType.Customer).ToString() : string.Empty };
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
