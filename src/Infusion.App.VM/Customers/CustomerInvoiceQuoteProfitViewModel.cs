/*
 * Holds sell and cost totals plus margin and markup figures for binding. GrossProfit is worked out
 * from the two totals, while Margin and Markup keep whatever they are given divided by 100.
 */
using System.Runtime.Serialization;
using System.ComponentModel;
using Infusion.BFProxy;
using Infusion.DataObjects.Helpers;

namespace Infusion.ViewModels
{
    public class CustomerInvoiceQuoteProfitViewModel : InfViewModelBase
    {
        /// <summary>
        /// The constructor sets nothing; every value starts at zero.
        /// </summary>
        public CustomerInvoiceQuoteProfitViewModel()
        {

        }

        #region BindableProperties

        [DataMember]
        public virtual decimal TotalSellPrice
        {
            get 
            {
                return _totalSellPrice; 
            }
            set
            {
                if (_totalSellPrice == value)
                    return;

                _totalSellPrice = value;

                NotifyPropertyChanged(_totalSellPriceEventArgs);
            }
        } private decimal _totalSellPrice = 0;
        public static readonly PropertyChangedEventArgs _totalSellPriceEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceQuoteProfitViewModel>(x => x.TotalSellPrice);

        [DataMember]
        public virtual decimal TotalCostPrice
        {
            get 
            {
                return _totalCostPrice; 
            }
            set
            {
                if (_totalCostPrice == value)
                    return;
                
                _totalCostPrice = value;
                
                NotifyPropertyChanged(_totalCostPriceEventArgs);
            }
        } private decimal _totalCostPrice = 0;
        public static readonly PropertyChangedEventArgs _totalCostPriceEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceQuoteProfitViewModel>(x => x.TotalCostPrice);

        [DataMember]
        public virtual decimal GrossProfit
        {
            get 
            { 
                // Worked out on every read, for example 150 sell minus 100 cost gives 50. A
                // negative result means cost exceeds sell.
                return TotalSellPrice - TotalCostPrice;
            }
            // The stored field is never read back, because the getter always recomputes from the
            // two totals.
            set
            {
                if (_grossProfit == value)
                    return;
                
                _grossProfit = value;
                
                NotifyPropertyChanged(_grossProfitEventArgs);
            }
        } private decimal _grossProfit = 0;
        public static readonly PropertyChangedEventArgs _grossProfitEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceQuoteProfitViewModel>(x => x.GrossProfit);

        [DataMember]
        public virtual decimal Margin
        {
            get { return _margin; }
            set
            {
                if (_margin == value)
                    return;
                
                // Setting 25 stores and returns 0.25. The early-return check compares the incoming
                // value against this already-divided figure, so setting 25 again does not match
                // 0.25; it stores 0.25 again and raises the notification again.
                _margin = value / 100;
                
                NotifyPropertyChanged(_marginEventArgs);
            }
        } private decimal _margin = 0m;
        public static readonly PropertyChangedEventArgs _marginEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceQuoteProfitViewModel>(x => x.Margin);

        [DataMember]
        public virtual decimal Markup
        {
            get { return _markup; }
            set
            {
                if (_markup == value)
                    return;
                
                // Follows the same rule as Margin: the value is divided by 100 before storing, so
                // 40 is read back as 0.40.
                _markup = value / 100;
                
                NotifyPropertyChanged(_markupEventArgs);
            }
        } private decimal _markup = 0;
        public static readonly PropertyChangedEventArgs _markupEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceQuoteProfitViewModel>(x => x.Markup);

        #endregion BindableProperties
    }
}
