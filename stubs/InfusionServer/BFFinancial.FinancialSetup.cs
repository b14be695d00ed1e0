// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Transient;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;

namespace InfusionServer
{
    public partial class BFFinancial
    {
        public List<DOFinTaxRegion> GetTaxRegions()
        {
            var regions = _server.Store.Table<DOFinTaxRegion>().CopyAll();
            foreach (DOFinTaxRegion region in regions)
                region.Children = regions.Where(r => r.ParentID == region.TaxRegionID && r != region).ToList();
            return regions;
        }

        public DOFinTaxRegion CreateTaxRegion()
        {
            return new DOFinTaxRegion { TaxRegion = "* New Tax Region *" };
        }

        public void SaveTaxRegion(DOFinTaxRegion taxRegion)
        {
            var regions = _server.Store.Table<DOFinTaxRegion>();
            if (taxRegion.TaxRegionID == 0)
                taxRegion.TaxRegionID = regions.Select(r => r.TaxRegionID).DefaultIfEmpty().Max() + 1;
            regions.RemoveAll(r => r.TaxRegionID == taxRegion.TaxRegionID);
            regions.Add(Records.Copy(taxRegion));
        }

        public void DeleteTaxRegion(DOFinTaxRegion taxRegion)
        {
            _server.Store.Table<DOFinTaxRegion>().RemoveAll(r => r.TaxRegionID == taxRegion.TaxRegionID);
        }

        public List<DOFinTaxRate> GetTaxRates(bool includeDeleted)
        {
            return _server.Store.Table<DOFinTaxRate>().Where(r => includeDeleted || !r.IsDeleted).CopyAll();
        }

        public DOFinTaxRate CreateTaxRate()
        {
            return new DOFinTaxRate();
        }

        public void SaveTaxRate(DOFinTaxRate taxRate)
        {
            var rates = _server.Store.Table<DOFinTaxRate>();
            if (taxRate.FinTaxRateID == 0)
                taxRate.FinTaxRateID = rates.Select(r => r.FinTaxRateID).DefaultIfEmpty().Max() + 1;
            rates.RemoveAll(r => r.FinTaxRateID == taxRate.FinTaxRateID);
            rates.Add(Records.Copy(taxRate));
        }

        public List<DOFinTaxGroup> GetTaxGroups(bool includeDeleted)
        {
            return _server.Store.Table<DOFinTaxGroup>().Where(g => includeDeleted || !g.IsDeleted).CopyAll();
        }

        public DOFinTaxGroup CreateTaxGroup()
        {
            return new DOFinTaxGroup { TaxRates = new List<DOFinTaxGroupRate>(), IsActive = true };
        }

        public int SaveTaxGroup(DOFinTaxGroup taxGroup)
        {
            var groups = _server.Store.Table<DOFinTaxGroup>();
            if (taxGroup.TaxGroupID == 0)
                taxGroup.TaxGroupID = groups.Select(g => g.TaxGroupID).DefaultIfEmpty().Max() + 1;
            foreach (DOFinTaxGroupRate groupRate in taxGroup.TaxRates)
                groupRate.TaxGroupID = taxGroup.TaxGroupID;
            groups.RemoveAll(g => g.TaxGroupID == taxGroup.TaxGroupID);
            groups.Add(Records.Copy(taxGroup));
            return taxGroup.TaxGroupID;
        }

        public void DeleteTaxGroup(DOFinTaxGroup taxGroup)
        {
            foreach (DOFinTaxGroup group in _server.Store.Table<DOFinTaxGroup>().Where(g => g.TaxGroupID == taxGroup.TaxGroupID))
                group.IsDeleted = true;
        }

        public List<DOCurrency> GetCurrencies(bool activeOnly)
        {
            return _server.Store.Table<DOCurrency>().Where(c => !activeOnly || c.IsActive)
                .OrderBy(c => !c.IsMajor).ThenBy(c => c.ShortCode).CopyAll();
        }

        public List<DOCurrency> GetMajorCurrencies()
        {
            return _server.Store.Table<DOCurrency>().Where(c => c.IsMajor).CopyAll();
        }

        public DOCurrency GetCurrencyByID(int currencyID)
        {
            return Records.Copy(_server.Store.Table<DOCurrency>().FirstOrDefault(c => c.CurrencyID == currencyID));
        }

        public DOCurrency GetBaseCurrency()
        {
            return GetCurrencyByID(_server.Store.Table<DOApplicationSettingContext>().First().System_BaseCurrency);
        }

        public List<DOCurrency> GetCurrenciesWithRates(DateTime ratesForDate, DateTime today)
        {
            List<DOCurrency> currencies = GetCurrencies(true);
            foreach (DOCurrency currency in currencies)
            {
                currency.CurrencyRate = Records.Copy(_server.Store.Table<DOCurrencyRate>()
                    .Where(r => r.CurrencyID == currency.CurrencyID && r.RateDate.Date <= ratesForDate.Date)
                    .OrderBy(r => r.RateDate).ThenBy(r => r.CurrencyRateID).LastOrDefault())
                    ?? CreateCurrencyRate(currency, today, 0);
                currency.CurrencyRate.Currency = currency;
            }
            return currencies;
        }

        public DOCurrencyRate CreateCurrencyRate(DOCurrency currency, DateTime rateDate, double unitPerBase)
        {
            return new DOCurrencyRate { Currency = currency, CurrencyID = currency.CurrencyID, RateDate = rateDate, UnitPerBase = unitPerBase };
        }

        public void SaveCurrency(DOCurrency currency)
        {
            var currencies = _server.Store.Table<DOCurrency>();
            if (currency.CurrencyID == 0)
                currency.CurrencyID = currencies.Select(c => c.CurrencyID).DefaultIfEmpty().Max() + 1;
            currencies.RemoveAll(c => c.CurrencyID == currency.CurrencyID);
            currencies.Add(Records.Copy(currency));
        }

        public void SaveCurrencyRate(DOCurrencyRate currencyRate)
        {
            var rates = _server.Store.Table<DOCurrencyRate>();
            if (currencyRate.CurrencyRateID == 0)
                currencyRate.CurrencyRateID = rates.Select(r => r.CurrencyRateID).DefaultIfEmpty().Max() + 1;
            rates.RemoveAll(r => r.CurrencyRateID == currencyRate.CurrencyRateID);
            rates.Add(Records.Copy(currencyRate));
        }

        public void UpdateGLAccountsCurrencies(int baseCurrencyID)
        {
            foreach (DOFinAccountGL account in _server.Store.Table<DOFinAccountGL>())
                account.CurrencyID = baseCurrencyID;
        }

        public void ChangeFinancialYear(DateTime financialYear)
        {
            _server.Store.Table<DOApplicationSettingContext>().First().System_FinancialYear = financialYear;
        }

        public void UpdateForChangeOfFinancialYearMonthStart(DateTime financialYear)
        {
            _server.Store.Table<DOApplicationSettingContext>().First().System_FinancialYear = financialYear;
        }

        public void PerformForeignCurrencyRevaluations(DateTime revaluationDate)
        {
            DOApplicationSettingContext settings = _server.Store.Table<DOApplicationSettingContext>().First();
            if (!_server.Store.Table<DOFinAccountGL>().Any(a => a.AccountID == settings.Financials_CtlLnkBankRevaluation))
                throw new ValidationException("The bank revaluation control link has not been set up.");
            var journals = _server.Store.Table<DOFinJournal>();
            var foreignAccounts = _server.Store.Table<DOFinAccountGL>()
                .Where(a => a.CurrencyID != 0 && a.CurrencyID != settings.System_BaseCurrency).ToList();
            foreach (DOFinAccountGL account in foreignAccounts)
            {
                DOCurrencyRate rate = _server.Store.Table<DOCurrencyRate>()
                    .Where(r => r.CurrencyID == account.CurrencyID && r.RateDate.Date <= revaluationDate.Date && r.UnitPerBase != 0)
                    .OrderBy(r => r.RateDate).ThenBy(r => r.CurrencyRateID).LastOrDefault();
                if (rate == null)
                    continue;
                var posted = journals.Where(j => j.AccountID == account.AccountID && j.JournalDate.Date <= revaluationDate.Date).ToList();
                double difference = Math.Round(posted.Sum(j => j.ForeignAmount) / rate.UnitPerBase - posted.Sum(j => j.Amount), 2);
                if (difference == 0)
                    continue;
                long auditNum = NextAuditNumber();
                AddJournal(account.AccountID, revaluationDate, difference, auditNum);
                AddJournal(settings.Financials_CtlLnkBankRevaluation, revaluationDate, -difference, auditNum);
            }
        }

        public DOLookupExternal GetDefaultBranch()
        {
            return Records.Copy(_server.Store.Table<DOLookupExternal>().Where(l => l.Collection == LookupExternal.Branches && l.IsActive && !l.IsDeleted)
                .OrderBy(l => l.Sequence).FirstOrDefault());
        }
    }
}
