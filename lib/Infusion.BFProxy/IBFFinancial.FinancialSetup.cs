using System;
using System.Collections.Generic;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects;

namespace Infusion.BFProxy
{
    public partial interface IBFFinancial
    {
        /// <summary>Every tax region, each with its sub-regions in Children.</summary>
        List<DOFinTaxRegion> GetTaxRegions();

        DOFinTaxRegion CreateTaxRegion();

        void SaveTaxRegion(DOFinTaxRegion taxRegion);

        void DeleteTaxRegion(DOFinTaxRegion taxRegion);

        List<DOFinTaxRate> GetTaxRates(bool includeDeleted);

        DOFinTaxRate CreateTaxRate();

        void SaveTaxRate(DOFinTaxRate taxRate);

        List<DOFinTaxGroup> GetTaxGroups(bool includeDeleted);

        DOFinTaxGroup CreateTaxGroup();

        /// <summary>Saves the group with its rates; returns its ID.</summary>
        int SaveTaxGroup(DOFinTaxGroup taxGroup);

        /// <summary>Marks the group deleted.</summary>
        void DeleteTaxGroup(DOFinTaxGroup taxGroup);

        /// <summary>The currencies, major ones first; only the active ones when activeOnly.</summary>
        List<DOCurrency> GetCurrencies(bool activeOnly);

        List<DOCurrency> GetMajorCurrencies();

        DOCurrency GetCurrencyByID(int currencyID);

        /// <summary>The company's base currency (application setting System_BaseCurrency).</summary>
        DOCurrency GetBaseCurrency();

        /// <summary>The active currencies, each with its latest rate on or before ratesForDate (a new rate dated today when it has none).</summary>
        List<DOCurrency> GetCurrenciesWithRates(DateTime ratesForDate, DateTime today);

        DOCurrencyRate CreateCurrencyRate(DOCurrency currency, DateTime rateDate, double unitPerBase);

        void SaveCurrency(DOCurrency currency);

        void SaveCurrencyRate(DOCurrencyRate currencyRate);

        /// <summary>Gives every general-ledger account the base currency.</summary>
        void UpdateGLAccountsCurrencies(int baseCurrencyID);

        /// <summary>Sets the start of the current financial year (initial setup).</summary>
        void ChangeFinancialYear(DateTime financialYear);

        /// <summary>Moves the start of the current financial year to another month.</summary>
        void UpdateForChangeOfFinancialYearMonthStart(DateTime financialYear);

        /// <summary>
        /// Revalues the foreign-currency accounts at the rate of the date: a journal moves each one's base value to
        /// what its foreign balance is worth, against the bank revaluation control account.
        /// </summary>
        void PerformForeignCurrencyRevaluations(DateTime revaluationDate);

        /// <summary>The first active branch, or null.</summary>
        DOLookupExternal GetDefaultBranch();
    }
}
