/*
 * Customer record, periodic charge and contract rate calls forwarded to Channel. The Create
 * methods return the types that the matching Save methods accept. The uniqueness checks send a
 * customer ID alongside the value. Customers can be fetched three ways: in full by ID, in lite
 * form by ID, or by customer code.
 */
using System.Collections.Generic;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using System;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;

namespace Infusion.BFClient
{
    public partial class ClientCustomers
    {
        /// <summary>
        /// searchCode and searchNumber are passed as flags with filterText. totalRowCount comes
        /// back from the channel with the page.
        /// </summary>
        public List<DOCustomerResult> GetCustomersPaged(bool searchCode, bool searchNumber, string filterText, int pageIndex, int pageSize, out long totalRowCount)
        {
            return Channel.GetCustomersPaged(searchCode, searchNumber, filterText, pageIndex, pageSize, out totalRowCount);
        }

        public DOCustomer GetCustomerByCustomerIDFull(int customerID)
        {
            return Channel.GetCustomerByCustomerIDFull(customerID);
        }

        /// <summary>
        /// Takes the same entity type and ID pair that GetPeriodicChargesByEntity uses for listing.
        /// </summary>
        public DOPeriodicCharge CreatePeriodicCharge(PeriodicChargeEntityType entityType, int entityID)
        {
            return Channel.CreatePeriodicCharge(entityType, entityID);
        }

        public DOPeriodicCharge GetPeriodicChargeByPeriodicChargeID(int periodicChargeID)
        {
            return Channel.GetPeriodicChargeByPeriodicChargeID(periodicChargeID);
        }

        public List<DOPeriodicCharge> GetPeriodicChargesByEntity(PeriodicChargeEntityType entityType, int entityID)
        {
            return Channel.GetPeriodicChargesByEntity(entityType, entityID);
        }

        /// <summary>
        /// Returns the channel's DOPeriodicCharge rather than the argument.
        /// </summary>
        public DOPeriodicCharge SavePeriodicCharge(DOPeriodicCharge periodicCharge)
        {
            return Channel.SavePeriodicCharge(periodicCharge);
        }

        /// <summary>
        /// Deletes by ID alone, unlike PurgeCustomer, which takes the whole DOCustomer.
        /// </summary>
        public void DeletePeriodicCharge(int periodicChargeID)
        {
            Channel.DeletePeriodicCharge(periodicChargeID);
        }

        public DOCustomerContractRate CreateCustomerContractRate(int customerID)
        {
            return Channel.CreateCustomerContractRate(customerID);
        }

        public DOCustomerContractRate GetCustomerContractRateByContractRateID(int customerContractRateID)
        {
            return Channel.GetCustomerContractRateByContractRateID(customerContractRateID);
        }

        public List<DOCustomerContractRate> GetCustomerContractRates(int customerID)
        {
            return Channel.GetCustomerContractRates(customerID);
        }

        /// <summary>
        /// Selects a rate by entityID and a ProductPricingLevelType as well as the customer, unlike
        /// GetCustomerContractRates, which lists by customer alone.
        /// </summary>
        public DOCustomerContractRate GetCustomerContractRate(int entityID, ProductPricingLevelType entityType, int customerID)
        {
            return Channel.GetCustomerContractRate(entityID, entityType, customerID);
        }

        /// <summary>
        /// Returns the channel's DOCustomerContractRate, and the argument is sent unchanged.
        /// </summary>
        public DOCustomerContractRate SaveCustomerContractRate(DOCustomerContractRate contractRate)
        {
            return Channel.SaveCustomerContractRate(contractRate);
        }

        public void DeleteCustomerContractRate(int customerContractRateID)
        {
            Channel.DeleteCustomerContractRate(customerContractRateID);
        }

        /// <summary>
        /// Sends the candidate code with a customer ID, and the result is the channel's bool.
        /// </summary>
        public bool IsCustomerCodeUnique(string customerCode, int customerID)
        {
            return Channel.IsCustomerCodeUnique(customerCode, customerID);
        }

        /// <summary>
        /// Follows the same pattern as IsCustomerCodeUnique, with the natural ID string in place of
        /// the code.
        /// </summary>
        public bool IsCustomerIDNaturalUnique(string customerIDNatural, int customerID)
        {
            return Channel.IsCustomerIDNaturalUnique(customerIDNatural, customerID);
        }

        public void PurgeCustomer(DOCustomer customer)
        {
            Channel.PurgeCustomer(customer);
        }

        public void SaveCustomerBudget(DOCustomerBudget budget)
        {
            Channel.SaveCustomerBudget(budget);
        }

        public DOCustomer GetCustomerByCustomerCode(string customerCode) { return Channel.GetCustomerByCustomerCode(customerCode); }

        public DOCustomer GetCustomerByCustomerIDLite(int customerID) { return Channel.GetCustomerByCustomerIDLite(customerID); }

        /// <summary>
        /// withDetails is forwarded unchanged, and what it adds is decided behind Channel.
        /// </summary>
        public DOCustomer CreateCustomer(bool withDetails)
        {
            return Channel.CreateCustomer(withDetails);
        }
    }
}
