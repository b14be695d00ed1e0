/*
 * Holds one editable report for the editor window: ReportMS carries the report file's bytes, and
 * SelectedReport is the custom report record they belong to; the caller sets both before the
 * window is shown. The save command copies ReportMS into a temporary client file in chunks. It
 * then passes that file, together with the report's parent, its IsCommon flag and the report
 * itself, to SaveReportEditableCopyWithFile.
 */
using System;
using System.ComponentModel.Composition;
using MEFedMVVM.ViewModelLocator;
using System.IO;
using Cinch;
using System.Windows;
using Infusion.DataObjects.Reporting;
using Infusion.CommonUtilities;
using Infusion.ViewModels.Helpers;
using Infusion.CommonUtilities.Helpers;
using Infusion.CommonUtilities.Exceptions;

namespace Infusion.ViewModels
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [ExportViewModel("ReportEditorViewModel ")]
    public class ReportEditorViewModel : InfViewModelBase
    {
        #region Constructor
        public ReportEditorViewModel()
            : base()
        {
            DisplayName = "Report Editor";
            SaveReportCommand = new SimpleCommand<object, object>(x => CanExecuteSaveReportCommand, x => { ExecuteSaveReportCommand(); });
        }
        #endregion

        #region Properties

        #region ReportMS

        MemoryStream _reportMS;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _reportMSEventArgs =
                ObservableHelper.CreateArgs<ReportEditorViewModel>(x => x.ReportMS);

        /// <summary>
        /// This class neither creates nor disposes the stream; the code that opens the editor
        /// disposes it when the window closes.
        /// </summary>
        public MemoryStream ReportMS
        {
            get { return _reportMS; }
            set
            {
                if (value != _reportMS)
                {
                    _reportMS = value;


                    NotifyPropertyChanged(_reportMSEventArgs);
                }
            }
        }
        #endregion ReportMS

        #region SelectedReport

        DOCustomReport _selectedReport;
        public static readonly System.ComponentModel.PropertyChangedEventArgs _selectedReportEventArgs =
                ObservableHelper.CreateArgs<ReportEditorViewModel>(x => x.SelectedReport);

        public virtual DOCustomReport SelectedReport
        {
            get { return _selectedReport; }
            set
            {
                if (_selectedReport == value) return;

                _selectedReport = value;

                NotifyPropertyChanged(_selectedReportEventArgs);
            }
        }
        #endregion SelectedReport

        #endregion Properties

        #region SaveReportCommand

        bool CanExecuteSaveReportCommand
        {
            get { return true; }
        }

        public SimpleCommand<object, object> SaveReportCommand { get; private set; }

        void ExecuteSaveReportCommand()
        {
            try
            {
                // Copies in chunks of 1,000,000 bytes from the start of ReportMS, reading each
                // chunk into the buffer of a scratch stream and appending it to the temporary
                // file; for example, 2,500,000 bytes take three appends of 1,000,000, 1,000,000
                // and 500,000.
                long bytesto = ReportMS.Length;
                long length = bytesto;
                int s = 1000000;

                string tempFile = CurrentClientHelper.ClientCommon.CreateTemporaryFile();

                // Rewound so reading starts at byte zero, whatever position the stream had before.
                ReportMS.Position = 0L;

                MemoryStream ms = new MemoryStream();
                ms.SetLength(s);
                while (bytesto > 0)
                {
                    if (bytesto < s)
                    {
                        s = (int)bytesto;
                        // Shrinking the scratch stream to the short last chunk makes the final
                        // append carry only those bytes, and the buffer allocated for the larger
                        // length is still big enough for the Read.
                        ms.SetLength(s);
                    }
                    ReportMS.Read(ms.GetBuffer(), 0, s);
                    ms.Flush();

                    CurrentClientHelper.ClientCommon.SaveFileFromStreamAppend(ms, string.Empty, tempFile);

                    bytesto -= s;
                }
                ms.Close();                
                
                // The parent report, the shared flag and the edited report itself are passed along
                // with the temporary file, whereas the import path passes null as the last
                // argument.
                CurrentClientHelper.ClientCommon.SaveReportEditableCopyWithFile(SelectedReport.ParentReport, SelectedReport.IsCommon, tempFile, SelectedReport);                
            }
            catch (Exception ex)
            {
                ExceptionHelper.CheckExceptionType(ex, typeof(CommonUtilities.Exceptions.GlobalException));

                _messageBoxService.ShowError(ex.Message);
                CurrentClientHelper.ClientAudit.LogException(ex, EventCategory.ViewModel);
            }
        }

        #endregion SaveReportCommand
    }
}
