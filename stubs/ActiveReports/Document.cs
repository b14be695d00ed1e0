// Stand-in for ActiveReports (DataDynamics), a report renderer that no registry serves, written from this project's callers.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DataDynamics.ActiveReports.Document
{
    /// <summary>A rendered report: the text of each of its pages.</summary>
    public class Document
    {
        private const char PageBreak = '\f';

        public Document()
        {
            Pages = new List<string>();
        }

        public List<string> Pages { get; private set; }

        /// <summary>Reads the pages that Save wrote.</summary>
        public void Load(Stream stream)
        {
            Pages.Clear();
            using (var reader = new StreamReader(stream, Encoding.UTF8, false, 1024, true))
                Pages.AddRange(reader.ReadToEnd().Split(PageBreak));
        }

        public void Save(Stream stream)
        {
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
                writer.Write(string.Join(PageBreak.ToString(), Pages));
        }

        /// <summary>Looks for the text from the page given on; on success the page number is that of the page it is on.</summary>
        public bool Find(string text, ref int pageNumber)
        {
            for (int page = pageNumber; page < Pages.Count; page++)
            {
                if (Pages[page].Contains(text))
                {
                    pageNumber = page;
                    return true;
                }
            }
            return false;
        }

        /// <summary>Find marks nothing here, so there is nothing to clear.</summary>
        public void ClearFindTextSelection()
        {
        }

        /// <summary>There is no printer here: printing sends the pages nowhere.</summary>
        public void Print(bool showPrintDialog, bool showPrintProgressDialog, bool usePrintThread)
        {
        }
    }
}
