// Stand-in for the Infusion business-facade server (not available here): in-process, in-memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Infusion.CommonUtilities;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Financials;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Products;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Staff;

namespace InfusionServer
{
    /// <summary>
    /// The store records a report is about and the fields a line of its page shows: by its file name where the report
    /// reads other records than the rest of its type or selects them otherwise, else by its report type. Label reports list
    /// the records with labels to print (a label quantity, not on hold); a quick print names its record by its parameters.
    /// </summary>
    internal static class ReportRecords
    {
        private class Source
        {
            public Type RecordType;
            public string[] Columns;
            public Func<object, bool> Where = record => true;
            /// <summary>The field a parameter selects on, or a print order (SortBy) puts the lines in, where the program names it otherwise (given 0,
            /// the screens' "** All **", a parameter selects all; a range bound of 0 leaves the range open).</summary>
            public Dictionary<string, string> Fields = new Dictionary<string, string>();
            /// <summary>The columns a line shows that the record does not hold but the store gives.</summary>
            public Dictionary<string, Func<InfusionStore, object, object>> Computed = new Dictionary<string, Func<InfusionStore, object, object>>();
            /// <summary>What a parameter selects where its value names a field's value otherwise (a bank account by its "code : name").</summary>
            public Func<InfusionStore, DOReportParameter, DOReportParameter> Selecting;
        }

        private static Source Of<T>(params string[] columns)
        {
            return new Source { RecordType = typeof(T), Columns = columns };
        }

        private static Source Labelled<T>(Func<T, DOLabelQuantity> quantity, params string[] columns)
        {
            Source source = Of<T>(columns);
            source.Where = record =>
            {
                DOLabelQuantity labels = quantity((T)record);
                return labels != null && labels.Quantity > 0 && !labels.OnHold;
            };
            return source;
        }

        /// <summary>The bank lines with the GST of each (BFFinancial.TaxOf; of a daily-banking deposit, its cash receipts', BankedTaxOf).</summary>
        private static Source BankLinesWithGst()
        {
            Source source = Of<DOFinBankStatementTran>("TransactionDate", "Reference", "Payee", "Debit", "Credit", "GST");
            source.Computed["GST"] = (store, record) => BFFinancial.TaxOf(store, (DOFinBankStatementTran)record) + BFFinancial.BankedTaxOf(store, (DOFinBankStatementTran)record);
            return source;
        }

        /// <summary>The customer type, marketing type, group and account number the customer and label screens select on, and the name
        /// they order by, by their names there.</summary>
        private static Source ByCustomerFields(Source source)
        {
            source.Fields = new Dictionary<string, string> { { "CustomerType", "CustomerTypeID" }, { "MarketingType", "MarketingTypeID" }, { "CustomerGroup", "CustomerGroupID" },
                { "CustomerAccountNumber", "CustomerIDNatural" }, { "FullName", "CustomerDisplayName" } };
            return source;
        }

        private static readonly Dictionary<string, Source> ByFileName = new Dictionary<string, Source>
        {
            { "Admin.TransactionHistory", Of<DOFinJournal>("AuditNum", "JournalDate", "AccountID", "Debit", "Credit") },
            { "Admin.EmailAuditTrail", Of<DOEmail>("EmailID", "RecipientEmail", "DocAuditNumber", "CreatedDate", "SentDate") },
            { "Cashbook.GSTSummary", BankLinesWithGst() },
            { "Cashbook.GSTDetail", BankLinesWithGst() },
            { "Customer.TaxInvoice", Of<DOCustomerInvoice>("InvoiceNumber", "AuditNumber", "CustomerID", "TransactionDate", "Total") },
            { "Customer.PaymentReceipt", Of<DOCustomerOpen>("AuditNumber", "CustomerID", "TransactionDate", "Credit", "Reference") },
            { "Cashbook.BankRec", new Source { RecordType = typeof(DOFinBankStatementTran), Columns = new[] { "TransactionDate", "Reference", "Payee", "Debit", "Credit" }, Selecting = BankRecParameter } }
        };

        private static readonly Dictionary<ReportType, Source> ByType = new Dictionary<ReportType, Source>();

        static ReportRecords()
        {
            Add(ByCustomerFields(Of<DOCustomer>("CustomerCode", "CustomerDisplayName", "CurrentBalance")), ReportType.CustomerStandard, ReportType.CustomerStatementRecord,
                ReportType.CustomerCreditManagement, ReportType.CustomerFinanceChargeReport, ReportType.CustomerLabel, ReportType.Customer);
            Add(ByCustomerFields(Labelled<DOCustomer>(c => c.LabelQuantity, "CustomerCode", "CustomerDisplayName", "LabelQuantity")), ReportType.CustomerLabels, ReportType.AddressLabels);
            Add(Of<DOCustomerInvoice>("InvoiceNumber", "CustomerID", "TransactionDate", "Total"), ReportType.CustomerSalesAnalysis, ReportType.Sale,
                ReportType.CustomerTaxInvoice, ReportType.SalesPurchaseReport);
            Add(Of<DOCustomerAudit>("AuditNum", "CustomerID", "TransactionDate", "Debit", "Credit", "Reference"), ReportType.CustomerAudit);
            Add(Of<DOCustomerOpen>("AuditNumber", "CustomerID", "TransactionDate", "Credit", "Reference"), ReportType.CustomerPaymentReceipt);
            Add(Of<DOStaffMember>("StaffCode", "StartDate", "IsActive"), ReportType.StaffGeneral);
            Add(Of<DOFixedAsset>("AssetCode", "Description", "PurchaseDate", "PurchaseValue"), ReportType.Asset, ReportType.FixedAssetReconcile,
                ReportType.FAAMNExportJournals, ReportType.AssetLabel, ReportType.FixedAssetLabel);
            Add(Labelled<DOFixedAsset>(a => a.LabelQuantity, "AssetCode", "Description", "LabelQuantity"), ReportType.FixedAssetLabels);
            Add(Of<DOProduct>("ProductCode", "Description"), ReportType.ProductStandard, ReportType.ProductStocktake, ReportType.ProductLabel);
            Add(Labelled<DOProduct>(p => p.LabelQuantity, "ProductCode", "Description", "LabelQuantity"), ReportType.ProductLabels, ReportType.InventoryLabels);
            Add(Of<DOProductAudit>("AuditNumber", "ProductID", "ProductLocationID", "TransactionDate"), ReportType.ProductAudit);
            Add(Of<DOFinAccountGL>("AccountCode", "Name"), ReportType.FinancialAdvance, ReportType.FinancialStandard, ReportType.FinancialNormal,
                ReportType.FinancialSimple);
            Add(new Source { RecordType = typeof(DOFinJournalBatch), Columns = new[] { "BatchCode", "Debit", "Credit" }, Fields = { { "EntityCode", "BatchCode" } } }, ReportType.Finanical);
            Add(Of<DOFinJournal>("AuditNum", "JournalDate", "AccountID", "Debit", "Credit"), ReportType.Company);
            Add(Of<DOFinBankStatementTran>("TransactionDate", "Reference", "Payee", "Debit", "Credit"), ReportType.Money, ReportType.MoneyCashBook,
                ReportType.BankRec, ReportType.DailyBankingReport);
            Add(new Source { RecordType = typeof(DOFinDailyBanking), Columns = new[] { "TransactionDate", "AuditNumber", "GLBankAccountID", "Credit" },
                Where = record => ((DOFinDailyBanking)record).IsTagged || ((DOFinDailyBanking)record).IsBanked, Selecting = DailyBankingParameter }, ReportType.CashbookCloseOff);
            Add(Of<DOAuditChange>("CreatedDate", "Entity", "EntityID", "AuditDesc", "OldValue", "NewValue"), ReportType.AdminAudit, ReportType.AuditEventReport);
            Add(Of<DOFinBankStatementImportRule>("DisplayName", "Memo", "OtherParty"), ReportType.FinancialMyob2Import);
            Add(Of<DOEmail>("EmailID", "RecipientEmail", "DocAuditNumber", "CreatedDate", "SentDate"), ReportType.CueReport);
        }

        private static void Add(Source source, params ReportType[] types)
        {
            foreach (ReportType type in types)
                ByType[type] = source;
        }

        /// <summary>
        /// A line per record the report is about that its parameters select (a parameter named after a field, or the field its report names for it, selects on it;
        /// Quantity is the number of labels), in the order of the field SortBy names, showing the fields the layout names (an edited layout) or else
        /// the report's own. Null when the report reads no records of the store.
        /// </summary>
        public static List<string> Lines(InfusionStore store, DOReport report, string layout)
        {
            Source source;
            if (!ByFileName.TryGetValue(report.FileName ?? string.Empty, out source) && !ByType.TryGetValue(report.ReportType, out source))
                return null;
            var table = (IEnumerable)typeof(InfusionStore).GetMethod("Table", Type.EmptyTypes).MakeGenericMethod(source.RecordType).Invoke(store, null);
            var parameters = (report.Parameters ?? new List<DOReportParameter>()).Where(p => p.Code != "Quantity").Select(p => Selecting(store, source, p)).ToList();
            string[] columns = Columns(source, layout);
            var records = table.Cast<object>().Where(record => source.Where(record) && ReportParameterFilter.Selects(record, parameters));
            DOReportParameter sortBy = parameters.FirstOrDefault(p => p.Code == "SortBy");
            string sortField = sortBy == null ? null : Convert.ToString(sortBy.Value, CultureInfo.InvariantCulture);
            PropertyInfo order = string.IsNullOrEmpty(sortField) ? null : source.RecordType.GetProperty(source.Fields.ContainsKey(sortField) ? source.Fields[sortField] : sortField);
            return (order == null ? records : ReportParameterFilter.InOrderOf(records, order))
                .Select(record => string.Join("\t", columns.Select(column => Text(source.Computed.ContainsKey(column) ? source.Computed[column](store, record)
                    : source.RecordType.GetProperty(column).GetValue(record, null)))))
                .ToList();
        }

        /// <summary>The parameter as the record's field takes it.</summary>
        private static DOReportParameter Selecting(InfusionStore store, Source source, DOReportParameter given)
        {
            string field;
            if (source.Selecting != null)
                return source.Selecting(store, given);
            if (!source.Fields.TryGetValue(given.Code ?? string.Empty, out field))
                return given;
            object value = Convert.ToString(given.Value, CultureInfo.InvariantCulture) == "0" ? null : given.Value;
            return new DOReportParameter { Code = field, Value = value, RangeValueFrom = Open(given.RangeValueFrom), RangeValueTo = Open(given.RangeValueTo) };
        }

        /// <summary>A range bound as the field takes it: 0 (the screens' new lookup) leaves the range open.</summary>
        private static string Open(string bound)
        {
            return bound == "0" ? null : bound;
        }

        /// <summary>
        /// The bank reconciliation page's bank account ("code : name", as the screen names it), its start and end dates, and its
        /// closed date: none (the screen's preview) selects the lines not closed off, a first print's or reprint's the lines closed off on that day.
        /// </summary>
        private static DOReportParameter BankRecParameter(InfusionStore store, DOReportParameter given)
        {
            if (given.Code == "ClosedDate")
                return new DOReportParameter { Code = "ClosedDate", Value = given.DateTimeValue == default(DateTime) ? (object)DBNull.Value : given.DateTimeValue };
            string value = Convert.ToString(given.Value, CultureInfo.InvariantCulture);
            if (string.IsNullOrEmpty(value))
                return given;
            switch (given.Code)
            {
                case "BankAccount":
                    DOFinAccountGL account = store.Table<DOFinAccountGL>().FirstOrDefault(a => string.Format("{0} : {1}", a.AccountCode, a.Name) == value);
                    return new DOReportParameter { Code = "GLBankAccountID", Value = account == null ? -1 : account.AccountID };
                case "StartDate":
                    return new DOReportParameter { Code = "TransactionDate", RangeValueFrom = value };
                case "EndDate":
                    return new DOReportParameter { Code = "TransactionDate", RangeValueTo = value };
            }
            return given;
        }

        /// <summary>The daily banking page's bank account, and its preview date: the rows dated before it (its rows are those
        /// banked or tagged to bank).</summary>
        private static DOReportParameter DailyBankingParameter(InfusionStore store, DOReportParameter given)
        {
            if (given.Code == "BankAccountID")
                return new DOReportParameter { Code = "GLBankAccountID", Value = given.Value };
            if (given.Code != "PreviewDate" || string.IsNullOrEmpty(Convert.ToString(given.Value, CultureInfo.InvariantCulture)))
                return given;
            return new DOReportParameter { Code = "TransactionDate", RangeValueTo = Convert.ToDateTime(given.Value, CultureInfo.InvariantCulture).AddTicks(-1).ToString("o") };
        }

        /// <summary>The fields an edited layout names (any word of it that is a field of the record), else the report's own.</summary>
        private static string[] Columns(Source source, string layout)
        {
            string[] named = Regex.Matches(layout ?? string.Empty, "[A-Za-z_][A-Za-z0-9_]*").Cast<Match>().Select(m => m.Value)
                .Where(word => source.RecordType.GetProperty(word, BindingFlags.Public | BindingFlags.Instance) != null).Distinct().ToArray();
            return named.Length > 0 ? named : source.Columns;
        }

        private static string Text(object value)
        {
            if (value is DateTime)
                return ((DateTime)value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (value is double || value is decimal)
                return string.Format(CultureInfo.InvariantCulture, "{0:0.00}", value);
            if (value is DOLabelQuantity)
                return ((DOLabelQuantity)value).Quantity.ToString(CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
