/*
 * Holds a report's serialized stream and its user data, and exposes them to a view as a report
 * document. The document is loaded from the stream the first time it is read. The class also asks
 * the user for an export file name through the save-file dialog service, with the file filter
 * chosen by export type.
 */
using System.ComponentModel;
using System.IO;
using System.Linq.Expressions;
using Cinch;
using DataDynamics.ActiveReports.Document;
using Infusion.CommonUtilities;
using Infusion.CommonUtilities.Helpers;
using Infusion.DataObjects.Reporting;
using MEFedMVVM.ViewModelLocator;

namespace Infusion.ViewModels
{
    /// <summary>
    /// ViewModel class that MEF can create and then the VML can BIND
    /// </summary>
    [ExportViewModel("ReportViewerViewModel", true)]
    public class ReportViewerViewModel : InfViewModelBase
    {
        /// <summary>
        /// Set once by a constructor and never replaced, so the document loaded from it stays valid
        /// for the life of this instance.
        /// </summary>
        MemoryStream _reportStream;
        Document _reportDocument;

        #region Constructors

        private ReportViewerViewModel()
        {
        }

        public ReportViewerViewModel(MemoryStream stream, string userData)
        {
            _reportStream = stream;
            UserData = userData;
        }

        public ReportViewerViewModel(DOReportDto reportDto)
        {
            _reportStream = reportDto.ReportStream;
            UserData = reportDto.UserData;
        }

        #endregion

        public string UserData { get; set; }

        public MemoryStream ReportStream
        {
            get { return _reportStream; }
        }

        #region Report Document Property

        public static readonly PropertyChangedEventArgs _reportDocumentEventArgs = ObservableHelper.CreateArgs<ReportViewerViewModel>(x => x.ReportDocument);

        public Document ReportDocument
        {
            get
            {
                // Loads the document only once: later reads return the cached document. If no
                // stream was supplied, the result is null. Loading raises no property-change
                // notification.
                if (_reportDocument == null && _reportStream != null) {
                    _reportDocument = ReportingHelper.LoadReportDocument(_reportStream);
                }

                return _reportDocument;
            }
        }

        #endregion

        #region Export helpers

        public string GetExportFileName(ReportExportType type, string initialFileName)
        {
            _saveFileService.FileName = initialFileName;
            _saveFileService.Filter = ReportingHelper.GetExportDialogFilter(type);

            bool? result = _saveFileService.ShowDialog(null);
            // When the user cancels (false), the result is an empty string. When the dialog
            // returns null, the service's FileName is returned unchanged.
            if (result.HasValue && result.Value == false) {
                _saveFileService.FileName = string.Empty;
            }
            return _saveFileService.FileName;
        }
        #endregion
    }
}
