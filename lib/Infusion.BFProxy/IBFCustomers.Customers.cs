using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;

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
    }
}
