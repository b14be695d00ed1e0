/*
 * Setup of tax regions, tax rates, tax groups, currencies and their rates, the financial year and
 * foreign currency revaluation, plus the default branch lookup. Each method makes one call on the
 * inherited Channel with the same arguments and returns its result unchanged. No caching or checks
 * happen here, so calling a getter twice makes two Channel calls.
 */
using System;
using System.Collections.Generic;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects;

namespace Infusion.BFClient
{
    public partial class ClientFinancial
    {
        public List<DOFinTaxRegion> GetTaxRegions()
        {
            return Channel.GetTaxRegions();
        }

        public DOFinTaxRegion CreateTaxRegion()
        {
            return Channel.CreateTaxRegion();
        }

        public void SaveTaxRegion(DOFinTaxRegion taxRegion)
        {
            Channel.SaveTaxRegion(taxRegion);
        }

        public void DeleteTaxRegion(DOFinTaxRegion taxRegion)
        {
            Channel.DeleteTaxRegion(taxRegion);
        }

        public List<DOFinTaxRate> GetTaxRates(bool includeDeleted)
        {
            return Channel.GetTaxRates(includeDeleted);
        }

        public DOFinTaxRate CreateTaxRate()
        {
            return Channel.CreateTaxRate();
        }

        public void SaveTaxRate(DOFinTaxRate taxRate)
        {
            Channel.SaveTaxRate(taxRate);
        }

        public List<DOFinTaxGroup> GetTaxGroups(bool includeDeleted)
        {
            return Channel.GetTaxGroups(includeDeleted);
        }

        public DOFinTaxGroup CreateTaxGroup()
        {
            return Channel.CreateTaxGroup();
        }

        /// <summary>
        /// Unlike SaveTaxRate and SaveTaxRegion, this save returns an int from Channel, which
        /// callers receive unchanged.
        /// </summary>
        public int SaveTaxGroup(DOFinTaxGroup taxGroup)
        {
            return Channel.SaveTaxGroup(taxGroup);
        }

        public void DeleteTaxGroup(DOFinTaxGroup taxGroup)
        {
            Channel.DeleteTaxGroup(taxGroup);
        }

        public List<DOCurrency> GetCurrencies(bool activeOnly)
        {
            return Channel.GetCurrencies(activeOnly);
        }

        public List<DOCurrency> GetMajorCurrencies()
        {
            return Channel.GetMajorCurrencies();
        }

        public DOCurrency GetCurrencyByID(int currencyID)
        {
            return Channel.GetCurrencyByID(currencyID);
        }

        public DOCurrency GetBaseCurrency()
        {
            return Channel.GetBaseCurrency();
        }

        /// <summary>
        /// Both ratesForDate and today are passed in, so the client's own clock is never read here;
        /// callers supply today themselves.
        /// </summary>
        public List<DOCurrency> GetCurrenciesWithRates(DateTime ratesForDate, DateTime today)
        {
            return Channel.GetCurrenciesWithRates(ratesForDate, today);
        }

        /// <summary>
        /// unitPerBase is a double, not a decimal, and reaches Channel as given; a rate such as
        /// 0.625 is not rounded or converted on the client.
        /// </summary>
        public DOCurrencyRate CreateCurrencyRate(DOCurrency currency, DateTime rateDate, double unitPerBase)
        {
            return Channel.CreateCurrencyRate(currency, rateDate, unitPerBase);
        }

        public void SaveCurrency(DOCurrency currency)
        {
            Channel.SaveCurrency(currency);
        }

        public void SaveCurrencyRate(DOCurrencyRate currencyRate)
        {
            Channel.SaveCurrencyRate(currencyRate);
        }

        public void UpdateGLAccountsCurrencies(int baseCurrencyID)
        {
            Channel.UpdateGLAccountsCurrencies(baseCurrencyID);
        }

        public void ChangeFinancialYear(DateTime financialYear)
        {
            Channel.ChangeFinancialYear(financialYear);
        }

        public void UpdateForChangeOfFinancialYearMonthStart(DateTime financialYear)
        {
            Channel.UpdateForChangeOfFinancialYearMonthStart(financialYear);
        }

        public void PerformForeignCurrencyRevaluations(DateTime revaluationDate)
        {
            Channel.PerformForeignCurrencyRevaluations(revaluationDate);
        }

        /// <summary>
        /// Written on one line but forwards like the rest; the DOLookupExternal it returns is the
        /// type the budget methods of the ledger part take as branch.
        /// </summary>
        public DOLookupExternal GetDefaultBranch() { return Channel.GetDefaultBranch(); }
    }
}
