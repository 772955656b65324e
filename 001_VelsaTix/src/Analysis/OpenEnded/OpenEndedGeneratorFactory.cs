/*
 * Turns the open-ended responses to one question into paged HTML files and a zipped Excel
 * workbook. The factory hands out the HTML generator. The base class reads the responses from the
 * analysis control, optionally filters them by a sub-population, and works out the page count. The
 * derived class then streams them into pages through a format template. The public Generate must
 * run first, because page navigation depends on the page count that the response fetch sets.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using MelveZo;
using WeldeTra;
using DorreVan;
using AlleVan;

namespace Analysis.OpenEnded
{
    public sealed class OpenEndedGeneratorFactory
    {
        /// <summary>
        /// Returns a new HTML generator with the given settings; no file is written until Generate
        /// is called on it.
        /// </summary>
        [CLSCompliant(false)]
        public static IOpenEndedGenerator GetHTMLGenerator(
                                                                      IQuestion Question, 
                                                                      int SubPopulationId, 
                                                                      string OutputDirectory,
                                                                      int MaxResponsesPerPage, 
                                                                      string HTMLTemplate 
                                                                    )
        {
            return new OpenEndedHTMLGenerator(Question, SubPopulationId, OutputDirectory, MaxResponsesPerPage, HTMLTemplate);
        }

        #region concrete generators
        /// <summary>
        /// Holds the shared state for fetching and counting responses; subclasses only implement
        /// the per-response output.
        /// </summary>
        abstract class OpendEndedGeneratorBase : IOpenEndedGenerator, IExceptionnable
        {
            /// <summary>
            /// Used as the page-size value meaning all responses go on a single page.
            /// </summary>
            protected const int UNLIMITED_RESPONSES = -1;
            /// <summary>
            /// Page files are named from this pattern plus ".htm", so page index 0 becomes o0.htm.
            /// </summary>
            protected const string FILE_FORMAT = "o{0}";

            #region implementation fields
            protected IQuestion m_MyQuestion;
            protected string m_strOutputPath = String.Empty;
            protected int m_nMaxResponsesPerPage = UNLIMITED_RESPONSES;
            /// <summary>
            /// -1 means no sub-population filter is applied.
            /// </summary>
            int m_nSubPopulationId = -1;
            int m_nResponseCount = 0;
            protected int m_nPageIndex = 0;
            protected int m_nPageCount = 0;
            protected Exception m_MyLastException = null;
            #endregion implementation fields

            #region implementation of abstract members
            /// <summary>
            /// Called only after GetResponses succeeds, so PageCount and ResponseCount are already
            /// set when it runs.
            /// </summary>
            protected abstract bool Generate(ArrayList Responses);
            #endregion

            #region implementation of non-abstract members
            protected void Init(IQuestion Question, int SubPopulationId, string OutputDirectory, int MaxResponsesPerPage)
            {
                m_MyQuestion = Question;
                m_strOutputPath = OutputDirectory;
                m_nMaxResponsesPerPage = MaxResponsesPerPage;
                m_nSubPopulationId = SubPopulationId;
            }

            /// <summary>
            /// Returns null, with LastException set, when the control is unavailable or the call
            /// returns non-zero. An empty list is a normal result.
            /// </summary>
            protected virtual ArrayList GetResponses()
            {
                Analyse analyse = MelveZo.AppContext.GetSyvonixVistaCtrl();
                if (analyse == null)
                {
                    m_MyLastException = new Exception("Cannot obtain the AVS control");
                    return null;
                }
                object nInterviewNo = null;
                object Qs = null;
                short ret = analyse.GetOpenResponses(m_MyQuestion.Id, 0, out nInterviewNo, out Qs);
                if (ret != 0)
                {
                    m_MyLastException = new Exception(analyse.LastError);
                    return null;
                }

                // The out value is treated as one response per interview, in the same order as the
                // sub-population's interview flags.
                object[] strResponses = (object[])Qs;
                ArrayList AllOpenResponses = new ArrayList();

                object[] InclusionZone = null;
                if (m_nSubPopulationId != -1)
                {
                    ISubPopulation pop = SubPopulationFactory.GetSubPopulation(m_nSubPopulationId);
                    InclusionZone = pop.ToBooleanInterviews();
                    // When the lengths differ, the exception is recorded but the method still
                    // returns every response unfiltered.
                    if (InclusionZone.Length != strResponses.Length)
                    {
                        m_MyLastException = new Exception("The number of interviews from sub-population and the number of open-ended responses are not the same. Cannot apply the sub-population in the list of open-ended responses");
                        InclusionZone = null;
                    }
                }

                for (int iResponse = 0; iResponse < strResponses.Length; iResponse++)
                {
                    // Keeps a response when no filter exists or the flag at the same interview
                    // position is true.
                    if (InclusionZone == null || Converter.ToBoolean(InclusionZone[iResponse]))
                        AllOpenResponses.Add(strResponses[iResponse]);
                }

                m_nResponseCount = AllOpenResponses.Count;

                // With zero responses the page count keeps its previous value, which starts at 0.
                if (m_nResponseCount > 0)
                {
                    if (m_nMaxResponsesPerPage == UNLIMITED_RESPONSES)
                        m_nPageCount = 1;
                    else
                    {
                        // Ceiling division: with 25 responses and 10 per page, 2.5 truncates to 2,
                        // and the remainder 5 adds one page, giving 3.
                        double nCount = (double)m_nResponseCount / (double)m_nMaxResponsesPerPage;
                        m_nPageCount = Convert.ToInt32(Math.Truncate(nCount));
                        int nModulo = m_nResponseCount % m_nMaxResponsesPerPage;
                        if (nModulo > 0)
                            m_nPageCount++;
                    }
                }

                return AllOpenResponses;
            }

            /// <summary>
            /// Fetching first is required, since the subclass's page links read m_nPageCount.
            /// </summary>
            public virtual bool Generate()
            {
                ArrayList AllOpenResponses = GetResponses();
                if (AllOpenResponses == null)
                    return false;

                return Generate(AllOpenResponses);
            }
            #endregion implementation of non-abstract members

            #region properties
            public int ResponseCount
            {
                get { return m_nResponseCount; }
            }

            public int PageCount
            {
                get { return m_nPageCount; }
            }

            public Exception LastException
            {
                get { return m_MyLastException; }
            }
            #endregion
        }

        /// <summary>
        /// Writes HTML pages from the template and puts the raw responses into one Excel sheet,
        /// which is then zipped.
        /// </summary>
        class OpenEndedHTMLGenerator : OpendEndedGeneratorBase
        {
            StringBuilder m_MyOutput;
            IExportDataTable m_MyDataTable;
            string m_strHTMLTemplate = String.Empty;

            public OpenEndedHTMLGenerator(IQuestion Question, int SubPopulationId, string OutputDirectory, int MaxResponsesPerPage, string HTMLTemplate)
            {
                Init(Question, SubPopulationId, OutputDirectory, MaxResponsesPerPage);
                m_strHTMLTemplate = HTMLTemplate;
            }

            /// <summary>
            /// Walks the responses, starting a new page whenever the per-page counter wraps to 0.
            /// With 10 per page, responses 1, 11 and 21 each start a page.
            /// </summary>
            protected override bool Generate(ArrayList Responses)
            {
                int nResponseCount = 0;

                m_MyDataTable = new ExportDataTable("Sheet1");
                System.Collections.IEnumerator enumerator = Responses.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    // A counter of 0 means a new page is due. Without a per-page limit the counter
                    // is never reset to 0, so only the first response starts a page.
                    if (nResponseCount == 0)
                        CreateNewPage();

                    WriteResponses(enumerator.Current.ToString());
                    nResponseCount++;
                    if (m_nMaxResponsesPerPage != UNLIMITED_RESPONSES)
                    {
                        if (nResponseCount >= m_nMaxResponsesPerPage)
                            nResponseCount = 0;
                    }
                }

                // Flushes the last page; if there were no responses, no page was opened and
                // nothing is written here.
                ClosePage();
                //write the Excel file
                string strFilePath = m_strOutputPath + "\\" + FileIO.CleanFileName(m_MyQuestion.Shortcut);
                // The workbook and zip are named from the question's Shortcut, cleaned for
                // file-name use, inside the output directory.
                IExport export = new ExportToXlsGen(strFilePath + ".xls");
                export.AddSheet(m_MyDataTable);
                export.Close();

                //In any case, zip it
                Zipper zipper = new Zipper(strFilePath + ".zip");
                // The zip takes the exporter's Output path rather than the path built above.
                zipper.AddFile(export.Output);
                zipper.Zip();

                return true;
            }

            /// <summary>
            /// Closing before replacing the builder writes the finished page under the current
            /// index before that index advances.
            /// </summary>
            void CreateNewPage()
            {
                //if a page is in progress, close it
                ClosePage();
                //start a new page
                m_MyOutput = new StringBuilder();
            }

            void WriteResponses(string Responses)
            {
                string strOutputResponse = Responses;
                // The HTML page gets the tag-stripped text, with empty results replaced by a
                // non-breaking space so the table cell still renders.
                strOutputResponse = Converter.RemoveHTML(strOutputResponse);
                if (strOutputResponse == String.Empty)
                    strOutputResponse = "&nbsp;";

                m_MyOutput.AppendFormat("<TR><TD>{0}</TD></TR>", strOutputResponse);

                IExportDataRow row = m_MyDataTable.NewRow();
                // The sheet receives the original response text, not the stripped version.
                row.Add(new ExportDataCell(Responses));
            }

            void ClosePage()
            {
                // The builder is null until the first page starts, so a call made before then
                // writes nothing.
                if (m_MyOutput == null)
                    return;

                string strPageFullName = m_strOutputPath + "\\" + String.Format(FILE_FORMAT, m_nPageIndex) + ".htm";
                StreamWriter writer = new StreamWriter(strPageFullName, false, System.Text.Encoding.UTF8);
                writer.Write(ComputeOutput());
                writer.Close();

                // Advancing the index after writing keeps file names and page numbers in step:
                // o0.htm is page 1.
                m_nPageIndex++;
            }

            /// <summary>
            /// Fills the template's placeholders. {0} is the rows, {1} and {2} are the page number
            /// and total, {3}–{5} are the previous link's zero-based index, style and caption, and
            /// {6}–{8} are the same for the next link.
            /// </summary>
            string ComputeOutput()
            {
                Translation translation = MelveZo.AppContext.GetTranslation();

                string responses = m_MyOutput.ToString();

                int PageNo = m_nPageIndex + 1;
                int PageCount = m_nPageCount;

                int PreviousPage = m_nPageIndex - 1;
                // On the first page the previous index is -1, so its link is hidden.
                string PreviousPageDisplay = (PreviousPage < 0 ? "display:none;" : String.Empty);
                string PreviousPageCaption = translation["cmdPrevious"];

                int NextPage = m_nPageIndex + 1;
                // On the last page, for example index 2 of 3 pages, the next index 3 is not below
                // the count, so its link is hidden.
                string NextPageDisplay = (NextPage >= m_nPageCount ? "display:none" : String.Empty);
                string NextPageCaption = translation["cmdNext"];

                string strOutput = String.Format(m_strHTMLTemplate, responses,
                                                                            PageNo, PageCount,
                                                                            PreviousPage, PreviousPageDisplay, PreviousPageCaption,
                                                                            NextPage, NextPageDisplay, NextPageCaption);


                // Literal braces cannot appear in a String.Format template, so the template writes
                // them as these tokens and they are restored after formatting.
                strOutput = strOutput.Replace("[+CURVEBRACKET]", "{");
                strOutput = strOutput.Replace("[-CURVEBRACKET]", "}");

                return strOutput;
            }
        }
        #endregion
    }
}
