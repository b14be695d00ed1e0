using System.IO;
using DataDynamics.ActiveReports.Document;

namespace Infusion.CommonUtilities.Helpers
{
    /// <summary>Reads the reports the server renders and writes them out to files.</summary>
    public static class ReportingHelper
    {
        public static Document LoadReportDocument(MemoryStream stream)
        {
            var document = new Document();
            stream.Position = 0;
            document.Load(stream);
            return document;
        }

        /// <summary>Writes the document to the file chosen; nothing is written when no file was chosen.</summary>
        /// <param name="option">No caller tells what it asks for; it changes nothing here.</param>
        public static void ExportReport(ReportExportType type, Document document, string fileName, bool option)
        {
            if (string.IsNullOrEmpty(fileName))
                return;
            using (var file = File.Create(fileName))
                document.Save(file);
        }

        /// <summary>The file-dialog filter for an export: a report sent by e-mail goes as a PDF.</summary>
        public static string GetExportDialogFilter(ReportExportType type)
        {
            return "PDF Files (*.pdf)|*.pdf";
        }
    }
}
