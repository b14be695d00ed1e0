using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using System;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFProxy
{
    public partial interface IBFCustomers
    {
        /// <summary>
        /// One page of the customers whose code (searchCode) or number (searchNumber) holds the filter text (all when
        /// it is empty); totalRowCount is how many match in all.
        /// </summary>
        List<DOCustomerResult> GetCustomersPaged(bool searchCode, bool searchNumber, string filterText, int pageIndex, int pageSize, out long totalRowCount);

        DOCustomer GetCustomerByCustomerIDFull(int customerID);

        DOPeriodicCharge CreatePeriodicCharge(PeriodicChargeEntityType entityType, int entityID);

        DOPeriodicCharge GetPeriodicChargeByPeriodicChargeID(int periodicChargeID);

        List<DOPeriodicCharge> GetPeriodicChargesByEntity(PeriodicChargeEntityType entityType, int entityID);

        DOPeriodicCharge SavePeriodicCharge(DOPeriodicCharge periodicCharge);

        void DeletePeriodicCharge(int periodicChargeID);

        DOCustomerContractRate CreateCustomerContractRate(int customerID);

        DOCustomerContractRate GetCustomerContractRateByContractRateID(int customerContractRateID);

        List<DOCustomerContractRate> GetCustomerContractRates(int customerID);

        /// <summary>The customer's contract rate for the entity of the level, if there is one.</summary>
        DOCustomerContractRate GetCustomerContractRate(int entityID, ProductPricingLevelType entityType, int customerID);

        DOCustomerContractRate SaveCustomerContractRate(DOCustomerContractRate contractRate);

        void DeleteCustomerContractRate(int customerContractRateID);

        bool IsCustomerCodeUnique(string customerCode, int customerID);

        bool IsCustomerIDNaturalUnique(string customerIDNatural, int customerID);

        /// <summary>Deletes the customer for good.</summary>
        void PurgeCustomer(DOCustomer customer);

        void SaveCustomerBudget(DOCustomerBudget budget);

        /// <summary>The customer of the code, or null.</summary>
        DOCustomer GetCustomerByCustomerCode(string customerCode);

        /// <summary>The customer of the ID, or null.</summary>
        DOCustomer GetCustomerByCustomerIDLite(int customerID);

        /// <summary>A new customer, not saved yet; with its contact detail and lists (images, documents, custom fields) new rather than missing when asked.</summary>
        DOCustomer CreateCustomer(bool withDetails);
    }
}
