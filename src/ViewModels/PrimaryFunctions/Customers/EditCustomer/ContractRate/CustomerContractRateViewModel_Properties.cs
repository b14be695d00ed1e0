/*
 * Backing state for the contract-rate view model: the customer ID, the rate list, the selected
 * rate and two lists of choices. The collection getters load lazily, filling their field on first
 * read. Rates and rate types come from the client; percentage types are two fixed entries. Each
 * setter returns early when the new value equals the old one under ==; otherwise it raises a
 * change event using a static PropertyChangedEventArgs. The commands clear ContractRates by
 * setting it to null, and the next read loads it again for _customerID.
 */
using System.Collections.ObjectModel;
using Infusion.DataObjects;
using Infusion.DataObjects.Customers;
using Infusion.DataObjects.Helpers;
using Infusion.CommonUtilities;
using Infusion.BFClient;
using System.ComponentModel;

namespace Infusion.ViewModels
{
    public partial class CustomerContractRateViewModel
    {
        #region Declarations
        /// <summary>
        /// Set by the constructor and passed to the client whenever the ContractRates getter loads.
        /// </summary>
        private int _customerID;
        #endregion Declarations

        #region ContractRates Model Property

        private ObservableCollection<DOCustomerContractRate> _contractRates;
        /// <summary>
        /// Built once for the class from the property expression and reused on every notification
        /// for ContractRates.
        /// </summary>
        public static readonly PropertyChangedEventArgs _contractRatesEventArgs = InfObservableHelper.CreateArgs<CustomerContractRateViewModel>(x => x.ContractRates);

        public ObservableCollection<DOCustomerContractRate> ContractRates
        {
            get
            {
                // A null field means the list has not been loaded yet or was cleared by a command.
                // The getter fills the field directly, so loading raises no change event of its
                // own.
                if (_contractRates == null)
                {
                    _contractRates = new ObservableCollection<DOCustomerContractRate>(CurrentClientHelper.ClientCustomers.GetCustomerContractRates(_customerID));
                }
                return _contractRates;
            }
            set
            {
                if (_contractRates == value)
                    return;

                _contractRates = value;
                NotifyPropertyChanged(_contractRatesEventArgs);
            }
        }

        #endregion ContractRates Model Property

        #region SelectedContractRate Model Property

        private DOCustomerContractRate _selectedContractRate;
        public static readonly PropertyChangedEventArgs _selectedContractRateEventArgs = InfObservableHelper.CreateArgs<CustomerContractRateViewModel>(x => x.SelectedContractRate);

        public DOCustomerContractRate SelectedContractRate
        {
            get { return _selectedContractRate; }
            set
            {
                // Assigning a value equal to the current one under == raises no event.
                if (_selectedContractRate == value)
                    return;

                _selectedContractRate = value;
                NotifyPropertyChanged(_selectedContractRateEventArgs);
            }
        }

        #endregion SelectedContractRate Model Property

        #region ContractRateTypes Model Property

        private ObservableCollection<DOLookupInternal> _contractRateTypes;
        public static readonly PropertyChangedEventArgs _contractRateTypesEventArgs = InfObservableHelper.CreateArgs<CustomerContractRateViewModel>(x => x.ContractRateTypes);

        public ObservableCollection<DOLookupInternal> ContractRateTypes
        {
            get
            {
                if (_contractRateTypes == null)
                {
                    // Rate types come from the cached lookup call for CustomerContractRateType.
                    _contractRateTypes = new ObservableCollection<DOLookupInternal>(CurrentClientHelper.ClientLookup.GetLookupInternalsCached(LookupInternal.CustomerContractRateType));
                }
                return _contractRateTypes;
            }
            set
            {
                if (_contractRateTypes == value)
                    return;

                _contractRateTypes = value;
                NotifyPropertyChanged(_contractRateTypesEventArgs);
            }
        }

        #endregion ContractRateTypes Model Property

        #region PercentageTypes Model Property

        private ObservableCollection<DOLookupInternal> _percentageTypes;
        public static readonly PropertyChangedEventArgs _percentageTypesEventArgs = InfObservableHelper.CreateArgs<CustomerContractRateViewModel>(x => x.PercentageTypes);

        public ObservableCollection<DOLookupInternal> PercentageTypes
        {
            get
            {
                if (_percentageTypes == null)
                {
                    // A fixed list of two entries built locally with no client call. Member 1000
                    // is the fixed percentage above cost, and Member 2000 is the discount off the
                    // selling price.
                    _percentageTypes = new ObservableCollection<DOLookupInternal>();
                    _percentageTypes.Add(new DOLookupInternal()
                    {
                        Description = "Fixed % Above Cost",
                        Member = 1000
                    });
                    _percentageTypes.Add(new DOLookupInternal()
                    {
                        Description = "Discount % off Selling Price",
                        Member = 2000
                    });

                }
                return _percentageTypes;
            }
            set
            {
                if (_percentageTypes == value)
                    return;

                _percentageTypes = value;
                NotifyPropertyChanged(_percentageTypesEventArgs);
            }
        }

        #endregion PercentageTypes Model Property
    }
}
