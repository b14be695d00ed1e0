/*
 * Builds the screen for quick-printing customer labels: the constructor loads the customer label
 * reports, wires the first one into a shared ReportParameterViewModel and ensures the
 * account-number and quantity parameters exist. The print and preview commands share one path:
 * SetupParameters copies the entered account into the parameter value and may default an
 * associated contact, Validate checks account and quantity, and only then is the matching command
 * on ReportParameterVM run. All state lives in the parameter list of that one parameter view
 * model.
 */
namespace Infusion.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Cinch;
    using Infusion.CommonUtilities.Exceptions;
    using Infusion.CommonUtilities.Helpers;
    using Infusion.DataObjects.Reporting;
    using Infusion.ViewModels.Bases;

    /// <summary>
    /// Label Quick Print Customer View Model
    /// </summary>
    public class LabelQuickPrintCustomerViewModel : LabelQuickPrintViewModelBase
    {
        #region Private Variables

        /// <summary>
        /// Reports
        /// </summary>
        private ObservableCollection<DOReport> _labels;

        /// <summary>
        /// ReportParameterVM: The report parameter view model
        /// </summary>
        private ReportParameterViewModel _reportParameterVM;

        #endregion Private Variables

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="LabelQuickPrintCustomerViewModel" /> class.
        /// </summary>
        public LabelQuickPrintCustomerViewModel()
        {
            // DisplayName is the caption shown for this screen.
            this.DisplayName = "Quick Print Customer Labels";

            // Commands are created before anything else, so they exist even if loading the reports
            // below throws.
            this.CreateCommands();
            // The constructor expects at least one customer label report to be returned, because
            // the next lines read Labels[0] directly.
            this.Labels = new ObservableCollection<DOReport>(CurrentClientHelper.ClientCommon.GetReports(Infusion.CommonUtilities.ReportType.CustomerLabel));

            this._reportParameterVM = new ReportParameterViewModel();
            this._reportParameterVM.IsLabel = true;
            this._reportParameterVM.ParameterDisplayType = Infusion.CommonUtilities.ReportParameterDisplayType.LabelCustomer;
            // The first label report supplies both the parameter sets and the file name, so the
            // first report returned is the one that gets printed.
            this._reportParameterVM.ParameterSets = new Infusion.ViewModels.Helpers.ObservableCollectionWrapper<DOParameterSet>(this.Labels[0].ParameterSets);
            this._reportParameterVM.SelectedReportFileName = this.Labels[0].FileName;

            // On this first call no parameters exist yet, so the account-number and quantity
            // parameters are created and added, and the contact defaulting is skipped.
            this.SetupParameters();
        }

        #endregion Public Methods

        #region Commands

        /// <summary>
        /// The Print Label Command
        /// </summary>
        /// <returns>Returns whether the command can execute</returns>
        private bool CanExecutePrintLabelCommand
        {
            // Both commands rely on the base class IsValid flag; the account and quantity checks
            // in Validate run only once the command executes.
            get { return this.IsValid; }
        }

        /// <summary>
        /// An event that is called when the Print Label command is used
        /// </summary>
        public SimpleCommand<object, object> PrintLabelCommand { get; private set; }

        /// <summary>
        /// Executes the Print Label command
        /// </summary>
        private void ExecutePrintLabelCommand()
        {
            try
            {
                // SetupParameters must run before Validate, because Validate reads Value, and
                // Value is only filled from RangeValueFrom here.
                this.SetupParameters();

                if (this.Validate())
                {
                    // The argument true is passed straight to the parameter view model's print
                    // command.
                    this.ReportParameterVM.PrintCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup, validation or printing, including a non-numeric
                // quantity in Validate, is shown to the user and logged instead of escaping the
                // command.
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                InfValidatingViewModelBase._messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.Client);
            }
        }

        /// <summary>
        /// The Preview Label Command
        /// </summary>
        /// <returns>Returns whether the command can execute</returns>
        private bool CanExecutePreviewLabelCommand
        {
            get { return this.IsValid; }
        }

        /// <summary>
        /// An event that is called when the Preview Label command is used
        /// </summary>
        public SimpleCommand<object, object> PreviewLabelCommand { get; private set; }

        /// <summary>
        /// Executes the Preview Label command
        /// </summary>
        private void ExecutePreviewLabelCommand()
        {
            try
            {
                // Same order as printing: refresh parameter values, validate, then preview through
                // the parameter view model.
                this.SetupParameters();

                if (this.Validate())
                {
                    this.ReportParameterVM.PreviewReportCommand.Execute(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(GlobalException));

                InfValidatingViewModelBase._messageBoxService.ShowError(ex.Message);

                CurrentClientHelper.ClientAudit.LogException(ex, Infusion.CommonUtilities.EventCategory.Client);
            }
        }

        #endregion Commands

        #region Methods

        /// <summary>
        /// Create the commands
        /// </summary>
        private void CreateCommands()
        {
            this.PrintLabelCommand = new SimpleCommand<object, object>(
                x => this.CanExecutePrintLabelCommand,
                x => this.ExecutePrintLabelCommand());

            this.PreviewLabelCommand = new SimpleCommand<object, object>(
                x => this.CanExecutePreviewLabelCommand,
                x => this.ExecutePreviewLabelCommand());
        }

        /// <summary>
        /// Gets or sets Labels
        /// </summary>
        public override ObservableCollection<DOReport> Labels
        {
            get { return this._labels; }
            set
            {
                // Assigning the same collection instance raises no change notification.
                if (this._labels == value)
                {
                    return;
                }

                this._labels = value;
                this.NotifyPropertyChanged(_labelsEventArgs);
            }
        }

        /// <summary>
        /// Gets or sets ReportParameterVM
        /// </summary>
        public override ReportParameterViewModel ReportParameterVM
        {
            get { return this._reportParameterVM; }
            set
            {
                if (this._reportParameterVM == value)
                {
                    return;
                }

                this._reportParameterVM = value;
                this.NotifyPropertyChanged(_reportParameterVMEventArgs);
            }
        }


        /// <summary>
        /// Setup Parameters
        /// </summary>
        private void SetupParameters()
        {
            // Check the customer account parameter is present, if not add it
            DataObjects.Reporting.DOReportParameter param = this._reportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerIDNatural");
            // "0" means no account number was entered and disables the contact defaulting below;
            // it is replaced only when an existing parameter has a non-empty RangeValueFrom.
            string customerIDNatural = "0";

            // Missing parameter: a "From" string parameter is created for the first label report
            // and added. It stays empty until a later call picks up the user's entry.
            if (param == null)
            {
                param = CurrentClientHelper.ClientCommon.CreateReportParameter();
                param.ReportID = Labels[0].ReportID;
                param.ParameterType = Infusion.CommonUtilities.ReportParameterType.From;
                param.DataType = Infusion.CommonUtilities.ReportDataType.String;
                param.Code = "CustomerIDNatural";
                // The lookup list holds the numeric value of CaptureById written as text.
                param.LookupList = ((int)Infusion.CommonUtilities.LookupExternal.CaptureById).ToString();
                param.DisplayValue = "Account Number";
                this._reportParameterVM.Parameters.Add(param);
            }
            else if (!string.IsNullOrEmpty(param.RangeValueFrom))
            {
                // The entered account sits in RangeValueFrom; copying it into Value lets Validate
                // and the report read it.
                param.Value = param.RangeValueFrom;
                customerIDNatural = param.RangeValueFrom;
            }

            // Check the quantity parameter is present, if not add it
            param = this._reportParameterVM.Parameters.FirstOrDefault(x => x.Code == "Quantity");

            // The quantity parameter is added only if absent, with no default value; Validate then
            // treats its null value as 0.
            if (param == null)
            {
                param = CurrentClientHelper.ClientCommon.CreateReportParameter();
                param.ReportID = Labels[0].ReportID;
                param.ParameterType = Infusion.CommonUtilities.ReportParameterType.From;
                param.DataType = Infusion.CommonUtilities.ReportDataType.Integer;
                param.Code = "Quantity";
                param.DisplayValue = "Quantity to Print";

                this._reportParameterVM.Parameters.Add(param);
            }

            // Runs only after an account was entered, for example when RangeValueFrom is "1001".
            if (customerIDNatural != "0")
            {
                // Default the associated contact when the default delivery address is selected
                param = this._reportParameterVM.Parameters.FirstOrDefault(x => x.Code == "AssociatedContact");
                DataObjects.Reporting.DOReportParameter customerAddressParam = this._reportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerAddress");

                // The address value must already be an int lookup ID; any other type or null skips
                // the defaulting.
                if (customerAddressParam != null && customerAddressParam.Value is int)
                {
                    var addressLookups = CurrentClientHelper.ClientLookup.GetLookupExternalsCached(Infusion.CommonUtilities.LookupExternal.CustomerAddress, false);
                    var address = addressLookups.FirstOrDefault(x => x.LookupID == (int)customerAddressParam.Value);

                    // Only the address lookup described as "Default Delivery" triggers the
                    // defaulting, which loads the customer by account number and its associated
                    // customer contacts.
                    if (address != null && address.Description == "Default Delivery")
                    {
                        var customer = CurrentClientHelper.ClientCustomers.GetCustomerByCustomerIDNatural(customerIDNatural);
                        var contacts = CurrentClientHelper.ClientCommon.GetAssociatedContactsByTypeAndEntityID(Infusion.CommonUtilities.AssociatedContactType.Customer, customer.CustomerID, false);

                        if (contacts.Count > 0)
                        {
                            // The first associated contact's detail ID becomes the
                            // AssociatedContact value, overwriting any earlier choice.
                            param.Value = contacts.FirstOrDefault().ContactDetailID;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validate
        /// </summary>
        /// <returns>Boolean True/False</returns>
        private bool Validate()
        {
            // Check customer account number is entered
            DataObjects.Reporting.DOReportParameter param = this._reportParameterVM.Parameters.FirstOrDefault(x => x.Code == "CustomerIDNatural");

            // A null, empty or whitespace account value stops the run with an information message.
            if (param.Value == null || string.IsNullOrWhiteSpace(param.Value.ToString()))
            {
                InfValidatingViewModelBase._messageBoxService.ShowInformation("Please enter a Customer Account Number.");

                return false;
            }

            // Check quantity is entered
            param = this._reportParameterVM.Parameters.FirstOrDefault(x => x.Code == "Quantity");

            // Convert.ToInt32 turns a null value into 0, so an empty quantity fails here like "0"
            // or "-2". "3" passes, and non-numeric text throws and is caught by the calling
            // command.
            if (param != null && Convert.ToInt32(param.Value) <= 0)
            {
                // Show error message
                InfValidatingViewModelBase._messageBoxService.ShowInformation("Please enter a valid quantity.");

                return false;
            }

            // True only when an account is present and the quantity is missing or above zero.
            return true;
        }

        #endregion Methods
    }
}
