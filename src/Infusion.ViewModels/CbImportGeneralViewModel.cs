/*
 * A transaction's coding lives in two numbers, AccountID and RuleID. ApplyRules sets both from a
 * matching rule or clears both. The Code To dialog sets AccountID and zeroes RuleID, and
 * ApplyRules then skips such user-coded transactions, so a manual choice survives later rule
 * passes. A file can be read only once a bank account is chosen, and reading replaces Transactions
 * wholesale and then runs the rules. Import builds statement lines through ToStatementLine and
 * NewLine, posts them in one call, and removes only those transactions, leaving the uncoded ones
 * listed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Financials;

namespace Infusion.ViewModels
{
    /// <summary>
    /// The General panel of the bank-transaction import screen: reads the bank's statement file (in a format of
    /// CashbookImportFileFormat) for the destination bank account, codes its transactions by the account's import rules
    /// (or the user codes one, or makes a rule from it), and imports the coded ones as the cashbook's own receipts
    /// (deposits) and payments (withdrawals), posted to the bank account.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class CbImportGeneralViewModel : InfViewModelBase
    {
        #region Fields

        /// <summary>
        /// Set this through the property: only the setter notifies and re-runs the rules.
        /// </summary>
        private DOFinAccountGL _destinationBankAccount;
        /// <summary>
        /// Event args for the DestinationBankAccount change, built once from the property
        /// expression and reused by every notification. The other static args below follow the same
        /// pattern.
        /// </summary>
        public static readonly PropertyChangedEventArgs _destinationBankAccountEventArgs = ObservableHelper.CreateArgs<CbImportGeneralViewModel>(x => x.DestinationBankAccount);

        private CashbookImportFileFormat _fileFormat;
        public static readonly PropertyChangedEventArgs _fileFormatEventArgs = ObservableHelper.CreateArgs<CbImportGeneralViewModel>(x => x.FileFormat);

        private string _fileName;
        public static readonly PropertyChangedEventArgs _fileNameEventArgs = ObservableHelper.CreateArgs<CbImportGeneralViewModel>(x => x.FileName);

        /// <summary>
        /// This starts as an empty collection rather than null, so CanExecuteImportCommand's Any
        /// call works before any file has been read.
        /// </summary>
        private ObservableCollection<DOFinBankStatementImport> _transactions = new ObservableCollection<DOFinBankStatementImport>();
        public static readonly PropertyChangedEventArgs _transactionsEventArgs = ObservableHelper.CreateArgs<CbImportGeneralViewModel>(x => x.Transactions);

        private DOFinBankStatementImport _selectedTransaction;
        public static readonly PropertyChangedEventArgs _selectedTransactionEventArgs = ObservableHelper.CreateArgs<CbImportGeneralViewModel>(x => x.SelectedTransaction);

        /// <summary>
        /// TryDate tries these exact formats first, all with the invariant culture. Slashed and
        /// dashed dates are read day first, and the ISO-style and compact ones year first. The last
        /// two take month/day, then an apostrophe, then the year. Only when none fits does TryDate
        /// fall back to the current culture.
        /// </summary>
        private static readonly string[] DateFormats = { "d/M/yyyy", "d/M/yy", "d-M-yyyy", "yyyy-M-d", "yyyyMMdd", "d MMM yyyy", @"M/d\'yy", @"M/d\'yyyy" };

        #endregion

        #region Constructors

        /// <summary>
        /// Each command pairs a CanExecute property with its action. CreateRuleCommand and
        /// StatementLineDetailCommand reuse CanExecuteCodeToCommand.
        /// </summary>
        public CbImportGeneralViewModel()
        {
            SelectFileCommand = new SimpleCommand<object, object>(x => CanExecuteSelectFileCommand, x => ExecuteSelectFileCommand());
            CodeToCommand = new SimpleCommand<object, object>(x => CanExecuteCodeToCommand, x => ExecuteCodeToCommand());
            CreateRuleCommand = new SimpleCommand<object, object>(x => CanExecuteCodeToCommand, x => ExecuteCreateRuleCommand());
            StatementLineDetailCommand = new SimpleCommand<object, object>(x => CanExecuteCodeToCommand, x => ExecuteStatementLineDetailCommand());
            ImportCommand = new SimpleCommand<object, object>(x => CanExecuteImportCommand, x => ExecuteImportCommand());

            DisplayName = "General";
        }

        #endregion

        #region Properties

        /// <summary>The bank account the transactions are imported to (the import screen's choice).</summary>
        public DOFinAccountGL DestinationBankAccount
        {
            get { return _destinationBankAccount; }
            set
            {
                if (_destinationBankAccount == value)
                    return;

                _destinationBankAccount = value;
                NotifyPropertyChanged(_destinationBankAccountEventArgs);
                // This runs after the notification. Transactions coded by rules are recoded
                // against the new account's rules, while user-coded ones keep their account.
                ApplyRules();
            }
        }

        public CashbookImportFileFormat FileFormat
        {
            get { return _fileFormat; }
            set
            {
                if (_fileFormat == value)
                    return;

                _fileFormat = value;
                NotifyPropertyChanged(_fileFormatEventArgs);
            }
        }

        public string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName == value)
                    return;

                _fileName = value;
                NotifyPropertyChanged(_fileNameEventArgs);
            }
        }

        /// <summary>The transactions read from the file and not yet imported.</summary>
        public ObservableCollection<DOFinBankStatementImport> Transactions
        {
            get { return _transactions; }
            set
            {
                if (_transactions == value)
                    return;

                _transactions = value;
                NotifyPropertyChanged(_transactionsEventArgs);
            }
        }

        public DOFinBankStatementImport SelectedTransaction
        {
            get { return _selectedTransaction; }
            set
            {
                if (_selectedTransaction == value)
                    return;

                _selectedTransaction = value;
                NotifyPropertyChanged(_selectedTransactionEventArgs);
            }
        }

        #endregion

        #region Commands

        #region SelectFileCommand

        private bool CanExecuteSelectFileCommand
        {
            // Reading is gated on the account, because ApplyRules, which runs straight after
            // reading, does nothing without one.
            get { return DestinationBankAccount != null; }
        }

        /// <summary>Asks for the file's format, then for the file, and reads its transactions.</summary>
        public SimpleCommand<object, object> SelectFileCommand { get; private set; }

        private void ExecuteSelectFileCommand()
        {
            try
            {
                // The format dialog opens on the last format used. A cancel, or a confirm with
                // None, ends the command and leaves the current file and transactions alone.
                var formatViewModel = new CbImportSelectFileFormatViewModel { SelectedFileFormat = FileFormat };
                bool? chosen = _uiVisualizerService.ShowDialog("Common.GenericWindow", formatViewModel);
                if (chosen != true || formatViewModel.SelectedFileFormat == CashbookImportFileFormat.None)
                    return;

                // The format is stored before the file dialog opens, so it stays changed even if
                // the user then cancels the file choice. The filter is built from the enum name;
                // for example, OFX gives "OFX File (*.ofx)|*.ofx|All Files (*.*)|*.*".
                FileFormat = formatViewModel.SelectedFileFormat;
                _openFileService.FileName = string.Empty;
                _openFileService.Filter = string.Format("{0} File (*.{1})|*.{1}|All Files (*.*)|*.*", FileFormat, FileFormat.ToString().ToLowerInvariant());
                if (_openFileService.ShowDialog(null) != true)
                    return;

                FileName = _openFileService.FileName;
                // The new file's transactions replace the previous list entirely, including any
                // that were coded but not imported, and only then are the rules applied and the
                // first row selected. If ReadFile throws, Transactions is left as it was, although
                // FileName has already changed.
                Transactions = new ObservableCollection<DOFinBankStatementImport>(ReadFile(FileName, FileFormat));
                ApplyRules();
                SelectedTransaction = Transactions.FirstOrDefault();
                if (Transactions.Count == 0)
                    _messageBoxService.ShowInformation("There are no transactions in the file.");
            }
            catch (Exception ex)
            {
                // Any failure in the steps above ends here, such as a ValidationException from
                // ReadFile or ParseAmount or a file access error. Its message is shown and the
                // exception is logged under the Cashbook category.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion

        #region CodeToCommand

        private bool CanExecuteCodeToCommand
        {
            // Code To, Create Rule and Statement Line Detail all act on SelectedTransaction, so
            // all three are disabled while nothing is selected.
            get { return SelectedTransaction != null; }
        }

        /// <summary>Codes the selected transaction to the account the user picks.</summary>
        public SimpleCommand<object, object> CodeToCommand { get; private set; }

        private void ExecuteCodeToCommand()
        {
            try
            {
                var codeTo = new CbImportCodeToViewModel { CurrentTran = SelectedTransaction };
                // An already coded transaction opens the dialog on its current account, fetched
                // from the server by number. An uncoded one (AccountID 0) opens with none.
                if (SelectedTransaction.AccountID != 0)
                    codeTo.SelectedGLAccount = CurrentClientHelper.ClientFinancial.GetGLAccount(SelectedTransaction.AccountID);

                if (_uiVisualizerService.ShowDialog("Common.GenericWindow", codeTo) == true && codeTo.IsGLAccount && codeTo.SelectedGLAccount != null)
                {
                    // Zeroing RuleID marks the transaction as user-coded. ApplyRules revisits only
                    // transactions with no account or with a rule, so this choice survives later
                    // rule passes and account changes. Cancelling, or confirming without a GL
                    // account, changes nothing.
                    SelectedTransaction.AccountID = codeTo.SelectedGLAccount.AccountID;
                    SelectedTransaction.RuleID = 0;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion

        #region CreateRuleCommand

        /// <summary>Opens a new import rule made from the selected transaction (the import screen's rules panel adds it).</summary>
        public SimpleCommand<object, object> CreateRuleCommand { get; private set; }

        private void ExecuteCreateRuleCommand()
        {
            // The selected transaction goes out as the message's payload. This panel neither waits
            // for the rule nor receives it.
            Mediator.Instance.NotifyColleagues("Cashbook.CreateImportRule", SelectedTransaction);
        }

        #endregion

        #region StatementLineDetailCommand

        /// <summary>Shows the statement line the selected transaction becomes, with its shares when its rule splits it.</summary>
        public SimpleCommand<object, object> StatementLineDetailCommand { get; private set; }

        private void ExecuteStatementLineDetailCommand()
        {
            try
            {
                // The line is built exactly as import would build it, including any split into
                // shares, and is sent with ViewMode.ViewOnlyMode in an object array. Building it
                // may fetch the rule's shares from the server, so failures are caught below.
                Mediator.Instance.NotifyColleagues("Cashbook.StatementLineDetail", new object[] { ViewMode.ViewOnlyMode, ToStatementLine(SelectedTransaction) });
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion

        #region ImportCommand

        private bool CanExecuteImportCommand
        {
            // Import is enabled only when there is a bank account and at least one transaction
            // coded by AccountID or RuleID.
            get { return DestinationBankAccount != null && Transactions.Any(IsCoded); }
        }

        /// <summary>Imports the coded transactions as receipts and payments posted to the bank account; the others stay.</summary>
        public SimpleCommand<object, object> ImportCommand { get; private set; }

        private void ExecuteImportCommand()
        {
            try
            {
                // The coded transactions are copied into a list first, so they can later be
                // removed from Transactions without changing the collection being enumerated. If
                // the command runs with nothing coded, the user is told and nothing is posted.
                List<DOFinBankStatementImport> coded = Transactions.Where(IsCoded).ToList();
                if (coded.Count == 0)
                {
                    _messageBoxService.ShowInformation("Code the transactions to an account, or make a rule for them, before importing.");
                    return;
                }

                // All lines are built first, and each may fetch its rule's shares; then they are
                // posted in one call. Transactions are removed only after the post returns, so if
                // building or posting throws, every transaction stays listed and can be imported
                // again.
                CurrentClientHelper.ClientFinancial.PostBankStatementTrans(coded.Select(ToStatementLine).ToList());
                foreach (DOFinBankStatementImport transaction in coded)
                    Transactions.Remove(transaction);
                SelectedTransaction = Transactions.FirstOrDefault();

                // Other panels are told to refresh their bank reconciliation transactions, and
                // then the count is reported. For example, 3 coded out of 5 leaves 2 listed and
                // shows "3 transaction(s) imported."
                Mediator.Instance.NotifyColleagues("Cashbook.RefreshBankRecTransactions", true);
                _messageBoxService.ShowInformation(string.Format("{0} transaction(s) imported.", coded.Count));
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.Cashbook);
            }
        }

        #endregion

        #endregion

        #region Rules

        /// <summary>
        /// Whenever this mediator message is sent, the rules are fetched again and reapplied. The
        /// bool payload is not used.
        /// </summary>
        [MediatorMessageSink("Cashbook.ImportBankTransRefreshGeneral")]
        private void RefreshGeneral(bool dummy)
        {
            ApplyRules();
        }

        /// <summary>Each transaction not coded by the user takes the first active rule of the bank account (or of all accounts) that it meets.</summary>
        private void ApplyRules()
        {
            // There is nothing to do without an account or without transactions, which also makes
            // the call from the DestinationBankAccount setter harmless before a file is read.
            if (DestinationBankAccount == null || Transactions == null || Transactions.Count == 0)
                return;

            // The rules are fetched once per pass: the top-level rules (parent 0) for this bank
            // account. Their order as returned decides which rule wins when several match.
            List<DOFinBankStatementImportRule> rules = CurrentClientHelper.ClientFinancial
                .GetBankStatementImportRulesByParentRuleIDAndBankAccountID(0, DestinationBankAccount.AccountID, true);
            // Only uncoded and rule-coded transactions are reconsidered; user-coded ones (account
            // set, RuleID 0) are skipped. A rule-coded transaction that no longer meets any rule
            // loses both its rule and its account.
            foreach (DOFinBankStatementImport transaction in Transactions.Where(t => t.AccountID == 0 || t.RuleID != 0))
            {
                DOFinBankStatementImportRule rule = rules.FirstOrDefault(r => Meets(transaction, r));
                transaction.RuleID = rule == null ? 0 : rule.RuleID;
                transaction.AccountID = rule == null ? 0 : rule.AccountID;
            }
        }

        /// <summary>The transaction's memo and other party contain the rule's (those it gives); a rule of a fixed amount takes that amount only.</summary>
        private static bool Meets(DOFinBankStatementImport transaction, DOFinBankStatementImportRule rule)
        {
            // A rule with neither a memo nor an other party never matches, whatever its fixed
            // amount.
            if (string.IsNullOrWhiteSpace(rule.Memo) && string.IsNullOrWhiteSpace(rule.OtherParty))
                return false;
            // Each text the rule gives must occur in the transaction's text, ignoring case. The
            // amount is compared by size to within half a cent, so one rule covers deposits and
            // withdrawals alike. For example, memo "rent" with fixed amount 1200 meets a
            // withdrawal of -1200.00 whose memo is "RENT PAYMENT", but not one of -1199.99.
            return Contains(transaction.Memo, rule.Memo) && Contains(transaction.OtherParty, rule.OtherParty)
                   && (rule.FixedAmount == 0 || Math.Abs(Math.Abs(transaction.Amount) - rule.FixedAmount) < 0.005);
        }

        private static bool Contains(string text, string part)
        {
            // A blank part matches anything. Otherwise the trimmed part is looked for anywhere in
            // the text, ordinally and ignoring case; a null text counts as empty, so it matches
            // only a blank part.
            return string.IsNullOrWhiteSpace(part) || (text ?? string.Empty).IndexOf(part.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static bool IsCoded(DOFinBankStatementImport transaction)
        {
            // Either number alone is enough, so a rule-coded transaction counts as coded even if
            // its rule gave it AccountID 0.
            return transaction.AccountID != 0 || transaction.RuleID != 0;
        }

        /// <summary>The statement line of the transaction: a deposit or withdrawal on the bank account against its account, or split by its rule's shares.</summary>
        private DOFinBankStatementTran ToStatementLine(DOFinBankStatementImport transaction)
        {
            // The main line carries the full amount as a positive number, on the side NewLine
            // picks from the sign, against the transaction's own account.
            DOFinBankStatementTran line = NewLine(transaction, Math.Abs(transaction.Amount), transaction.AccountID);
            // Shares are the child rules of the transaction's rule, fetched from the server. A
            // user-coded transaction (RuleID 0) has none and skips the fetch.
            List<DOFinBankStatementImportRule> shares = transaction.RuleID == 0 ? new List<DOFinBankStatementImportRule>()
                : CurrentClientHelper.ClientFinancial.GetBankStatementImportRulesByParentRuleID(transaction.RuleID, true);
            // With one share the line is not split; it simply goes to that share's account instead
            // of the transaction's.
            if (shares.Count == 1)
                line.TransactionGLAccountID = shares[0].AccountID;
            else if (shares.Count > 1)
            {
                // With several shares, fixed-amount shares take their amount, and the rest split
                // what is left by percentage, each rounded to cents. Every child goes on the same
                // side as the parent.
                double total = Math.Abs(transaction.Amount);
                double fixedTotal = shares.Sum(s => s.FixedAmount);
                line.Children = new List<DOFinBankStatementTran>();
                foreach (DOFinBankStatementImportRule share in shares)
                {
                    double amount = share.FixedAmount != 0 ? share.FixedAmount : Math.Round((total - fixedTotal) * share.Percentage / 100, 2);
                    line.Children.Add(NewLine(transaction, amount, share.AccountID));
                }
                DOFinBankStatementTran last = line.Children.Last();
                // Whatever the rounded shares leave over, or overshoot, is added to the last child
                // so the children add up to the whole. For example, a withdrawal of -100 split
                // three ways at 33.33% gives 33.33 each, or 99.99 in all; the remaining 0.01 goes
                // to the last child's debit, making it 33.34. Percentages that don't add up to 100
                // are absorbed the same way, all into the last child.
                double rounding = Math.Round(total - line.Children.Sum(c => c.Credit + c.Debit), 2);
                if (transaction.Amount >= 0)
                    last.Credit += rounding;
                else
                    last.Debit += rounding;
                // The parent keeps the full amount, is flagged as having children, and takes the
                // first child's account as its own.
                line.HasChildren = true;
                line.TransactionGLAccountID = line.Children[0].TransactionGLAccountID;
            }
            return line;
        }

        private DOFinBankStatementTran NewLine(DOFinBankStatementImport transaction, double amount, int accountID)
        {
            // Each line starts as a statement line the server creates for the bank account, and
            // then takes the transaction's details.
            DOFinBankStatementTran line = CurrentClientHelper.ClientFinancial.CreateBankStatementTran(DestinationBankAccount);
            // A transaction without a date (DateTime.MinValue) is dated today.
            line.TransactionDate = transaction.TransactionDate == DateTime.MinValue ? DateTime.Today : transaction.TransactionDate;
            line.TransactionGLAccountID = accountID;
            // The sign decides the side: zero and positive amounts (deposits) are credits and
            // negative ones (withdrawals) are debits, with the other side left at 0. For the main
            // line the amount passed in is already positive, so -45.60 gives Debit 45.60 and
            // Credit 0.
            line.Credit = transaction.Amount >= 0 ? amount : 0;
            line.Debit = transaction.Amount < 0 ? amount : 0;
            // Payee and Description both take the other party, and null texts become empty
            // strings. Source marks the line as coming from this import.
            line.Payee = line.Description = transaction.OtherParty ?? string.Empty;
            line.Particulars = transaction.Memo ?? string.Empty;
            line.Reference = transaction.Reference ?? string.Empty;
            line.Source = "Bank Import";
            return line;
        }

        #endregion

        #region Reading the file

        /// <summary>The transactions of the bank's file.</summary>
        private static List<DOFinBankStatementImport> ReadFile(string fileName, CashbookImportFileFormat format)
        {
            // The whole file is read into memory as text before parsing, and each reader works on
            // that text. Any format other than the three handled, including None, throws.
            string text = File.ReadAllText(fileName);
            switch (format)
            {
                case CashbookImportFileFormat.CSV:
                    return ReadCsv(text);
                case CashbookImportFileFormat.OFX:
                    return ReadOfx(text);
                case CashbookImportFileFormat.QIF:
                    return ReadQif(text);
                default:
                    throw new ValidationException("Please choose the format of the file.");
            }
        }

        /// <summary>Date, amount, other party, memo, reference; a first line that holds no date is the heading, whose names place the columns.</summary>
        private static List<DOFinBankStatementImport> ReadCsv(string text)
        {
            var result = new List<DOFinBankStatementImport>();
            // Lines are split on CRLF or LF and blank lines are dropped. A line of spaces is kept,
            // but its single field won't parse as a date, so it is skipped. Without a heading, the
            // columns are date, amount, other party, memo and reference, in that order.
            List<List<string>> rows = text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).Select(SplitCsv).ToList();
            int date = 0, amount = 1, otherParty = 2, memo = 3, reference = 4;
            DateTime ignored;
            // The first row is a heading only if its first field isn't a date. Each column then
            // goes to the first heading that contains one of its names; for example, "Transaction
            // Date,Description,Amount" gives date 0, memo 1 and amount 2, with no other party or
            // reference. Date and amount fall back to columns 0 and 1, and the others fall back to
            // -1, which Field reads as empty.
            if (rows.Count > 0 && !TryDate(rows[0].FirstOrDefault(), out ignored))
            {
                List<string> heading = rows[0].Select(h => h.Trim().ToLowerInvariant()).ToList();
                Func<int, string[], int> column = (fallback, names) =>
                {
                    int index = heading.FindIndex(h => names.Any(h.Contains));
                    return index < 0 ? fallback : index;
                };
                date = column(date, new[] { "date" });
                amount = column(amount, new[] { "amount" });
                otherParty = column(-1, new[] { "other party", "payee", "name" });
                memo = column(-1, new[] { "memo", "description", "particulars", "details" });
                reference = column(-1, new[] { "reference", "ref" });
                rows.RemoveAt(0);
            }
            foreach (List<string> row in rows)
            {
                DateTime transactionDate;
                // Rows whose date doesn't parse are skipped without notice. An amount that doesn't
                // parse, including an empty one, throws and stops the whole read.
                if (!TryDate(Field(row, date), out transactionDate))
                    continue;
                result.Add(new DOFinBankStatementImport
                {
                    TransactionDate = transactionDate,
                    Amount = ParseAmount(Field(row, amount)),
                    OtherParty = Field(row, otherParty),
                    Memo = Field(row, memo),
                    Reference = Field(row, reference)
                });
            }
            return result;
        }

        /// <summary>
        /// This splits one line on commas outside double quotes. Quotes toggle quoting and are
        /// dropped, a doubled quote inside quotes stays as one quote, and each field is trimmed.
        /// For example, a,"b, ""c""",d gives three fields: a, then b, "c", then d. An empty line
        /// gives one empty field.
        /// </summary>
        private static List<string> SplitCsv(string line)
        {
            var fields = new List<string>();
            var field = new System.Text.StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"')
                {
                    field.Append('"');
                    i++;
                }
                else if (c == '"')
                    quoted = !quoted;
                else if (c == ',' && !quoted)
                {
                    fields.Add(field.ToString().Trim());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            fields.Add(field.ToString().Trim());
            return fields;
        }

        private static string Field(List<string> row, int index)
        {
            // Out-of-range and -1 indexes give an empty string, so short rows and unmapped columns
            // read as empty.
            return index >= 0 && index < row.Count ? row[index] : string.Empty;
        }

        /// <summary>Each STMTTRN block: DTPOSTED, TRNAMT, NAME, MEMO and FITID (or CHECKNUM) as the reference.</summary>
        private static List<DOFinBankStatementImport> ReadOfx(string text)
        {
            var result = new List<DOFinBankStatementImport>();
            // Each match is one STMTTRN block. It ends at its closing tag or, where tags aren't
            // closed, just before the next STMTTRN or the end of the transaction list. Singleline
            // lets a block span lines.
            foreach (Match block in Regex.Matches(text, @"<STMTTRN>(.*?)(</STMTTRN>|(?=<STMTTRN>)|(?=</BANKTRANLIST>))", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                string body = block.Groups[1].Value;
                Func<string, string> tag = name =>
                {
                    // A tag's value runs to the next "<" or the end of the line, so both
                    // <NAME>Shop and <NAME>Shop</NAME> give "Shop". A missing tag gives an empty
                    // string.
                    Match value = Regex.Match(body, "<" + name + @">([^<\r\n]*)", RegexOptions.IgnoreCase);
                    return value.Success ? value.Groups[1].Value.Trim() : string.Empty;
                };
                string posted = tag("DTPOSTED");
                DateTime transactionDate;
                // Only the first eight characters of DTPOSTED are read, as yyyyMMdd, so any time
                // and time zone after them are dropped. A block with a shorter or unreadable date
                // is skipped.
                if (posted.Length < 8 || !DateTime.TryParseExact(posted.Substring(0, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out transactionDate))
                    continue;
                string reference = tag("CHECKNUM");
                // A block without TRNAMT gives an empty amount, which ParseAmount rejects, ending
                // the whole read. The cheque number is the reference when present, and the FITID
                // otherwise.
                result.Add(new DOFinBankStatementImport
                {
                    TransactionDate = transactionDate,
                    Amount = ParseAmount(tag("TRNAMT")),
                    OtherParty = tag("NAME"),
                    Memo = tag("MEMO"),
                    Reference = reference.Length > 0 ? reference : tag("FITID")
                });
            }
            return result;
        }

        /// <summary>D (date), T (amount), P (payee), M (memo) and N (number) lines; ^ ends a transaction.</summary>
        private static List<DOFinBankStatementImport> ReadQif(string text)
        {
            var result = new List<DOFinBankStatementImport>();
            // Fields are collected into current line by line. A "^" line closes the transaction,
            // which is kept only if its D line parsed.
            var current = new DOFinBankStatementImport();
            bool hasDate = false;
            foreach (string raw in text.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string line = raw.Trim();
                // Lines are trimmed, so indented codes still work. Header lines starting with "!"
                // are skipped.
                if (line.Length == 0 || line.StartsWith("!"))
                    continue;
                string value = line.Substring(1).Trim();
                // The first character is the field code and the rest is its value; codes not
                // listed are ignored. A later line with the same code overwrites an earlier one,
                // and T and U both set the amount, so whichever comes last wins.
                switch (line[0])
                {
                    case 'D':
                        DateTime transactionDate;
                        // A failed date leaves hasDate false and TransactionDate at
                        // DateTime.MinValue, so the transaction is dropped at "^".
                        hasDate = TryDate(value, out transactionDate);
                        current.TransactionDate = transactionDate;
                        break;
                    case 'T':
                    case 'U':
                        current.Amount = ParseAmount(value);
                        break;
                    case 'P':
                        current.OtherParty = value;
                        break;
                    case 'M':
                        current.Memo = value;
                        break;
                    case 'N':
                        current.Reference = value;
                        break;
                    case '^':
                        if (hasDate)
                            result.Add(current);
                        // A fresh object is started for the next transaction, so the one just
                        // added isn't changed. Fields collected after the last "^" are never
                        // added.
                        current = new DOFinBankStatementImport();
                        hasDate = false;
                        break;
                }
            }
            return result;
        }

        private static bool TryDate(string text, out DateTime date)
        {
            // Null becomes empty and the text is trimmed. The exact invariant formats are tried
            // before the current culture, so their day-first reading wins for slashed dates that
            // either could read.
            text = (text ?? string.Empty).Trim();
            return DateTime.TryParseExact(text, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                   || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
        }

        private static double ParseAmount(string text)
        {
            double amount;
            // Dollar signs and thousands separators are removed, and the rest is read with the
            // invariant culture. So "-$1,234.50" gives -1234.5, while "(12.00)" or a blank field
            // throws a ValidationException quoting the original text.
            string plain = (text ?? string.Empty).Replace("$", string.Empty).Replace(",", string.Empty).Trim();
            if (!double.TryParse(plain, NumberStyles.Float, CultureInfo.InvariantCulture, out amount))
                throw new ValidationException(string.Format("'{0}' is not an amount.", text));
            return amount;
        }

        #endregion
    }
}
