/*
 * Lets a screen edit which of six document layouts a customer uses: invoice, quote, packing slip,
 * and the invoice, quote and statement email layouts. Each layout has a list of choices, built on
 * first read from the client's cached internal lookups, and a selected entry. Assigning
 * CurrentCustomer maps each of the customer's stored enum values onto the matching list entry.
 * Picking an entry afterwards writes its Member, cast to that layout's enum, straight back into
 * the customer object, so the customer is edited in place. A customer must be assigned before any
 * non-null selection is made.
 */
using System.Linq;
using System.Collections.ObjectModel;
using Infusion.DataObjects.Customers;
using Infusion.BFProxy;
using Infusion.DataObjects;
using Infusion.CommonUtilities;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Every list and selection pair follows the same pattern. Adding a layout means adding a
    /// backing list, a selection whose setter writes the customer, their static event args, and a
    /// line in ConvertDataModelToViewModel.
    /// </summary>
    public class CustomerLayoutSetupViewModel : InfViewModelBase
    {
          #region Constructor
        public CustomerLayoutSetupViewModel()
        {

        }
        #endregion
          #region Data

        /// <summary>
        /// Holds the customer whose layout fields the selection setters overwrite. It is the same
        /// object the caller passed in, so edits made here show up wherever that object is shared.
        /// </summary>
        DOCustomer _currentCustomer = null;
        public DOCustomer CurrentCustomer
        {
            set
            {
                // Reassigning the same customer returns here. Its selections are not re-read from
                // the object and no notification is raised.
                if (_currentCustomer == value)
                    return;

                _currentCustomer = value;

                // Assigning null skips the mapping, so the six selections keep pointing at the
                // entries chosen for the previous customer.
                if (_currentCustomer != null)
                {
                    ConvertDataModelToViewModel();
                }
                // The notification comes after the mapping, so listeners see CurrentCustomer
                // change only once the selections already reflect it.
                NotifyPropertyChanged(_currentCustomerEventArgs);
            }
            get
            {
                return _currentCustomer;
            }

        }

        /// <summary>
        /// Built once and shared by all instances. Every CurrentCustomer change passes this same
        /// object to NotifyPropertyChanged.
        /// </summary>
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentCustomerEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.CurrentCustomer);

        
                ObservableCollection<DOLookupInternal> _invoiceLayoutType = null;
        public ObservableCollection<DOLookupInternal> InvoiceLayoutType
        {
            get
            {
                // The first read builds the list from the cached invoice layout lookups. Assigning
                // null later makes the next read rebuild it.
                if (_invoiceLayoutType == null)
                {
                    // Unlike the other five lists, this one is stored through the property setter,
                    // so the first read also raises a change notification for InvoiceLayoutType.
                    // The ObservableCollection constructor copies the cached entries, so adding or
                    // removing items here leaves the cache unchanged.
                    InvoiceLayoutType = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerInvoiceLayout));

                }

                return _invoiceLayoutType;
            }

            set
            {
                // Only replacing the list with a different instance notifies here. Editing items
                // inside the current collection raises that collection's own events instead.
                if (_invoiceLayoutType == value)
                    return;

                _invoiceLayoutType = value;

                NotifyPropertyChanged(_invoiceLayoutTypeEventArgs);

            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _invoiceLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.InvoiceLayoutType);

        DOLookupInternal _selectedInvoiceLayoutType = null;
        /// <summary>
        /// Holds the chosen invoice layout entry. It is null when nothing is chosen or when the
        /// customer's stored value had no matching entry.
        /// </summary>
        public DOLookupInternal SelectedInvoiceLayoutType
        {
            set
            {
                // An unchanged selection neither writes the customer nor notifies.
                if (_selectedInvoiceLayoutType == value)
                    return;

                _selectedInvoiceLayoutType = value;

                // Setting null clears the selection but leaves the customer's stored layout as it
                // was.
                if (_selectedInvoiceLayoutType != null)
                {
                    // This dereferences CurrentCustomer, so a non-null selection made before a
                    // customer is assigned throws NullReferenceException. The enum cast accepts
                    // any int, even one that names no CustomerInvoiceLayoutTypes member.
                    CurrentCustomer.InvoiceLayoutEnum = (CustomerInvoiceLayoutTypes)_selectedInvoiceLayoutType.Member;
                }

                NotifyPropertyChanged(_selectedInvoiceLayoutTypeEventArgs);
            }
            get
            {
                return _selectedInvoiceLayoutType;
            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedInvoiceLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.SelectedInvoiceLayoutType);


        ObservableCollection<DOLookupInternal> _quoteLayoutType = null;
        public ObservableCollection<DOLookupInternal> QuoteLayoutType
        {
            get
            {
                // Same lazy pattern, over the quote layout lookups. It is stored in the field
                // directly, so the first read raises no notification.
                if (_quoteLayoutType == null)
                {
                    _quoteLayoutType = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerQuoteLayout));

                }

                return _quoteLayoutType;
            }

            set
            {
                if (_quoteLayoutType == value)
                    return;

                _quoteLayoutType = value;

                NotifyPropertyChanged(_quoteLayoutTypeEventArgs);

            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _quoteLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.QuoteLayoutType);

        /// <summary>
        /// Holds the chosen quote layout entry, or null when none is chosen or no entry matched the
        /// customer.
        /// </summary>
        DOLookupInternal _selectedQuoteLayoutType = null;
        public DOLookupInternal SelectedQuoteLayoutType
        {
            set
            {
                if (_selectedQuoteLayoutType == value)
                    return;

                _selectedQuoteLayoutType = value;

                // As with the invoice layout, null leaves CurrentCustomer.QuoteLayoutEnum
                // untouched, and any other entry overwrites it immediately.
                if (_selectedQuoteLayoutType != null)
                {
                    CurrentCustomer.QuoteLayoutEnum = (CustomerQuoteLayoutTypes)_selectedQuoteLayoutType.Member;
                }

                NotifyPropertyChanged(_selectedQuoteLayoutTypeEventArgs);
            }
            get
            {
                return _selectedQuoteLayoutType;
            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedQuoteLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.SelectedQuoteLayoutType);


        ObservableCollection<DOLookupInternal> _packingSlipLayoutType = null;
        public ObservableCollection<DOLookupInternal> PackingSlipLayoutType
        {
            get
            {
                // Built on first read from the packing slip layout lookups, without raising a
                // notification.
                if (_packingSlipLayoutType == null)
                {
                    _packingSlipLayoutType = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerPackingSlipLayout));

                }

                return _packingSlipLayoutType;
            }

            set
            {
                if (_packingSlipLayoutType == value)
                    return;

                _packingSlipLayoutType = value;

                NotifyPropertyChanged(_packingSlipLayoutTypeEventArgs);

            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _packingSlipLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.PackingSlipLayoutType);

        DOLookupInternal _selectedPackingSlipLayoutType = null;
        public DOLookupInternal SelectedPackingSlipLayoutType
        {
            set
            {
                if (_selectedPackingSlipLayoutType == value)
                    return;

                _selectedPackingSlipLayoutType = value;

                // Null clears only the selection. A non-null entry requires CurrentCustomer to be
                // set.
                if (_selectedPackingSlipLayoutType != null)
                {
                    CurrentCustomer.PackingSlipLayoutEnum = (CustomerPackingSlipLayoutTypes)_selectedPackingSlipLayoutType.Member;
                }

                NotifyPropertyChanged(_selectedPackingSlipLayoutTypeEventArgs);
            }
            get
            {
                return _selectedPackingSlipLayoutType;
            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedPackingSlipLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.SelectedPackingSlipLayoutType);


        ObservableCollection<DOLookupInternal> _invoicesEmailLayoutType = null;
        public ObservableCollection<DOLookupInternal> InvoicesEmailLayoutType
        {
            get
            {
                // Built on first read from the invoice email layout lookups.
                if (_invoicesEmailLayoutType == null)
                {
                    _invoicesEmailLayoutType = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerInvoiceEmailLayout));

                }

                return _invoicesEmailLayoutType;
            }

            set
            {
                if (_invoicesEmailLayoutType == value)
                    return;

                _invoicesEmailLayoutType = value;

                NotifyPropertyChanged(_invoicesEmailLayoutTypeTypeEventArgs);

            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _invoicesEmailLayoutTypeTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.InvoicesEmailLayoutType);

        DOLookupInternal _selectedInvoicesEmailLayoutType = null;
        public DOLookupInternal SelectedInvoicesEmailLayoutType
        {
            set
            {
                if (_selectedInvoicesEmailLayoutType == value)
                    return;

                _selectedInvoicesEmailLayoutType = value;

                // The null check and write-back here follow the invoice layout rules above.
                if (_selectedInvoicesEmailLayoutType != null)
                {
                    CurrentCustomer.InvoicesEmailLayoutEnum = (CustomerInvoiceEmailLayoutTypes)_selectedInvoicesEmailLayoutType.Member;
                }

                NotifyPropertyChanged(_selectedInvoicesEmailLayoutTypeEventArgs);
            }
            get
            {
                return _selectedInvoicesEmailLayoutType;
            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedInvoicesEmailLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.SelectedInvoicesEmailLayoutType);

        ObservableCollection<DOLookupInternal> _quotesEmailLayoutType = null;
        public ObservableCollection<DOLookupInternal> QuotesEmailLayoutType
        {
            get
            {
                // Built on first read from the quote email layout lookups.
                if (_quotesEmailLayoutType == null)
                {
                    _quotesEmailLayoutType = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerQuoteEmailLayout));

                }

                return _quotesEmailLayoutType;
            }

            set
            {
                if (_quotesEmailLayoutType == value)
                    return;

                _quotesEmailLayoutType = value;

                NotifyPropertyChanged(_quotesEmailLayoutTypeEventArgs);

            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _quotesEmailLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.QuotesEmailLayoutType);

        DOLookupInternal _selectedQuotesEmailLayoutType = null;
        public DOLookupInternal SelectedQuotesEmailLayoutType
        {
            set
            {
                if (_selectedQuotesEmailLayoutType == value)
                    return;

                _selectedQuotesEmailLayoutType = value;

                // A non-null entry overwrites CurrentCustomer.QuotesEmailLayoutEnum at once, and
                // null leaves it unchanged.
                if (_selectedQuotesEmailLayoutType != null)
                {
                    CurrentCustomer.QuotesEmailLayoutEnum = (CustomerQuoteEmailLayoutTypes)_selectedQuotesEmailLayoutType.Member;
                }

                NotifyPropertyChanged(_selectedQuotesEmailLayoutTypeEventArgs);
            }
            get
            {
                return _selectedQuotesEmailLayoutType;
            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedQuotesEmailLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.SelectedQuotesEmailLayoutType);


        ObservableCollection<DOLookupInternal> _statementsEmailLayoutType = null;
        public ObservableCollection<DOLookupInternal> StatementsEmailLayoutType
        {
            get
            {
                if (_statementsEmailLayoutType == null)
                {
                    // Built on first read from the statement email layout lookups.
                    _statementsEmailLayoutType = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerStatementEmailLayout));

                }

                return _statementsEmailLayoutType;
            }

            set
            {
                if (_statementsEmailLayoutType == value)
                    return;

                _statementsEmailLayoutType = value;

                NotifyPropertyChanged(_statementsEmailLayoutTypeEventArgs);

            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _statementsEmailLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.StatementsEmailLayoutType);

        DOLookupInternal _selectedStatementsEmailLayoutType = null;
        public DOLookupInternal SelectedStatementsEmailLayoutType
        {
            set
            {
                if (_selectedStatementsEmailLayoutType == value)
                    return;

                _selectedStatementsEmailLayoutType = value;

                // This is the last of the six write-backs. The same null and unchanged-value rules
                // apply.
                if (_selectedStatementsEmailLayoutType != null)
                {
                    CurrentCustomer.StatementsEmailLayoutEnum = (CustomerStatementEmailLayoutTypes)_selectedStatementsEmailLayoutType.Member;
                }

                // Raised with _selectedStatementsEmailLayoutTypeLayoutTypeEventArgs, which are
                // built for SelectedStatementsEmailLayoutType.
                NotifyPropertyChanged(_selectedStatementsEmailLayoutTypeLayoutTypeEventArgs);
            }
            get
            {
                return _selectedStatementsEmailLayoutType;
            }

        }

        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedStatementsEmailLayoutTypeLayoutTypeEventArgs = Infusion.DataObjects.Helpers.InfObservableHelper.CreateArgs<CustomerLayoutSetupViewModel>(x => x.SelectedStatementsEmailLayoutType);


        #endregion

        /// <summary>
        /// Maps the customer's six stored layout enums onto entries of the six lists. It reads
        /// _currentCustomer directly and is called only from the CurrentCustomer setter after a
        /// non-null check, so the customer is not null here. Reading each list property also
        /// triggers that list's lazy load.
        /// </summary>
        private void ConvertDataModelToViewModel()
        {
            
            // Each lookup compares an entry's Member with the enum cast to int. For example, an
            // InvoiceLayoutEnum of 2 selects the entry whose Member is 2, and that setter then
            // writes (CustomerInvoiceLayoutTypes)2 back, leaving the customer unchanged. No match
            // gives null, which clears the selection without touching the customer. Two entries
            // with the same Member make SingleOrDefault throw InvalidOperationException.
            SelectedInvoiceLayoutType = InvoiceLayoutType.SingleOrDefault(x => x.Member == (int)_currentCustomer.InvoiceLayoutEnum);

            // These assignments go through the property setters rather than the fields, so one
            // notification is raised for each selection that actually changes.
            SelectedQuoteLayoutType = QuoteLayoutType.SingleOrDefault(x => x.Member == (int)_currentCustomer.QuoteLayoutEnum);

            SelectedPackingSlipLayoutType = PackingSlipLayoutType.SingleOrDefault(x => x.Member == (int)_currentCustomer.PackingSlipLayoutEnum);

            // Within this class, each of the six assignments reads and writes only its own list,
            // selection and customer property.
            SelectedInvoicesEmailLayoutType = InvoicesEmailLayoutType.SingleOrDefault(x => x.Member == (int)_currentCustomer.InvoicesEmailLayoutEnum);

            SelectedQuotesEmailLayoutType = QuotesEmailLayoutType.SingleOrDefault(x => x.Member == (int)_currentCustomer.QuotesEmailLayoutEnum);
        
            // If the statement email enum has no matching entry, the selection becomes null, even
            // when the previous customer had one selected.
            SelectedStatementsEmailLayoutType = StatementsEmailLayoutType.SingleOrDefault(x => x.Member == (int)_currentCustomer.StatementsEmailLayoutEnum);
            
        }
    }
}
