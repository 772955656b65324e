/*
 * Builds a JSON page of interview answers for a set of questions. The factory returns a private
 * InterviewsData instance, and nothing is fetched until the first ToJSON call. That call gets a
 * paged two-dimensional array from the analysis control supplied by AppContext, reloads each
 * question's responses, and turns every row into a list of per-question entries with shortcut,
 * caption and decoded responses. A failed fetch is stored in LastException, and the output is then
 * an empty page with zero totals.
 */
using System.Collections;
using System;
using System.Linq;
using System.Web;
using MelveZo;
using WeldeTra;
using DorreVan;

namespace Analysis.Interviews
{
    public sealed class InterviewsDataFactory
    {
        /// <summary>
        /// Page size used by the constructors that take no page size.
        /// </summary>
        public const int DefaultPageSize = 200;

        private class InterviewsData : IInterviewsData, IExceptionnable
        {
            object[,] _data; //data are stored as an array with the first dimension representing the interview, and the second dimension the questions
            readonly IQuestionCollection _questions;
            /// <summary>
            /// Stays -1 unless a constructor supplies a sub-population id; it is passed unchanged
            /// to GetPagedData.
            /// </summary>
            readonly int _subPopId = -1;
            readonly int _loopLevelId;
            readonly int _pageSize = DefaultPageSize;
            readonly int _pageIndex;
            /// <summary>
            /// Total interview count returned by GetPagedData, not the number of rows in this page;
            /// totalPages is computed from it.
            /// </summary>
            int _interviewsCount;
            /// <summary>
            /// Set only once the control is obtained, so a fetch that threw is not retried on later
            /// ToJSON calls. A missing control leaves it false, so the next call tries again.
            /// </summary>
            bool _wasCalled;

            public InterviewsData(IQuestionCollection questions)
            {
                _questions = questions;
            }

            public InterviewsData(IQuestionCollection questions, int subPopulationId, int loopLevelId)
            {
                _questions = questions;
                _subPopId = subPopulationId;
                _loopLevelId = loopLevelId;
            }

            public InterviewsData(IQuestionCollection questions, int subPopulationId, int loopLevelId, int pageSize, int pageIndex)
            {
                _questions = questions;
                _subPopId = subPopulationId;
                _loopLevelId = loopLevelId;
                _pageIndex = pageIndex;
                _pageSize = pageSize;
            }


            /// <summary>
            /// Keeps the collection's order, so column j of the returned array belongs to
            /// _questions[j].
            /// </summary>
            private int[] GetQuestionIds()
            {
                var ids = new int[_questions.Count];
                for (int i = 0; i < _questions.Count; i++)
                {
                    ids[i] = _questions[i].Id;
                }
                return ids;
            }

            /// <summary>
            /// Returns false and records LastException if the control is missing or the call or
            /// cast throws. ToJSON ignores the result and checks _data instead.
            /// </summary>
            private bool ExecuteGetInterviews()
            {
                IAnalyse avsCtrl = AppContext.GetSyvonixVistaCtrl();
                if (avsCtrl == null)
                {
					LastException = new Exception("Cannot obtain the AVS control");
                    return false;
                }

                _wasCalled = true;
                //generates an array of questions' ids
                object idsArray = GetQuestionIds();

                try
                {
                    object dataRet;
                    _interviewsCount = avsCtrl.GetPagedData(idsArray, _subPopId, _loopLevelId, _pageSize, _pageIndex, out dataRet);
                    // Any cast failure is caught by the handler below, like a failure of the call
                    // itself.
                    _data = (object[,])dataRet;
                }
                catch (Exception ex)
                {
					LastException = ex;
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Same shape as the normal output, so callers always find total, totalPages and
            /// interviews.
            /// </summary>
            private static string JSONNoInterviews()
            {
                var table = new Hashtable
                                {
                                    {"total", 0},
                                    {"totalPages", 0},
                                    {"interviews", new ArrayList()}
                                };
                return JSON.JsonEncode(table);
            }

            public string ToJSON()
            {
                if (!_wasCalled)
                    ExecuteGetInterviews();

                // Null if no fetch has succeeded. After a success, later calls reuse the same
                // _data without fetching again.
                if (_data == null)
                    return JSONNoInterviews();

                //updates questions' responses' data
                foreach (IQuestion question in _questions)
                {
                    // Reloaded before decoding because closed answers are indexes into
                    // question.Responses.
                    question.Responses.LoadFromQuestion(question, true);
                }

                // Index of the last row; an array with zero rows gives -1, which leaves the
                // interview list empty.
                int upperBound = _data.GetUpperBound(0);

                var arr = new ArrayList();
                for (int i = 0; i <= upperBound; i++)
                {
                    arr.Add(GetInter(i));
                }

                // Ceiling division, for example 450 interviews at page size 200 gives 2 with
                // remainder 50, so 3 pages. A page size of zero or less leaves the value at 0.
                int totalPages = 0;
                if (_interviewsCount > 0 && _pageSize > 0)
                {
                    totalPages = _interviewsCount / _pageSize;
                    if (_interviewsCount % _pageSize > 0)
                        totalPages++;
                }

                //uses a hashtable to well fit into JsonEncode
                var table = new Hashtable
                                {
                                    {"total", _interviewsCount},
                                    {"totalPages", totalPages},
                                    {"interviews", arr}
                                };

                return JSON.JsonEncode(table);
            }

            /// <summary>
            /// Builds one interview row with one entry per question, in collection order.
            /// </summary>
            private ArrayList GetInter(int index)
            {
                var arr = new ArrayList();

                for (int i = 0; i < _questions.Count; i++)
                {
                    //uses a hashtable : the primary goal is to make it easier to translate it to a JSON object.
                    var t = new Hashtable
                                {
                                    {"shortcut",  _questions[i].Shortcut},
                                    {"caption", _questions[i].ShortCaption},
                                    {"responses", GetResponses(index, i)}
                                };

                    arr.Add(t);
                }

                return arr;
            }

            /// <summary>
            /// Decodes one cell of _data according to the question's kind and always returns a
            /// list, even for a single value.
            /// </summary>
            private ArrayList GetResponses(int interIndex, int questionIndex)
            {
                IQuestion question = _questions[questionIndex];

                //an arraylist will thereafter allow us to generate a JSON array (for open questions)
                var arr = new ArrayList();

                if (question.IsClosed())
                {
                    // Closed cells hold response indexes separated by semicolons, for example
                    // "0;2;" gives 0 and 2. Empty pieces are dropped, and a null cell converts to
                    // an empty string and yields no responses. Convert.ToInt32 throws on a
                    // non-numeric piece.
                    string[] data = Convert.ToString(_data[interIndex, questionIndex]).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    var indexes = from strIndex in data select Convert.ToInt32(strIndex);

                    // Indexes equal to or above the response count are dropped, so stale indexes
                    // add nothing. The query runs lazily in the foreach below.
                    var resTable = from rIndex in indexes
                                   where rIndex < question.Responses.Count
                                   select new Hashtable
                                              {
                                                  {"id", question.Responses[rIndex].Id},
                                                  {"entryCode", question.Responses[rIndex].EntryCode},
                                                  {"name", question.Responses[rIndex].Caption}
                                              };

                    foreach (Hashtable resp in resTable)
                    {
                        arr.Add(resp);
                    }
                }
                else
                {
                    // Non-closed types not listed here leave the list empty.
                    switch (question.Type)
                    {
                        case eQuestionType.Numeric:
                        case eQuestionType.NumericDiscrete:
                        case eQuestionType.NumericIntervals:
                        case eQuestionType.LoopNumeric:
                        case eQuestionType.LoopNumericDiscrete:
                        case eQuestionType.LoopNumericIntervals:
                        case eQuestionType.NumericVariable:
                            // A numeric answer becomes a single double in the list.
                            double val = Convert.ToDouble(_data[interIndex, questionIndex]);
                            arr.Add(val);
                            break;

                        case eQuestionType.Open:
                        case eQuestionType.LoopOpen:
                            // Open answers are added as the raw cell value, with no conversion.
                            arr.Add(_data[interIndex, questionIndex]);
                            break;
                    }
                }

                return arr;
            }
			
			/// <summary>
			/// Holds the most recent failure and is not cleared by a later success.
			/// </summary>
			public Exception LastException { get; private set; }
        }

		/// <summary>
		/// Each overload returns a new, unfetched instance. Data is loaded lazily on the first
		/// ToJSON call.
		/// </summary>
		[CLSCompliant(false)]
        public static IInterviewsData GetInterviews(IQuestionCollection questions)
        {
            return new InterviewsData(questions);
        }
        
        [CLSCompliant(false)]
        public static IInterviewsData GetInterviews(IQuestionCollection questions, int subPopulationId, int loopLevelId)
        {
            return new InterviewsData(questions, subPopulationId, loopLevelId);
        }
        
        [CLSCompliant(false)]
        public static IInterviewsData GetInterviews(IQuestionCollection questions, int subPopulationId, int loopLevelId, int pageSize, int pageIndex)
        {
            return new InterviewsData(questions, subPopulationId, loopLevelId, pageSize, pageIndex);
        }
    }
}
