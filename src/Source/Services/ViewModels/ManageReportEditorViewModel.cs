/*
 * Manages editable copies of reports. It lists the standard reports and the custom (edited)
 * reports fetched from the client, and offers commands that make an editable copy of a standard
 * report, import a report file from disk, open a custom report in an editor window, or delete it.
 * Both lists load lazily on first read, and each command that changes the custom reports sets
 * EditedReports to null so that the next read fetches them again. The copy commands act on
 * SelectedStandardReport, while edit and delete act on SelectedEditedReport, and each command is
 * enabled or disabled by those selections. Import finds the report being edited by matching the
 * chosen file's name against the standard report tree.
 */
using System;
using System.ComponentModel.Composition;
using MEFedMVVM.ViewModelLocator;
using Cinch;
using Infusion.DataObjects.Reporting;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Infusion.CommonUtilities;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using Infusion.ViewModels.Helpers;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;
using System.Windows;

namespace Infusion.ViewModels
{
    /// <summary>
    /// Exported under this name with a non-shared policy, so MEF creates a new instance for each
    /// import.
    /// </summary>
    [ExportViewModel("ManageReportEditorViewModel")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ManageReportEditorViewModel : InfViewModelBase
    {
        #region Constructor

        public ManageReportEditorViewModel()
            : base()
        {
            DisplayName = "Report Editor Manager";

            CopyToCompanyCommand = new SimpleCommand<object, object>(x => CanExecuteCopyToCompanyCommand, x => { ExecuteCopyToCompanyCommand(); });
            CopyToSharedCommand = new SimpleCommand<object, object>(x => CanExecuteCopyToSharedCommand, x => { ExecuteCopyToSharedCommand(); });
            AddExistingCommand = new SimpleCommand<object, object>(x => CanExecuteAddExistingCommand, x => { ExecuteAddExistingCommand(); });
            EditReportCommand = new SimpleCommand<object, object>(x => CanExecuteEditReportCommand, x => { ExecuteEditReportCommand(); });
            DeleteReportCommand = new SimpleCommand<object, object>(x => CanExecuteDeleteReportCommand, x => { ExecuteDeleteReportCommand(); });
        }

        #endregion

        #region Properties

        #region StandardReports

        ObservableCollection<DOReport> _standardReports;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _standardReportsEventArgs =
                ObservableHelper.CreateArgs<ManageReportEditorViewModel>(x => x.StandardReports);

        public ObservableCollection<DOReport> StandardReports
        {
            get
            {
                // Loaded from the client once, on first read; assigning a collection later
                // replaces it without reloading.
                if (_standardReports == null)
                {
                    _standardReports = new ObservableCollection<DOReport>(CurrentClientHelper.ClientCommon.GetReportLists());
                }
                return _standardReports;
            }
            set
            {
                if (_standardReports == value) return;
                _standardReports = value;

                NotifyPropertyChanged(_standardReportsEventArgs);
            }
        }

        #endregion StandardReports

        #region SelectedStandardReport

        DOReport _selectedStandardReport;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedStandardReportEventArgs =
                ObservableHelper.CreateArgs<ManageReportEditorViewModel>(x => x.SelectedStandardReport);

        [DataMember]
        public virtual DOReport SelectedStandardReport
        {
            get { return _selectedStandardReport; }
            set
            {
                if (_selectedStandardReport == value) return;
                _selectedStandardReport = value;

                NotifyPropertyChanged(_selectedStandardReportEventArgs);
            }
        }
        #endregion SelectedStandardReport

        #region EditedReports

        ObservableCollection<DOCustomReport> _editedReports;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _editedReportsEventArgs =
                ObservableHelper.CreateArgs<ManageReportEditorViewModel>(x => x.EditedReports);

        [DataMember]
        public virtual ObservableCollection<DOCustomReport> EditedReports
        {
            get
            {
                if (_editedReports == null)
                {
                    // Assigns through the property so a change notice is raised; commands set the
                    // list to null, which also raises a notice, and the next read, for example by
                    // the bound view, fetches the list from the client again.
                    EditedReports = new ObservableCollection<DOCustomReport>(CurrentClientHelper.ClientCommon.GetCustomReportLists());
                }
                return _editedReports;
            }
            set
            {
                if (_editedReports == value) return;
                _editedReports = value;

                NotifyPropertyChanged(_editedReportsEventArgs);
            }
        }

        #endregion EditedReports

        #region SelectedEditedReport

        DOCustomReport _selectedEditedReport;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedEditedReportEventArgs =
                ObservableHelper.CreateArgs<ManageReportEditorViewModel>(x => x.SelectedEditedReport);

        [DataMember]
        public virtual DOCustomReport SelectedEditedReport
        {
            get { return _selectedEditedReport; }
            set
            {
                if (_selectedEditedReport == value) return;

                _selectedEditedReport = value;

                NotifyPropertyChanged(_selectedEditedReportEventArgs);
            }
        }
        #endregion SelectedEditedReport

        #endregion Properties

        #region CopyToCompanyCommand

        bool CanExecuteCopyToCompanyCommand
        {
            get
            {
                // Enabled only for a selected standard report with a positive ReportID; the shared
                // copy command uses the same rule.
                return SelectedStandardReport != null && SelectedStandardReport.ReportID > 0;
            }
        }

        public SimpleCommand<object, object> CopyToCompanyCommand { get; private set; }

        void ExecuteCopyToCompanyCommand()
        {
            try
            {
                // The second argument is false here and true in the shared copy command, and that
                // is the only difference between the two commands; the list is then cleared so it
                // reloads with the new copy.
                CurrentClientHelper.ClientCommon.SaveReportEditableCopy(SelectedStandardReport, false);
                EditedReports = null;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        #endregion CopyToCompanyCommand

        #region CopyToSharedCommand

        bool CanExecuteCopyToSharedCommand
        {
            get
            {
                return SelectedStandardReport != null && SelectedStandardReport.ReportID > 0;
            }
        }

        public SimpleCommand<object, object> CopyToSharedCommand { get; private set; }

        void ExecuteCopyToSharedCommand()
        {
            try
            {
                CurrentClientHelper.ClientCommon.SaveReportEditableCopy(SelectedStandardReport, true);
                EditedReports = null;
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        #endregion CopyToSharedCommand

        #region AddExistingCommand

        bool CanExecuteAddExistingCommand
        {
            get
            {
                return true;
            }
        }

        public SimpleCommand<object, object> AddExistingCommand { get; private set; }

        void ExecuteAddExistingCommand()
        {
            try
            {
                //Get File Location
                _openFileService.FileName = string.Empty;
                _openFileService.Filter = "Report Files (*.rpx)|*.rpx";
                // The dialog result is a nullable bool, and only an explicit true goes on;
                // cancelling returns without any message.
                bool? result = _openFileService.ShowDialog(null);
                if (result != null && result.Value == true)
                {
                    // The lowercased extension is tested as a substring of .rpx, so a file named
                    // Report.RPX gives .rpx and passes.
                    if (".rpx".Contains(Path.GetExtension(_openFileService.FileName).ToLower()))
                    {
                        //Match with Report
                        DOReport rep = null;

                        FileInfo fi = new FileInfo(_openFileService.FileName);
                        // The file name with .rpx removed is compared against FileName across the
                        // whole standard report tree, so a file named Invoice.rpx is matched as
                        // Invoice.
                        rep = MatchReport(StandardReports.ToList(), null, fi.Name.Replace(".rpx", ""));

                        if (rep == null)
                        {
                            _messageBoxService.ShowError("Could not find a standard report to match with.");
                            return;
                        }

                        //Copy Into System
                        string serverFile = CommonFunctions.CreateServerFileFromSource(_openFileService.FileName, CurrentClientHelper);

                        // The matched report's copy is saved with the same false flag as the
                        // company copy command, and only when the server file name is not blank; a
                        // blank name ends the command without a message.
                        if (!string.IsNullOrWhiteSpace(serverFile))
                        {
                            CurrentClientHelper.ClientCommon.SaveReportEditableCopyWithFile(rep, false, serverFile, null);
                            EditedReports = null;
                        }
                    }
                    else
                    {
                        _messageBoxService.ShowError(string.Format("The selected file '{0}' is not a valid report.", Path.GetFileName(_openFileService.FileName)));
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }
        #endregion AddExistingCommand

        #region EditReportCommand
        bool CanExecuteEditReportCommand
        {
            get
            {
                // Enabled only when a custom report is selected and its CustomReportID is not
                // zero; delete uses the same rule.
                return (SelectedEditedReport != null && SelectedEditedReport.CustomReportID != 0);
            }
        }

        public SimpleCommand<object, object> EditReportCommand { get; private set; }

        void ExecuteEditReportCommand()
        {
            try
            {
                //Make the View Model
                ReportEditorViewModel rvm = new ReportEditorViewModel();
                rvm.DisplayName = string.Format("{0} - Report Editor - {1}", "Infusion 10", SelectedEditedReport.DisplayName);
                rvm.SelectedReport = SelectedEditedReport;

                //Download the File
                long length = CurrentClientHelper.ClientCommon.GetReportToEditFileSize(SelectedEditedReport);
                #region Use Stream
                // Downloads the file in chunks of 1,000,000 bytes, asking the client for each
                // chunk at offset length minus the bytes still to fetch; a size of zero leaves the
                // stream null, so the editor gets no stream.
                long bytesto = length;
                MemoryStream ms = null;
                if (bytesto > 0)
                {
                    ms = new MemoryStream();

                    int _chunkSize = 1000000;
                    // SetLength does not move Position, so each WriteTo lands right after the
                    // previous chunk. When the remainder is smaller than a chunk, the last request
                    // shrinks to it and the length is set to the full size. For example, 2,500,000
                    // bytes are fetched as 1,000,000 at 0, 1,000,000 at 1,000,000 and 500,000 at
                    // 2,000,000.
                    ms.SetLength(_chunkSize);

                    while (bytesto > 0)
                    {
                        if (bytesto < _chunkSize)
                        {
                            _chunkSize = (int)bytesto;
                            ms.SetLength(length);
                        }

                        using (MemoryStream chunk = CurrentClientHelper.ClientCommon.GetReportToEditFromStream(SelectedEditedReport, _chunkSize, length - bytesto))
                        {
                            chunk.WriteTo(ms);
                        }

                        ms.Flush();
                        bytesto -= _chunkSize;
                    }
                    // Rewound so the editor reads from the first byte.
                    ms.Position = 0;
                }
                #endregion

                //Show the Viewer
                rvm.ReportMS = ms;
                // The editor window uses the stream while it is open, and the completion callback
                // closes and disposes it, so it is not disposed in this method.
                _uiVisualizerService.Show("Common.ReportEditorView", rvm, true, ((sender, e) => 
                {
                    if (ms != null)
                    {
                        ms.Flush();
                        ms.Close();
                        ms.Dispose();
                    }
                }));
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        #endregion EditReportCommand

        #region DeleteReportCommand

        bool CanExecuteDeleteReportCommand
        {
            get
            {
                return (SelectedEditedReport != null && SelectedEditedReport.CustomReportID != 0);
            }
        }

        public SimpleCommand<object, object> DeleteReportCommand { get; private set; }

        void ExecuteDeleteReportCommand()
        {
            try
            {
                var msg = "Are you sure you wish to delete this custom report?";
                // Shared reports, marked by IsCommon, get a different confirmation text; any
                // answer other than Yes leaves everything unchanged.
                if (SelectedEditedReport.IsCommon) { msg = "This is a shared report, are you sure you wish to delete it?"; }

                if (_messageBoxService.ShowYesNo(msg, CustomDialogIcons.Question) == CustomDialogResults.Yes)
                {
                    CurrentClientHelper.ClientCommon.DeleteReportEditable(SelectedEditedReport);
                    // Clearing the selection disables edit and delete until another report is
                    // chosen, and clearing the list makes it reload without the deleted report.
                    SelectedEditedReport = null;
                    EditedReports = null;
                }

            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        #endregion DeleteReportCommand

        #region Support Methods
        /// <summary>
        /// Searches the report tree depth first for a report whose FileName equals fileName, using
        /// an ordinal, case-sensitive comparison and skipping blank names. rep carries the match
        /// found so far into each recursive call, and a subtree with no match hands it back
        /// unchanged. A direct match at one level stops that level's loop, but a match found among
        /// children does not, so later siblings are still checked and a later match replaces the
        /// earlier one. For example, with [A whose child B is named x, C named x] and fileName x, B
        /// is found first but C is returned.
        /// </summary>
        DOReport MatchReport(List<DOReport> reports, DOReport rep, string fileName)
        {
            foreach (var r in reports)
            {
                if (!string.IsNullOrWhiteSpace(r.FileName) && r.FileName.Equals(fileName))
                {
                    rep = r;
                    break;
                }

                if (r.Reports != null && r.Reports.Count > 0)
                {
                    rep = MatchReport(r.Reports, rep, fileName);
                }
            }

            return rep;
        }

        #endregion Support Methods
    }
}
