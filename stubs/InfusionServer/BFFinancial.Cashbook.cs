// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections.Generic;
using System.Linq;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects;
using Infusion.DataObjects.Common;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Transient;

namespace InfusionServer
{
    public partial class BFFinancial
    {
        private List<DOFinBankStatementTran> StatementTrans
        {
            get { return _server.Store.Table<DOFinBankStatementTran>(); }
        }

        #region Accounts

        public List<DOFinAccountGL> GetAllBankAccounts()
        {
            return GetGLAccounts().Where(a => a.BankAccount != null).OrderBy(a => a.AccountCode).ToList();
        }

        public List<DOFinAccountGL> GetGLAccounts()
        {
            return _server.Store.Table<DOFinAccountGL>().Select(WithCurrency).ToList();
        }

        /// <summary>A copy of the account with its currency.</summary>
        private DOFinAccountGL WithCurrency(DOFinAccountGL account)
        {
            DOFinAccountGL copy = Records.Copy(account);
            copy.Currency = Records.Copy(_server.Store.Table<DOCurrency>().FirstOrDefault(c => c.CurrencyID == account.CurrencyID)) ?? account.Currency;
            return copy;
        }

        public void SaveBankAccount(DOFinBankAccount bankAccount)
        {
            foreach (DOFinAccountGL account in _server.Store.Table<DOFinAccountGL>().Where(a => a.AccountID == bankAccount.AccountID))
                account.BankAccount = Records.Copy(bankAccount);
        }

        /// <summary>A bank account number is made of digits, with spaces or hyphens between them.</summary>
        public bool ValidateBankAccountNumber(string bankAccountNumber, int countryID)
        {
            return !string.IsNullOrWhiteSpace(bankAccountNumber) && bankAccountNumber.Any(char.IsDigit)
                && bankAccountNumber.All(c => char.IsDigit(c) || c == ' ' || c == '-');
        }

        public string GetBankWebsite(string bankAccountNumber)
        {
            DOFinAccountGL account = _server.Store.Table<DOFinAccountGL>()
                .FirstOrDefault(a => a.BankAccount != null && a.BankAccount.BankAccountNumber == bankAccountNumber);
            return account == null ? string.Empty : account.BankAccountWebsite;
        }

        #endregion

        #region Bank statement lines

        public DOFinBankStatementTran CreateBankStatementTran(DOFinAccountGL bankAccount)
        {
            var regions = _server.Store.Table<DOFinTaxRegion>();
            DOFinTaxRegion region = regions.FirstOrDefault(r => r.TaxRegionID == Settings.Financials_TaxRegion) ?? regions.FirstOrDefault(r => r.IsDefault);
            return new DOFinBankStatementTran
            {
                GLBankAccount = bankAccount,
                GLBankAccountID = bankAccount == null ? 0 : bankAccount.AccountID,
                TransactionDate = DateTime.Today,
                TaxRegion = Records.Copy(region) ?? new DOFinTaxRegion(),
                TaxRegionID = region == null ? 0 : region.TaxRegionID,
                Code = string.Empty,
                Description = string.Empty,
                Payee = string.Empty,
                Reference = string.Empty,
                Notes = string.Empty,
                IsActive = true
            };
        }

        public void SaveBankStatementTrans(List<DOFinBankStatementTran> bankStatementTrans)
        {
            foreach (DOFinBankStatementTran tran in bankStatementTrans)
                SaveTran(tran);
        }

        private void SaveTran(DOFinBankStatementTran tran)
        {
            if (tran.IsDeleted)
            {
                StatementTrans.RemoveAll(t => t.BankStatementTranID == tran.BankStatementTranID);
                return;
            }
            if (tran.GLBankAccountID == 0 && tran.GLBankAccount != null)
                tran.GLBankAccountID = tran.GLBankAccount.AccountID;
            if (tran.TransactionGLAccountID == 0 && tran.TransactionGLAccount != null)
                tran.TransactionGLAccountID = tran.TransactionGLAccount.AccountID;
            if (tran.Credit == 0 && tran.Debit == 0 && tran.TransactionGLAccountID == 0 && !tran.HasChildren)
                return;
            Records.Save(StatementTrans, tran, t => t.BankStatementTranID, (t, id) => t.BankStatementTranID = id);
        }

        public void PostBankStatementTrans(List<DOFinBankStatementTran> bankStatementTrans)
        {
            int auditNum = NextAuditNumber();
            foreach (DOFinBankStatementTran tran in bankStatementTrans.Where(t => !t.IsPosted && !t.IsDeleted && t.Credit + t.Debit != 0))
            {
                PostJournals(tran, auditNum);
                SaveTran(tran);
            }
        }

        /// <summary>
        /// Marks the line posted (a split line at its first line's date) and journals each of its lines (itself, or its children
        /// with an amount when it is split: the payment screen's blank line posts nothing) at the line's own date: its amount on
        /// its account against the bank account; the tax part of a GST-inclusive line goes to the tax control account.
        /// </summary>
        private void PostJournals(DOFinBankStatementTran tran, int auditNum)
        {
            if (tran.GLBankAccountID == 0 && tran.GLBankAccount != null)
                tran.GLBankAccountID = tran.GLBankAccount.AccountID;
            tran.IsPosted = true;
            tran.TranAuditNum = auditNum;
            tran.HasChildren |= tran.Children != null && tran.Children.Count > 0;
            List<DOFinBankStatementTran> lines = LinesOf(tran);
            tran.TransactionDate = lines.Select(l => l.TransactionDate).DefaultIfEmpty(tran.TransactionDate).First();
            foreach (var day in lines.GroupBy(l => l.TransactionDate.Date))
                AddJournal(tran.GLBankAccountID, day.First().TransactionDate, day.Sum(l => l.Credit - l.Debit), auditNum);
            foreach (DOFinBankStatementTran line in lines)
            {
                line.IsPosted = true;
                line.TranAuditNum = auditNum;
                AddLineJournals(line, auditNum);
            }
        }

        /// <summary>The lines a bank line posts: its children with an amount when it is split, else itself.</summary>
        private static List<DOFinBankStatementTran> LinesOf(DOFinBankStatementTran tran)
        {
            return tran.Children != null && tran.Children.Count > 0 ? tran.Children.Where(c => c.Credit + c.Debit != 0).ToList() : new List<DOFinBankStatementTran> { tran };
        }

        /// <summary>The line's amount on its account; of a GST-inclusive line, the tax part on the tax control account.</summary>
        private void AddLineJournals(DOFinBankStatementTran line, int auditNum)
        {
            double amount = line.Debit - line.Credit;
            int taxAccountID = amount > 0 ? Settings.Financials_CtlLnkTaxExpense : Settings.Financials_CtlLnkTaxIncome;
            double tax = taxAccountID == 0 ? 0 : TaxOf(_server.Store, line);
            AddJournal(AccountOf(line), line.TransactionDate, amount - tax, auditNum);
            if (tax != 0)
                AddJournal(taxAccountID, line.TransactionDate, tax, auditNum);
        }

        /// <summary>The tax part of a bank line (of its lines when it is split; positive on a payment): of a GST-inclusive line, at its tax group's rate on its date.</summary>
        internal static double TaxOf(InfusionStore store, DOFinBankStatementTran tran)
        {
            return LinesOf(tran).Where(l => l.TaxMode == TaxModeType.INCLUSIVE)
                .Select(l => new { Amount = l.Debit - l.Credit, Rate = TaxRateOf(store, l.TaxGroupID, l.TransactionDate) })
                .Sum(l => Math.Round(l.Amount * l.Rate / (100 + l.Rate), 2));
        }

        /// <summary>
        /// The GST of a daily-banking deposit line: what the cash receipts its close-off banked (the rows stamped with the
        /// close-off's report) journaled on the tax control accounts, as those receipts keep no line of their own.
        /// </summary>
        internal static double BankedTaxOf(InfusionStore store, DOFinBankStatementTran deposit)
        {
            var reports = store.Table<DOFinReprintReport>().Where(r => r.Source == "Daily Banking" && r.Audit == deposit.TranAuditNum).Select(r => r.ReprintReportID).ToList();
            var receipts = store.Table<DOFinDailyBanking>().Where(d => reports.Contains(d.ReprintReportID)).Select(d => d.AuditNumber).ToList();
            DOApplicationSettingContext settings = store.Table<DOApplicationSettingContext>().First();
            return store.Table<DOFinJournal>().Where(j => receipts.Contains(j.AuditNum) && j.AccountID != 0
                && (j.AccountID == settings.Financials_CtlLnkTaxIncome || j.AccountID == settings.Financials_CtlLnkTaxExpense)).Sum(j => j.Amount);
        }

        /// <summary>The sum of the tax group's rates (not the system's own) in force on the date.</summary>
        private static double TaxRateOf(InfusionStore store, int taxGroupID, DateTime date)
        {
            var rateIDs = GroupRates(store, taxGroupID).Select(r => r.TaxRateID).ToList();
            return store.Table<DOFinTaxRate>()
                .Where(r => rateIDs.Contains(r.FinTaxRateID) && !r.IsDeleted && !r.IsSystem && r.DateFrom.Date <= date.Date && date.Date <= r.DateTo.Date)
                .Sum(r => r.Rate);
        }

        private static int AccountOf(DOFinBankStatementTran tran)
        {
            return tran.TransactionGLAccountID != 0 || tran.TransactionGLAccount == null ? tran.TransactionGLAccountID : tran.TransactionGLAccount.AccountID;
        }

        /// <summary>Journals the amount (debit when positive, credit when negative) to the account under the next audit number.</summary>
        private void AddJournal(int accountID, DateTime date, double amount)
        {
            AddJournal(accountID, date, amount, NextAuditNumber());
        }

        /// <summary>
        /// Journals the amount (debit when positive, credit when negative) to the account, posted now under the audit number, at
        /// the company's default branch (the posting names none).
        /// </summary>
        internal void AddJournal(int accountID, DateTime date, double amount, long auditNum)
        {
            var journals = _server.Store.Table<DOFinJournal>();
            DOLookupExternal branch = GetDefaultBranch();
            journals.Add(new DOFinJournal
            {
                JournalID = journals.Select(j => j.JournalID).DefaultIfEmpty().Max() + 1,
                AccountID = accountID,
                BranchID = branch == null ? 0 : branch.LookupID,
                JournalDate = date,
                TransactionDate = date,
                Amount = amount,
                Debit = amount > 0 ? amount : 0,
                Credit = amount < 0 ? -amount : 0,
                DatePosted = DateTime.Now,
                AuditNum = auditNum,
                CreatedBy = _server.CurrentUserID,
                CreatedDate = DateTime.Now
            });
        }

        private int NextAuditNumber()
        {
            return Math.Max(Math.Max(StatementTrans.Select(t => t.TranAuditNum).DefaultIfEmpty().Max(),
                (int)_server.Store.Table<DOFinDailyBanking>().Select(d => d.AuditNumber).DefaultIfEmpty().Max()), (int)NextAuditNum() - 1) + 1;
        }

        public List<DOFinBankStatementTran> GetBankStatementCurrentByTransactionDateTo(DOFinAccountGL bankAccount, DateTime transactionDateTo)
        {
            return Records.CopyAll(StatementTrans
                .Where(t => t.GLBankAccountID == bankAccount.AccountID && t.ClosedDate == null && t.TransactionDate.Date <= transactionDateTo.Date)
                .OrderBy(t => t.TransactionDate).ThenBy(t => t.BankStatementTranID));
        }

        public void DoLockOutDateCheck(DOFinBankStatementTran bankStatementTran)
        {
            DateTime lastCloseOff = Settings.Financials_LastTaxCloseOff;
            if (lastCloseOff > GlobalConstants.MinimumDate && bankStatementTran.TransactionDate.Date <= lastCloseOff.Date)
                throw new ValidationException(string.Format("The transaction must be dated after the last tax close off ({0:d}).", lastCloseOff));
        }

        public bool CloseOffBankRec(List<DOFinBankStatementTran> bankStatementTrans, DateTime closeOffDate, out int recAuditNum, string bankStatementReference)
        {
            recAuditNum = NextAuditNumber();
            bool closed = false;
            foreach (DOFinBankStatementTran tran in bankStatementTrans)
            {
                if (tran.IsReconciled && !tran.IsDeleted && tran.Credit + tran.Debit != 0)
                {
                    if (!tran.IsPosted)
                        PostJournals(tran, recAuditNum);
                    tran.ClosedDate = closeOffDate.Date;
                    closed = true;
                }
                SaveTran(tran);
            }
            return closed;
        }

        public DOFinReprintReport CreateReprintReport()
        {
            return new DOFinReprintReport();
        }

        public void SaveReprintReport(DOFinReprintReport reprintReport)
        {
            Records.Save(_server.Store.Table<DOFinReprintReport>(), reprintReport, r => r.ReprintReportID, (r, id) => r.ReprintReportID = id);
        }

        #endregion

        #region Tax

        public List<DOFinTaxGroupRate> GetTaxGroupRates(int taxGroupID)
        {
            return Records.CopyAll(GroupRates(_server.Store, taxGroupID));
        }

        private static List<DOFinTaxGroupRate> GroupRates(InfusionStore store, int taxGroupID)
        {
            DOFinTaxGroup group = store.Table<DOFinTaxGroup>().FirstOrDefault(g => g.TaxGroupID == taxGroupID);
            return group == null || group.TaxRates == null ? new List<DOFinTaxGroupRate>() : group.TaxRates;
        }

        public bool IsTaxRegionContainedWithin(int taxRegionID, DOFinTaxRegion taxRegion)
        {
            var regions = _server.Store.Table<DOFinTaxRegion>();
            for (int id = taxRegionID, steps = 0; taxRegion != null && id != 0 && steps <= regions.Count; steps++)
            {
                if (id == taxRegion.TaxRegionID)
                    return true;
                DOFinTaxRegion region = regions.FirstOrDefault(r => r.TaxRegionID == id);
                id = region == null ? 0 : region.ParentID;
            }
            return false;
        }

        public bool CloseOffTax(DateTime closeOffDate)
        {
            DOApplicationSettingContext settings = Settings;
            bool anyTaxed = StatementTrans.Any(t => t.IsPosted
                && t.TransactionDate.Date > settings.Financials_LastTaxCloseOff.Date && t.TransactionDate.Date <= closeOffDate.Date
                && (t.TaxGroupID != 0 || (t.Children != null && t.Children.Any(c => c.TaxGroupID != 0))));
            if (anyTaxed)
                settings.Financials_LastTaxCloseOff = closeOffDate.Date;
            return anyTaxed;
        }

        #endregion

        #region Payments and receipts

        /// <summary>A blank payee of no bank account first (the one the screens start a new payment or receipt from), then the saved payees asked for.</summary>
        public List<DOFinPaymentReceiptPayee> GetPaymentReceiptPayees(bool includePayments, bool includeReceipts)
        {
            var payees = Records.CopyAll(_server.Store.Table<DOFinPaymentReceiptPayee>().Where(p => p.IsPayment ? includePayments : includeReceipts));
            payees.Insert(0, CreatePaymentReceiptPayee(includePayments, 0));
            return payees;
        }

        public DOFinPaymentReceiptPayee CreatePaymentReceiptPayee(bool isPayment, int glBankAccountID)
        {
            return new DOFinPaymentReceiptPayee
            {
                IsPayment = isPayment,
                GLBankAccountID = glBankAccountID,
                PayeeName = string.Empty,
                Reference = string.Empty,
                Notes = string.Empty,
                PaymentsReceipts = new List<DOFinPaymentReceipt>()
            };
        }

        public void SavePaymentReceiptPayee(DOFinPaymentReceiptPayee payee)
        {
            Records.Save(_server.Store.Table<DOFinPaymentReceiptPayee>(), payee, p => p.PaymentReceiptPayeeID, (p, id) => p.PaymentReceiptPayeeID = id);
        }

        public void DeletePaymentReceiptPayee(int paymentReceiptPayeeID)
        {
            _server.Store.Table<DOFinPaymentReceiptPayee>().RemoveAll(p => p.PaymentReceiptPayeeID == paymentReceiptPayeeID);
        }

        public void PostCashbookPaymentReceipt(List<DOFinBankStatementTran> bankStatementTrans, DOFinPaymentReceiptPayee payee)
        {
            int auditNum = NextAuditNumber();
            var lines = bankStatementTrans.Where(t => !t.IsPosted && t.Credit + t.Debit != 0).ToList();
            foreach (DOFinBankStatementTran tran in lines)
                PostJournals(tran, auditNum);
            DOLookupExternal method = _server.Store.Table<DOLookupExternal>().FirstOrDefault(l => l.LookupID == payee.PaymentMethodLookupID);
            var dailyBankings = _server.Store.Table<DOFinDailyBanking>();
            Records.Save(dailyBankings, new DOFinDailyBanking
            {
                GLBankAccountID = payee.GLBankAccountID,
                PaymentMethod = payee.PaymentMethodLookupID,
                PaymentGroupID = method == null ? 0 : method.ParentID,
                TransactionDate = lines.SelectMany(LinesOf).Select(t => t.TransactionDate).DefaultIfEmpty(DateTime.Today).First(),
                Credit = (decimal)lines.Sum(t => t.Credit - t.Debit),
                AuditNumber = auditNum
            }, d => d.DailyBankingID, (d, id) => d.DailyBankingID = id);
        }

        public void SaveFundsTransfer(DateTime transactionDate, int accountFromID, int accountToID, decimal amountFrom, decimal amountTo, string reference, string description)
        {
            SaveTran(TransferLine(transactionDate, accountFromID, accountToID, amountFrom, amountTo, reference, description));
        }

        public void PostFundsTransfer(DateTime transactionDate, int accountFromID, int accountToID, decimal amountFrom, decimal amountTo, string reference, string description)
        {
            int auditNum = NextAuditNumber();
            DOFinBankStatementTran withdrawal = TransferLine(transactionDate, accountFromID, accountToID, amountFrom, amountTo, reference, description);
            PostJournals(withdrawal, auditNum);
            SaveTran(withdrawal);
            DOFinBankStatementTran deposit = TransferLine(transactionDate, accountToID, accountFromID, 0, 0, reference, description);
            deposit.Debit = 0;
            deposit.Credit = (double)(amountTo == 0 ? amountFrom : amountTo);
            deposit.IsPosted = true;
            deposit.TranAuditNum = auditNum;
            SaveTran(deposit);
        }

        private DOFinBankStatementTran TransferLine(DateTime date, int bankAccountID, int otherAccountID, decimal amount, decimal otherAmount, string reference, string description)
        {
            DOFinBankStatementTran tran = CreateBankStatementTran(GetGLAccount(bankAccountID));
            tran.TransactionDate = date;
            tran.TransactionGLAccountID = otherAccountID;
            tran.TransactionGLAccount = GetGLAccount(otherAccountID);
            tran.Debit = (double)amount;
            tran.ExchangeRateUser = otherAmount == 0 ? 1 : (double)(amount / otherAmount);
            tran.Reference = reference;
            tran.Description = description;
            return tran;
        }

        #endregion

        #region Bank deposits

        public List<DOFinDailyBanking> GetDailyBankings(int glBankAccountID, int paymentGroupID)
        {
            return Records.CopyAll(_server.Store.Table<DOFinDailyBanking>()
                .Where(d => !d.IsBanked && d.GLBankAccountID == glBankAccountID && d.PaymentGroupID == paymentGroupID));
        }

        public void SaveDailyBankings(List<DOFinDailyBanking> dailyBankings)
        {
            foreach (DOFinDailyBanking dailyBanking in dailyBankings)
                Records.Save(_server.Store.Table<DOFinDailyBanking>(), dailyBanking, d => d.DailyBankingID, (d, id) => d.DailyBankingID = id);
        }

        public DOFinReprintReport CloseDailyBankings(DateTime closeOffDate, string bankingReference, List<DOFinDailyBanking> dailyBankings, DOFinAccountGL bankAccount)
        {
            int auditNum = NextAuditNumber();
            var ids = dailyBankings.Select(d => d.DailyBankingID).ToList();
            var banked = _server.Store.Table<DOFinDailyBanking>().Where(d => ids.Contains(d.DailyBankingID)).ToList();
            foreach (DOFinDailyBanking dailyBanking in banked)
                dailyBanking.IsBanked = true;
            double total = (double)banked.Sum(d => d.Credit);

            DOFinBankStatementTran deposit = CreateBankStatementTran(bankAccount);
            deposit.TransactionDate = closeOffDate;
            deposit.Credit = total;
            deposit.Reference = bankingReference;
            deposit.Payee = deposit.Description = "Bank Deposit";
            deposit.Source = "Daily Banking";
            deposit.IsPosted = true;
            deposit.TranAuditNum = auditNum;
            SaveTran(deposit);

            DOReport report = _server.Store.Table<DOReport>().FirstOrDefault(r => r.FileName == "Financial.DailyBanking");
            var reprintReport = new DOFinReprintReport
            {
                ReportID = report == null ? 0 : report.ReportID,
                Type = report == null ? ReportType.CashbookCloseOff : report.ReportType,
                Source = "Daily Banking",
                Audit = auditNum,
                Date = closeOffDate,
                TransactionDate = closeOffDate,
                Bankac = bankAccount.AccountCode,
                Bankname = bankAccount.Name,
                BankAccountNumber = bankAccount.BankAccount == null ? null : bankAccount.BankAccount.BankAccountNumber,
                Bankref = bankingReference,
                Value = total
            };
            SaveReprintReport(reprintReport);
            banked.ForEach(d => d.ReprintReportID = reprintReport.ReprintReportID);
            return Records.Copy(reprintReport);
        }

        #endregion

        #region Import rules

        private List<DOFinBankStatementImportRule> ImportRules
        {
            get { return _server.Store.Table<DOFinBankStatementImportRule>(); }
        }

        public DOFinBankStatementImportRule CreateBankStatementImportRule()
        {
            return new DOFinBankStatementImportRule
            {
                DisplayName = string.Empty,
                Memo = string.Empty,
                OtherParty = string.Empty,
                ProcessType = CashbookImportAssignToType.GLAccount,
                IsActive = true
            };
        }

        public int SaveBankStatementImportRule(DOFinBankStatementImportRule rule)
        {
            if (rule.CheckForEquality && ImportRules.Any(r => r.RuleID != rule.RuleID && r.ParentRuleID == rule.ParentRuleID && !r.IsDeleted
                && r.BankAccountID == rule.BankAccountID && Same(r.Memo, rule.Memo) && Same(r.OtherParty, rule.OtherParty)))
                throw new ValidationException("A rule with the same memo and other party already exists for this bank account.");
            Records.Save(ImportRules, rule, r => r.RuleID, (r, id) => r.RuleID = id);
            return rule.RuleID;
        }

        private static bool Same(string a, string b)
        {
            return string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }

        public void SaveBankStatementImportRules(List<DOFinBankStatementImportRule> rules, int bankAccountID)
        {
            foreach (int parentRuleID in rules.Select(r => r.ParentRuleID).Distinct().ToList())
                ImportRules.RemoveAll(r => r.ParentRuleID == parentRuleID && !rules.Any(k => k.RuleID == r.RuleID));
            foreach (DOFinBankStatementImportRule rule in rules)
                Records.Save(ImportRules, rule, r => r.RuleID, (r, id) => r.RuleID = id);
        }

        public List<DOFinBankStatementImportRule> GetBankStatementImportRulesByParentRuleID(int parentRuleID, bool activeOnly)
        {
            return Records.CopyAll(ImportRules.Where(r => r.ParentRuleID == parentRuleID && !r.IsDeleted && (!activeOnly || r.IsActive)));
        }

        public List<DOFinBankStatementImportRule> GetBankStatementImportRulesByParentRuleIDAndBankAccountID(int parentRuleID, int bankAccountID, bool activeOnly)
        {
            return GetBankStatementImportRulesByParentRuleID(parentRuleID, activeOnly)
                .Where(r => r.BankAccountID == bankAccountID || r.BankAccountID == 0).ToList();
        }

        public bool ValidateStatementChildImportRule(DOFinBankStatementImportRule rule)
        {
            return _server.Store.Table<DOFinAccountGL>().Any(a => a.AccountID == rule.AccountID)
                && rule.Percentage >= 0 && rule.Percentage <= 100 && rule.FixedAmount >= 0;
        }

        #endregion
    }
}
