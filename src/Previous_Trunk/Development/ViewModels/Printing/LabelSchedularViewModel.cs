/*
 * Lets the user pick a label report and shows a matching child view model for it. The constructor
 * stores the report type first, and the first read of Labels then fetches the reports of that type
 * through the client helper. A handler on the collection's default view builds a new child view
 * model for each non-null selection and hands it the selected report. GetEntitiesCommand passes
 * through to the load command of whichever child is current.
 */
#region Directives
using System.Windows.Data;
using System.ComponentModel;
using Infusion.ViewModels.Helpers;
using Cinch;
using Infusion.CommonUtilities;
using System;
using Infusion.BusinessUtilities;
using Infusion.DataObjects.Reporting;
using MEFedMVVM.ViewModelLocator;
#endregion

namespace Infusion.ViewModels
{
    [ExportViewModel("LabelSchedularViewModel", true)]
    public class LabelSchedularViewModel : InfViewModelBase
    {

        private ReportType _reportType;
        public static readonly PropertyChangedEventArgs _reportTypeEventArgs = ObservableHelper.CreateArgs<LabelSchedularViewModel>(x => x.ReportType);
        private ObservableCollectionWrapper<DOReport> _labels;
        public static readonly PropertyChangedEventArgs _labelsEventArgs = ObservableHelper.CreateArgs<LabelSchedularViewModel>(x => x.Labels);
        private ViewModelBase _labelVM;
        public static readonly PropertyChangedEventArgs _labelVMEventArgs = ObservableHelper.CreateArgs<LabelSchedularViewModel>(x => x.LabelVM);

        #region Constructor
        /// <summary>
        /// Order matters here: ReportType is set before GetDefaultView reads Labels, because that
        /// first read fetches reports for _reportType. Swapping the steps would load reports for
        /// the enum's default value.
        /// </summary>
        public LabelSchedularViewModel(ReportType type)
        {
            IsFloat = true;
            ReportType = type;

            // Reading Labels here triggers the lazy load. Controls bound to Labels share this
            // default view, so they drive the current-item tracking handled below.
            ICollectionView view = CollectionViewSource.GetDefaultView(Labels);
            view.CurrentChanged += new System.EventHandler(collectionView_CurrentChanged);
            GetEntitiesCommand = new SimpleCommand<object, object>
                (
                x => CanExecuteGetEntitiesCommand,
                x => ExecuteGetEntitiesCommand()
                );
        }
        #endregion


        #region Commands

        private bool CanExecuteGetEntitiesCommand
        {
            get
            {
                return true;
            }
        }
        public SimpleCommand<object, object> GetEntitiesCommand { get; private set; }
        /// <summary>
        /// Does nothing while LabelVM is null or of another type, for example before any report is
        /// selected. Otherwise it passes true to the child's load command.
        /// </summary>
        private void ExecuteGetEntitiesCommand()
        {
            if (LabelVM is FixedAssetLabelViewModel)
                ((FixedAssetLabelViewModel)LabelVM).LoadEntitiesCommand.Execute(true);
            else if (LabelVM is ProductLabelViewModel)
                ((ProductLabelViewModel)LabelVM).LoadEntitiesCommand.Execute(true);
            else if (LabelVM is CustomerLabelViewModel)
                ((CustomerLabelViewModel)LabelVM).LoadEntitiesCommand.Execute(true);
        }
        #endregion

        public ReportType ReportType
        {
            get
            {
                return _reportType;
            }
            set
            {
                if (_reportType == value)
                    return;

                _reportType = value;
                NotifyPropertyChanged(_reportTypeEventArgs);
            }
        }

        public ObservableCollectionWrapper<DOReport> Labels
        {
            get
            {
                // Assigns through the setter, so the first load also raises PropertyChanged. Later
                // reads return the same wrapper, so changing ReportType afterwards does not reload
                // the list.
                if (_labels == null)
                    Labels = new ObservableCollectionWrapper<DOReport>(CurrentClientHelper.ClientCommon.GetReports(_reportType));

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

        public ViewModelBase LabelVM
        {
            get
            {
                return _labelVM;
            }
            set
            {
                if (_labelVM == value)
                    return;

                _labelVM = value;
                NotifyPropertyChanged(_labelVMEventArgs);
            }
        }

        private void collectionView_CurrentChanged(object sender, EventArgs e)
        {
            // The cast assumes the default view for this collection is a ListCollectionView.
            ListCollectionView collectionView = (ListCollectionView)sender;
            // When the selection is cleared or the list emptied, the previous LabelVM stays in
            // place.
            if (collectionView.CurrentItem == null)
                return;

            // Every selection replaces LabelVM with a fresh instance, so any state held by the
            // previous child is dropped.
            switch (((DOReport)collectionView.CurrentItem).ReportType)
            {
                case ReportType.FixedAssetLabels:
                    LabelVM = new FixedAssetLabelViewModel();

                    ((FixedAssetLabelViewModel)LabelVM).SelectedReport = (DOReport)collectionView.CurrentItem;
                    break;
                case ReportType.InventoryLabels:
                    LabelVM = new ProductLabelViewModel();

                    ((ProductLabelViewModel)LabelVM).SelectedReport = (DOReport)collectionView.CurrentItem;
                    break;
                case ReportType.CustomerLabels:
                // Customer and address labels share CustomerLabelViewModel.
                case ReportType.AddressLabels:
                    LabelVM = new CustomerLabelViewModel();
                    ((CustomerLabelViewModel)LabelVM).SelectedReport = (DOReport)collectionView.CurrentItem;
                    break;
                // Any other report type throws, so Labels must hold only the four label types
                // above.
                default:
                    throw new NotImplementedException();
            }

        }
    }
}
