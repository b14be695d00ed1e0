/*
 * Provides a quick-print screen for product labels. On construction it loads the product label
 * reports, points a report parameter view model at the first report's parameter sets and file
 * name, and makes sure ProductCode and Quantity parameters exist. The print and preview commands
 * each copy CurrentProduct and LabelQuantity into those parameters, validate them, and then pass
 * control to the parameter view model's own print or preview command. Failures in either path are
 * shown to the user and logged.
 */
#region Using statements

using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;

using Cinch;

using Infusion.ViewModels;
using Infusion.DataObjects;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using Infusion.DataObjects.Reporting;
using Infusion.DataObjects.Products;
using Infusion.ViewModels.Bases;
using Infusion.BFProxy;
using Infusion.ViewModels.Helpers;

#endregion

namespace Infusion.ViewModels
{
    public class LabelQuickPrintProductViewModel : LabelQuickPrintViewModelBase
    {
        #region Fields

        ObservableCollection<DOReport> _labels;
        ReportParameterViewModel _reportParameterVM;
        DOProduct _currentProduct;
        /// <summary>
        /// Built once from the property expression and passed to NotifyPropertyChanged by the
        /// CurrentProduct setter.
        /// </summary>
        public static readonly PropertyChangedEventArgs _currentProductEventArgs = ObservableHelper.CreateArgs<LabelQuickPrintProductViewModel>(x => x.CurrentProduct);
        #endregion

        #region Constructor

        public LabelQuickPrintProductViewModel()
        {
            DisplayName = "Quick Print Product Labels";
            CreateCommands();

            // Labels must hold at least one report, because Labels[0] is read just below and again
            // in SetupParameters; an empty list makes those reads throw.
            Labels = new ObservableCollection<DOReport>(CurrentClientHelper.ClientCommon.GetReports(ReportType.ProductLabel));

            _reportParameterVM = new ReportParameterViewModel();
            _reportParameterVM.IsLabel = true;
            _reportParameterVM.ParameterDisplayType = ReportParameterDisplayType.Label;
            // Only the first label report is used: its parameter sets and file name decide what
            // gets printed or previewed.
            _reportParameterVM.ParameterSets = new ObservableCollectionWrapper<DOParameterSet>(Labels[0].ParameterSets);
            _reportParameterVM.SelectedReportFileName = Labels[0].FileName;
            // Runs here so both parameters exist before any command runs. CurrentProduct is still
            // null at this point, so the product value is left as it is and only the quantity is
            // filled.
            SetupParameters();
        }

        #endregion

        #region Private Methods

        private void CreateCommands()
        {
            // Both commands are enabled from the IsValid flag of the base class.
            PrintLabelCommand = new SimpleCommand<object, object>(
                x => CanExecutePrintLabelCommand,
                x => ExecutePrintLabelCommand());

            PreviewLabelCommand = new SimpleCommand<object, object>(
                 x => CanExecutePreviewLabelCommand,
                 x => ExecutePreviewLabelCommand());
        }

        #endregion

        #region Preview

        private bool CanExecutePreviewLabelCommand
        {
            get
            {
                return IsValid;
            }
        }

        public SimpleCommand<object, object> PreviewLabelCommand { get; private set; }

        private void ExecutePreviewLabelCommand()
        {
            try
            {
                // Parameters are refreshed before validation so the check sees the current product
                // and quantity rather than values left from an earlier run.
                this.SetupParameters();
                if (Validate())
                {
                    ReportParameterVM.PreviewReportCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                // The exception message is shown to the user and then logged under the UI event
                // category.
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }

        #endregion

        #region Print
        private bool CanExecutePrintLabelCommand
        {
            get
            {
                return IsValid;
            }
        }


        public SimpleCommand<object, object> PrintLabelCommand { get; private set; }

        private void ExecutePrintLabelCommand()
        {
            try
            {
                this.SetupParameters();
                if (Validate())
                {
                    ReportParameterVM.PrintCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));
                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.UI);
            }
        }
        #endregion
        #region Properties

        public override ObservableCollection<DOReport> Labels
        {
            get
            {
                return _labels;
            }
            set
            {
                // The reference comparison skips the change notification when the same collection
                // is assigned again.
                if (_labels == value) return;
                _labels = value;
                NotifyPropertyChanged(_labelsEventArgs);
            }
        }

        public override ReportParameterViewModel ReportParameterVM
        {
            get
            {
                return _reportParameterVM;
            }
            set
            {
                if (_reportParameterVM == value) return;
                _reportParameterVM = value;
                NotifyPropertyChanged(_reportParameterVMEventArgs);
            }
        }

        public DOProduct CurrentProduct
        {
            get
            {
                return _currentProduct;
            }
            set
            {
                if (_currentProduct == value) return;
                _currentProduct = value;
                NotifyPropertyChanged(_currentProductEventArgs);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Looks each parameter up by its code and creates it only when it is missing, tied to the
        /// first label's ReportID. As a result, repeated calls reuse the same two parameter objects
        /// instead of adding duplicates.
        /// </summary>
        private void SetupParameters()
        {
            //Product
            DOReportParameter reportParameter = _reportParameterVM.Parameters.FirstOrDefault(x => x.Code == "ProductCode");
            if (reportParameter == null)
            {
                reportParameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
                reportParameter.ReportID = Labels[0].ReportID;
                reportParameter.ParameterType = ReportParameterType.Input;
                reportParameter.DataType = ReportDataType.LookupString;
                reportParameter.Code = "ProductCode";
                // The lookup list is stored as the numeric value of LookupType.Product, converted
                // to a string.
                reportParameter.LookupList = ((int)LookupType.Product).ToString();
                reportParameter.DisplayValue = "Product Code";
                _reportParameterVM.Parameters.Add(reportParameter);
            }
            //Override any defaults with the selected product
            if (CurrentProduct != null)
            {
                reportParameter.Value = CurrentProduct.ProductCode;
            }

            //Quantity
            reportParameter = _reportParameterVM.Parameters.FirstOrDefault(x => x.Code == "Quantity");
            if (reportParameter == null)
            {
                reportParameter = CurrentClientHelper.ClientCommon.CreateReportParameter();
                reportParameter.ReportID = Labels[0].ReportID;
                reportParameter.ParameterType = ReportParameterType.Input;
                reportParameter.DataType = ReportDataType.Int;
                reportParameter.Code = "Quantity";
                reportParameter.DisplayValue = "Quantity to Print";
                _reportParameterVM.Parameters.Add(reportParameter);

            }
            // Unlike the product code, the quantity is always overwritten from LabelQuantity on
            // every call.
            reportParameter.Value = LabelQuantity.DataValue;
        }

        /// <summary>
        /// Stops at the first failing check, shows an information message and returns false. Both
        /// checks look up parameters that SetupParameters is expected to have added.
        /// </summary>
        private Boolean Validate()
        {
            Boolean success = true;

            //Verify the Product is set.
            DOReportParameter reportParameter = _reportParameterVM.Parameters.FirstOrDefault(x => x.Code == "ProductCode");
            // Convert.ToString turns a null value into an empty string, so a missing product code
            // fails this check the same way as blank text does.
            if (String.IsNullOrWhiteSpace(Convert.ToString(reportParameter.Value)))
            {
                _messageBoxService.ShowInformation("Please enter a Product Code.");
                return false;
            }

            //Verify the Quantity is valid
            reportParameter = _reportParameterVM.Parameters.FirstOrDefault(x => x.Code == "Quantity");
            // Convert.ToInt32 turns a null value into 0, so it fails here, as do 0 and -3. A
            // non-numeric string throws instead and is handled by the calling command's catch
            // block.
            if ((reportParameter != null) && (Convert.ToInt32(reportParameter.Value) <= 0))
            {
                _messageBoxService.ShowInformation("Please enter a valid quantity.");
                return false;
            }
            return success;
        }
        
        #endregion
    }
}
