/*
 * Previews or prints fixed-asset labels for one asset. Labels is filled lazily from the client's
 * FixedAssetLabel reports. ReportParameterVM is built lazily from the first of those reports: its
 * parameter sets and file name. Both commands follow the same path: Validate asks for confirmation
 * when the quantity is large, SetupParameters writes the asset code and the quantity into the
 * report parameters, and then the report view model's preview or print command runs before the
 * popup closes. LabelQuantity, IsValid, CloseActivePopUpCommand and _labelsEventArgs come from
 * LabelQuickPrintViewModelBase.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects;
using Infusion.DataObjects.FixedAsset;
using Infusion.DataObjects.Helpers;
using Infusion.DataObjects.Reporting;
using Infusion.ViewModels.Bases;
using Infusion.ViewModels.Helpers;

namespace Infusion.ViewModels
{
    public class AssetLabelQuickPrintViewModel : LabelQuickPrintViewModelBase
    {
        #region Private Fields

        private ObservableCollection<DOReport> _labels;
        private ReportParameterViewModel _reportParameterVM;
        private DOFixedAssetResult _currentAsset;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _currentAssetEventArgs =
               ObservableHelper.CreateArgs<AssetLabelQuickPrintViewModel>(
               x => x.CurrentAsset);

        #endregion

        #region Constructor

        /// <summary>
        /// Being private, this constructor forces outside callers to supply an asset.
        /// </summary>
        private AssetLabelQuickPrintViewModel(){}

        public AssetLabelQuickPrintViewModel(DOFixedAssetResult asset)
            : base()
        {
            DisplayName = "Quick Print Asset Labels";
            // The asset is not checked here; it is first dereferenced in SetupParameters when a
            // command runs.
            CurrentAsset = asset;
            PrintLabelCommand = new SimpleCommand<Object, Object>(
                x => CanExecutePrintLabelCommand,
                x => ExecutePrintLabelCommand());

            PreviewLabelCommand = new SimpleCommand<object, object>(
                x => CanExecutePreviewLabelCommand,
                x => ExecutePreviewLabelCommand());
        }



        #endregion

        #region Commands

        #region PreviewLabelCommand

        bool CanExecutePreviewLabelCommand
        {
            get
            {
                // Enabling depends only on the base class's IsValid; the large-quantity
                // confirmation happens later, in Validate, at execution time.
                return IsValid;
            }
        }

        public SimpleCommand<object, object> PreviewLabelCommand { get; private set; }

        void ExecutePreviewLabelCommand()
        {
            try
            {
                // When Validate returns false, nothing is previewed and the popup stays open.
                if (Validate())
                {
                    SetupParameters();
                    ReportParameterVM.PreviewReportCommand.Execute(true);
                    // The popup closes only after the report command returns; if an exception is
                    // thrown earlier, it stays open and the error message is shown.
                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));

                _messageBoxService.ShowError(exc.Message);
                CurrentClientHelper.ClientAudit.LogException(exc, CommonUtilities.EventCategory.General);
            }

        }
        #endregion

        #region PrintLabelCommand

        bool CanExecutePrintLabelCommand
        {
            get
            {
                return IsValid;
            }
        }

        public SimpleCommand<object, object> PrintLabelCommand { get; private set; }

        void ExecutePrintLabelCommand()
        {
            try
            {
                if (Validate())
                {
                    SetupParameters();
                    ReportParameterVM.PrintCommand.Execute(true);
                    CloseActivePopUpCommand.Execute(true);
                }
            }
            catch (Exception exc)
            {
                ExceptionHelper.CheckExceptionType(exc, typeof(GlobalException));

                _messageBoxService.ShowError(exc.Message);
                CurrentClientHelper.ClientAudit.LogException(exc, CommonUtilities.EventCategory.General);
            }
        }

        #endregion

        #endregion

        #region Properties

        public override ObservableCollection<DOReport> Labels
        {
            get
            {
                if (_labels == null)
                {
                    // Assigned through the setter so the change notification fires. The client is
                    // queried only while the field is null, so a fetched empty list is cached and
                    // never fetched again.
                    Labels = new ObservableCollection<DOReport>(CurrentClientHelper.ClientCommon.GetReports(ReportType.FixedAssetLabel));
                }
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

        public override ReportParameterViewModel ReportParameterVM
        {
            get
            {
                if (_reportParameterVM == null)
                {
                    // Built on first read from Labels[0], so at least one label report must exist;
                    // with none, the indexer throws ArgumentOutOfRangeException. The field is set
                    // directly, so this first creation raises no change notification.
                    _reportParameterVM = new ReportParameterViewModel();
                    _reportParameterVM.IsLabel = true;
                    _reportParameterVM.ParameterSets = new ObservableCollectionWrapper<DOParameterSet>(Labels[0].ParameterSets);
                    _reportParameterVM.SelectedReportFileName = Labels[0].FileName;
                }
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

        public DOFixedAssetResult CurrentAsset
        {
            get
            {
                return _currentAsset;
            }
            set
            {
                if (_currentAsset == value)
                    return;

                _currentAsset = value;
                NotifyPropertyChanged(_currentAssetEventArgs);
            }
        }

        #endregion

        #region Private Methods

        private void SetupParameters()
        {
            // The parameter is found by Code or created, so repeated runs do not add duplicates.
            // For example, a preview followed by a print adds AssetCode and Quantity on the first
            // call; the second call finds both and only overwrites their values.
            var parameter = ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "AssetCode");

            if (parameter == null)
            {
                parameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
                parameter.ReportID = Labels[0].ReportID;
                parameter.ParameterType = ReportParameterType.ReportInput;
                parameter.DataType = ReportDataType.TextValue;
                parameter.Code = "AssetCode";
                ReportParameterVM.Parameters.Add(parameter);
            }
            // Refreshed on every run, so the parameter always carries the current asset's code.
            parameter.Value = CurrentAsset.AssetCode;

            parameter = ReportParameterVM.Parameters.FirstOrDefault(x => x.Code == "Quantity");

            if (parameter == null)
            {
                parameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
                parameter.ReportID = Labels[0].ReportID;
                parameter.ParameterType = ReportParameterType.ReportInput;
                parameter.DataType = ReportDataType.NumericValue;
                parameter.Code = "Quantity";
                ReportParameterVM.Parameters.Add(parameter);
            }
            // Stored with the numeric data type set above, unlike the text-typed asset code.
            parameter.Value = LabelQuantity.DataValue;
        }

        private bool Validate()
        {
            var isValid = true;

            // Because of the && short-circuit, the dialog appears only above 25: a quantity of 25
            // passes silently, while 26 prompts. Only a No answer cancels the run.
            if (LabelQuantity.DataValue > 25
                && _messageBoxService.ShowYesNo(string.Format("Are you sure you want to print {0} labels?",
                                                                    LabelQuantity.DataValue), CustomDialogIcons.Question) == CustomDialogResults.No)
            {
                isValid = false;
            }

            return isValid;
        }
        #endregion
    }
}
