/*
 * Lists reports that can be printed again and sends the one the user picks on to the reporting
 * side. The constructor wires ReprintCommand and loads Reports once from the financial client, so
 * later changes to that data only appear if Reports is replaced. Reprinting marks the selected
 * report as a reprint and broadcasts it through the Mediator, so the printing itself is done by
 * whichever colleague handles that message.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using Cinch;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Exceptions;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Financials;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    [ExportViewModel("CbReprintReportViewModel", true)]
    public class CbReprintReportViewModel : InfValidatingViewModelBase
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Creates the command before loading the reports, and sets the title shown for this view.
        /// </summary>
        public CbReprintReportViewModel()
        {
            ReprintCommand = new SimpleCommand<object, object>( x => CanExecuteReprintCommand, x => ExecuteReprintCommand() );
            DisplayName = "Reprint Cashbook Report";

            InitialiseViewModel();
        }
        #endregion

        #region FIELDS

        #region Reports
        private ObservableCollection<DOFinReprintReport> _reports;
        public static readonly PropertyChangedEventArgs _reportsEventArgs = ObservableHelper.CreateArgs<CbReprintReportViewModel>( x => x.Reports );
        #endregion //Reports

        #region SelectedReport
        private DOFinReprintReport _selectedReport;
        public static readonly PropertyChangedEventArgs _selectedReportEventArgs = ObservableHelper.CreateArgs<CbReprintReportViewModel>( x => x.SelectedReport );
        #endregion //SelectedReport

        #endregion


        #region PROPERTIES

        #region Reports
        public ObservableCollection<DOFinReprintReport> Reports
        {
            get
            {
                return _reports;
            }
            set
            {
                if ( _reports == value )
                {
                    return;
                }

                _reports = value;
                NotifyPropertyChanged( _reportsEventArgs );
            }
        }
        #endregion //Reports

        #region SelectedReport
        public DOFinReprintReport SelectedReport
        {
            get
            {
                return _selectedReport;
            }
            // Returning on an unchanged value avoids a redundant notification to the view.
            set
            {
                if ( _selectedReport == value )
                {
                    return;
                }

                _selectedReport = value;
                NotifyPropertyChanged( _selectedReportEventArgs );
            }
        }
        #endregion //SelectedReport

        #endregion


        #region Commands

        #region ReprintCommand
        /// <summary>
        /// Reprint is enabled only while a report is selected.
        /// </summary>
        private bool CanExecuteReprintCommand
        {
            get
            {
                var result = ( SelectedReport != null );
                return result;
            }
        }
        public SimpleCommand<Object, Object> ReprintCommand { get; private set; }
        /// <summary>
        /// Sends the selected report itself, not a copy, with its reprint flag set; any failure is
        /// shown to the user and logged.
        /// </summary>
        private void ExecuteReprintCommand()
        {
            try
            {
                //Dirty hack to reprint on dot matrix printer Invoices or Remittance advices
                //In cbreport_burster.cs the code checks this flag to convey the page 2 and 3 to print (copy of aka:- reprint).
                SelectedReport.IsReprint = true;

                // The flag is set on the shared SelectedReport object before broadcasting and is
                // not reset afterwards, so that instance stays marked as a reprint for any later
                // send.
                Mediator.Instance.NotifyColleagues<DOFinReprintReport>( "Report.ReprintReportMessage", SelectedReport );
            }
            catch ( Exception ex )
            {
                ExceptionHelper.CheckExceptionType( ex, typeof( GlobalException ) );   //ExceptionHandling: If not already handled, handle it here.

                _messageBoxService.ShowError( ex.Message );
                CurrentClientHelper.ClientAudit.LogException( ex, EventCategory.UI );  //log exception
            }
        }
        #endregion ReprintCommand

        #endregion Commands


        #region Methods

        #region InitialiseViewModel
        private void InitialiseViewModel()
        {
            // Runs inside the constructor with no catch, so a failure while fetching the reports
            // propagates out of construction rather than into a command's error handling.
            Reports = new ObservableCollection<DOFinReprintReport>( CurrentClientHelper.ClientFinancial.GetReprintReports() );
        }
        #endregion
        #endregion
    }
}
