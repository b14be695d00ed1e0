/*
 * Base for label quick-print view models. It holds the available label reports, a report parameter
 * view model and a validated label quantity. The quantity wrapper carries one rule, shared by all
 * instances, that rejects values of zero or below. IsValid combines the base validation with the
 * data wrappers collected from the instance at construction.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cinch;
using Infusion.DataObjects;
using Infusion.DataObjects.Reporting;
using System.ComponentModel;

namespace Infusion.ViewModels.Bases
{
    public abstract class LabelQuickPrintViewModelBase : InfValidatingViewModelBase
    {
        private IEnumerable<DataWrapperBase> _cachedListOfDataWrappers;
        private static SimpleRule _quantityRule;

        private ObservableCollection<DOReport> _labels;

        public static readonly PropertyChangedEventArgs _labelsEventArgs = ObservableHelper.CreateArgs<LabelQuickPrintViewModelBase>(x => x.Labels);
        public virtual ObservableCollection<DOReport> Labels
        {
            get
            {
                return _labels;
            }
            set
            {
                if (_labels == value)
                    return;
                _labels = value;
                NotifyPropertyChanged(_labelsEventArgs);
            }
        }

        private ReportParameterViewModel _reportParameterVM;
        public static readonly PropertyChangedEventArgs _reportParameterVMEventArgs = ObservableHelper.CreateArgs<LabelQuickPrintViewModelBase>(x => x.ReportParameterVM);
        public virtual ReportParameterViewModel ReportParameterVM
        {
            get
            {
                return _reportParameterVM;
            }
            set
            {
                if (_reportParameterVM == value)
                    return;
                _reportParameterVM = value;
                NotifyPropertyChanged(_reportParameterVMEventArgs);
            }
        }

        private static readonly PropertyChangedEventArgs _labelQuantityChangeArgs = ObservableHelper.CreateArgs<LabelQuickPrintViewModelBase>(x => x.LabelQuantity);
        private DataWrapper<double> _labelQuantity;

        public DataWrapper<double> LabelQuantity
        {
            get
            {
                return _labelQuantity;
            }
            private set
            {
                if (_labelQuantity == value)
                    return;
                _labelQuantity = value;
                NotifyPropertyChanged(_labelQuantityChangeArgs);
            }
        }

        public LabelQuickPrintViewModelBase()
            : base()
        {
            // The wrapper is created and given its rule before the wrapper properties are
            // collected, so the cached list includes it; the static constructor has already built
            // _quantityRule by then.
            LabelQuantity = new DataWrapper<double>(this, _labelQuantityChangeArgs);


            LabelQuantity.AddRule(_quantityRule);

            _cachedListOfDataWrappers = DataWrapperHelper.GetWrapperProperties(this);

            this.DisplayName = "Quick Print Labels";

            // Set last so the quantity starts at 1.0, which passes the rule.
            LabelQuantity.DataValue = 1.0;
        }


        public virtual bool IsValid
        {
            get
            {
                // The wrapper list was cached once in the constructor, so each check reuses it
                // rather than collecting the properties again.
                return base.IsValid && DataWrapperHelper.AllValid(_cachedListOfDataWrappers);
            }
        }

        static LabelQuickPrintViewModelBase()
        {
            // The delegate returns true when the rule is broken: a DataValue of 0 or -2 fails with
            // the message, while 1.0 or 0.5 passes.
            _quantityRule = new SimpleRule("DataValue",
                "Quantity must be greater than zero.",
                                 (domainObject) => { var item = (DataWrapper<double>)domainObject; return item.DataValue <= 0; });

        }
    }
}
