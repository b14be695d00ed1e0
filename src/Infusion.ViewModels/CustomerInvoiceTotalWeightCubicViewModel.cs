/*
 * Shows a weight total and a cubic-size total as text for display. Both totals are kept as
 * doubles, and the two text properties build their value from those doubles each time they are
 * read, formatted to two decimals with a unit suffix. The setters of the text properties store a
 * string and raise a notification, but the getters never return that stored string. A change to a
 * numeric total raises a notification only for that numeric property, not for its text form.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects;
using Cinch;

namespace Infusion.ViewModels
{
    public class CustomerInvoiceTotalWeightCubicViewModel : InfViewModelBase
    {
        #region Data

        private String _weight;

        public static readonly PropertyChangedEventArgs _weightEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceTotalWeightCubicViewModel>(x => x.Weight);


        private String _cubicSize;

        public static readonly PropertyChangedEventArgs _cubicSizeEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceTotalWeightCubicViewModel>(x => x.CubicSize);

        private double _numericalTotalWeight;

        public static readonly PropertyChangedEventArgs _numericalTotalWeightEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceTotalWeightCubicViewModel>(x => x.NumericalTotalWeight);

        private double _numericalTotalCubicSize;

        public static readonly PropertyChangedEventArgs _numericalTotalCubicSizeEventArgs = InfObservableHelper.CreateArgs<CustomerInvoiceTotalWeightCubicViewModel>(x => x.NumericalTotalCubicSize);

        #endregion

        #region 1. CEG

        /// <summary>
        /// Initializes a new instance of the <see cref="CustomerInvoiceTotalWeightCubicViewModel"/> class.
        /// </summary>
        public CustomerInvoiceTotalWeightCubicViewModel()
        {
        }

        #endregion

        #region 2. Properties

        public String Weight
        {
            set
            {
                if (_weight == value)
                    return;

                _weight = value;

                // Update bindings, no broadcast
                base.NotifyPropertyChanged(_weightEventArgs);
            }
            // Built from NumericalTotalWeight on every read: 12.5 gives "12.50 Kg" and 3.456 gives
            // "3.46 Kg". The decimal separator comes from the current culture.
            get
            {
                String sf = NumericalTotalWeight.ToString("0.00") + " Kg";
                return sf;
            }
        }

        public String CubicSize
        {
            set
            {
                if (_cubicSize == value)
                    return;

                _cubicSize = value;

                // Updatet bindings, no broadcast
                base.NotifyPropertyChanged(_cubicSizeEventArgs);
            }
            // Works the same way for volume: 1.2 gives "1.20 m3" and 0 gives "0.00 m3".
            get
            {
                String sf = NumericalTotalCubicSize.ToString("0.00") + " m3";
                return sf;
            }
        }

        /// <summary>
        /// Its setter notifies only this property. Bound Weight text shows a new total only when a
        /// Weight notification is raised, for example by setting Weight to a different string.
        /// </summary>
        public double NumericalTotalWeight
        {
            get { return _numericalTotalWeight; }
            set
            {
                // An exact double comparison, so even a tiny difference counts as a change and
                // raises the notification.
                if (_numericalTotalWeight == value)
                    return;

                _numericalTotalWeight = value;

                // Update bindings, no broadcast
                base.NotifyPropertyChanged(_numericalTotalWeightEventArgs);
            }
        }

        public double NumericalTotalCubicSize
        {
            get { return _numericalTotalCubicSize; }
            set
            {
                // Same exact comparison as NumericalTotalWeight; its setter also notifies only
                // this property, not CubicSize.
                if (_numericalTotalCubicSize == value)
                    return;

                _numericalTotalCubicSize = value;

                // Update bindings, no broadcast
                base.NotifyPropertyChanged(_numericalTotalCubicSizeEventArgs);
            }
        }

        #endregion
    }
}
