// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Products;
using Infusion.BFProxy;
using Infusion.DataObjects.Reporting;

namespace InfusionServer
{
    public partial class BFCustomers
    {
        public List<DOCustomerResult> GetCustomersPaged(bool searchCode, bool searchNumber, string filterText, int pageIndex, int pageSize, out long totalRowCount)
        {
            var matches = _server.Store.Table<DOCustomer>().Where(c => string.IsNullOrEmpty(filterText)
                || (searchCode && Holds(c.CustomerCode, filterText)) || (searchNumber && Holds(c.CustomerIDNatural, filterText))).ToList();
            totalRowCount = matches.Count;
            return matches.Skip(pageIndex * pageSize).Take(pageSize).Select(c => new DOCustomerResult
            {
                CustomerID = c.CustomerID,
                CustomerIDNatural = c.CustomerIDNatural,
                CustomerCode = c.CustomerCode,
                CustomerDisplayName = c.CustomerDisplayName,
                CustomerAccountType = c.CustomerAccountType,
                ContactDetailID = c.ContactDetailID,
                ContactDetail = Records.Copy(c.ContactDetail),
                CreatedBy = c.CreatedBy,
                CreatedByName = c.CreatedByName,
                CreatedDate = c.CreatedDate,
                Version = c.Version
            }).ToList();
        }

        private static bool Holds(string value, string text)
        {
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public DOCustomer GetCustomerByCustomerIDFull(int customerID)
        {
            return Records.Copy(_server.Store.Table<DOCustomer>().FirstOrDefault(c => c.CustomerID == customerID));
        }

        public DOPeriodicCharge CreatePeriodicCharge(PeriodicChargeEntityType entityType, int entityID)
        {
            return new DOPeriodicCharge { EntityType = entityType, EntityID = entityID, NextDueDate = GlobalConstants.MinimumDate };
        }

        public DOPeriodicCharge GetPeriodicChargeByPeriodicChargeID(int periodicChargeID)
        {
            return Records.Copy(_server.Store.Table<DOPeriodicCharge>().FirstOrDefault(c => c.PeriodicChargeID == periodicChargeID));
        }

        public List<DOPeriodicCharge> GetPeriodicChargesByEntity(PeriodicChargeEntityType entityType, int entityID)
        {
            return _server.Store.Table<DOPeriodicCharge>().Where(c => c.EntityType == entityType && c.EntityID == entityID).Select(Records.Copy).ToList();
        }

        public DOPeriodicCharge SavePeriodicCharge(DOPeriodicCharge periodicCharge)
        {
            var charges = _server.Store.Table<DOPeriodicCharge>();
            var saved = Records.Copy(periodicCharge);
            if (saved.PeriodicChargeID == 0)
                saved.PeriodicChargeID = charges.Select(c => c.PeriodicChargeID).DefaultIfEmpty().Max() + 1;
            charges.RemoveAll(c => c.PeriodicChargeID == saved.PeriodicChargeID);
            charges.Add(saved);
            return Records.Copy(saved);
        }

        public void DeletePeriodicCharge(int periodicChargeID)
        {
            _server.Store.Table<DOPeriodicCharge>().RemoveAll(c => c.PeriodicChargeID == periodicChargeID);
        }

        public DOCustomerContractRate CreateCustomerContractRate(int customerID)
        {
            return new DOCustomerContractRate { CustomerID = customerID };
        }

        public DOCustomerContractRate GetCustomerContractRateByContractRateID(int customerContractRateID)
        {
            return WithEntity(_server.Store.Table<DOCustomerContractRate>().FirstOrDefault(r => r.CustomerContractRateID == customerContractRateID));
        }

        public List<DOCustomerContractRate> GetCustomerContractRates(int customerID)
        {
            return _server.Store.Table<DOCustomerContractRate>().Where(r => r.CustomerID == customerID).Select(WithEntity).ToList();
        }

        public DOCustomerContractRate GetCustomerContractRate(int entityID, ProductPricingLevelType entityType, int customerID)
        {
            return WithEntity(_server.Store.Table<DOCustomerContractRate>()
                .FirstOrDefault(r => r.EntityID == entityID && r.ContractRateEntityType == entityType && r.CustomerID == customerID));
        }

        public DOCustomerContractRate SaveCustomerContractRate(DOCustomerContractRate contractRate)
        {
            var rates = _server.Store.Table<DOCustomerContractRate>();
            var saved = Records.Copy(contractRate);
            if (saved.CustomerContractRateID == 0)
                saved.CustomerContractRateID = rates.Select(r => r.CustomerContractRateID).DefaultIfEmpty().Max() + 1;
            rates.RemoveAll(r => r.CustomerContractRateID == saved.CustomerContractRateID);
            rates.Add(saved);
            return WithEntity(saved);
        }

        public void DeleteCustomerContractRate(int customerContractRateID)
        {
            _server.Store.Table<DOCustomerContractRate>().RemoveAll(r => r.CustomerContractRateID == customerContractRateID);
        }

        /// <summary>A copy of the rate that carries the product, type, group or sub-group it is for.</summary>
        private DOCustomerContractRate WithEntity(DOCustomerContractRate stored)
        {
            var rate = Records.Copy(stored);
            if (rate == null)
                return null;
            switch (rate.ContractRateEntityType)
            {
                case ProductPricingLevelType.Product:
                    rate.ProductObject = Records.Copy(_server.Store.Table<DOProduct>().FirstOrDefault(p => p.ProductID == rate.EntityID));
                    break;
                case ProductPricingLevelType.ProductType:
                    rate.ProductTypeObject = Records.Copy(_server.Store.Table<DOProductType>().FirstOrDefault(p => p.ProductTypeID == rate.EntityID));
                    break;
                case ProductPricingLevelType.ProductGroup:
                    rate.ProductGroupObject = Records.Copy(_server.Store.Table<DOProductGroup>().FirstOrDefault(p => p.ProductGroupID == rate.EntityID));
                    break;
                case ProductPricingLevelType.ProductSubGroup:
                    rate.ProductSubGroupObject = Records.Copy(_server.Store.Table<DOProductSubGroup>().FirstOrDefault(p => p.ProductSubGroupID == rate.EntityID));
                    break;
            }
            return rate;
        }

        public bool IsCustomerCodeUnique(string customerCode, int customerID)
        {
            return !_server.Store.Table<DOCustomer>().Any(c => c.CustomerID != customerID && string.Equals(c.CustomerCode, customerCode, StringComparison.OrdinalIgnoreCase));
        }

        public bool IsCustomerIDNaturalUnique(string customerIDNatural, int customerID)
        {
            return !_server.Store.Table<DOCustomer>().Any(c => c.CustomerID != customerID && c.CustomerIDNatural == customerIDNatural);
        }

        public void PurgeCustomer(DOCustomer customer)
        {
            _server.Store.Table<DOCustomer>().RemoveAll(c => c.CustomerID == customer.CustomerID);
        }

        public void SaveCustomerBudget(DOCustomerBudget budget)
        {
            var budgets = _server.Store.Table<DOCustomerBudget>();
            budgets.RemoveAll(b => b.CustomerID == budget.CustomerID && b.FinancialYear.Date == budget.FinancialYear.Date);
            budgets.Add(Records.Copy(budget));
        }

        public DOCustomer GetCustomerByCustomerCode(string customerCode)
        {
            return Records.Copy(_server.Store.Table<DOCustomer>().FirstOrDefault(c => string.Equals(c.CustomerCode, customerCode, StringComparison.OrdinalIgnoreCase)));
        }

        public DOCustomer GetCustomerByCustomerIDLite(int customerID)
        {
            return Records.Copy(_server.Store.Table<DOCustomer>().FirstOrDefault(c => c.CustomerID == customerID));
        }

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
