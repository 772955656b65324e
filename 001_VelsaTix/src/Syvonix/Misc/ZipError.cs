/*
 * ZipError pairs a message with the underlying error text and turns into just the message wherever
 * a string is expected. XlsWorkbook and XlsWorksheet wrap the xlsgen COM interfaces. The workbook
 * hands back a fresh XlsWorksheet wrapper for each worksheet it adds or looks up by name.
 */
using xlsgen;

using Microsoft.Win32;

namespace Syvonix.Misc
{
	#region struct ZipError
	public struct ZipError
	{
		public string ErrorMessage;
		public string InnerError;

		/// <summary>
		/// The implicit conversion returns only ErrorMessage and drops InnerError, so code that
		/// needs the detail must read InnerError before converting.
		/// </summary>
		public static implicit operator string(ZipError err)
		{
			return err.ErrorMessage;

		}
	}
	#endregion
        #region XlsWorkbook
        public class XlsWorkbook
        {
            private IXlsWorkbook _obj;


            public XlsWorkbook(IXlsWorkbook workbook)
            {
                _obj = workbook;
            }
            /// <summary>
            /// This assignment compiles only because IXlsXmlWorkbook converts to IXlsWorkbook, so
            /// both constructors leave the same kind of object in _obj.
            /// </summary>
            public XlsWorkbook(IXlsXmlWorkbook workbook)
            {
                _obj = workbook;
            }


            #region Indexer
            public XlsWorksheet this[string name]
            {
                get
                {
                    // Every read builds a new wrapper around what the library returns, so two
                    // lookups of the same name give two distinct XlsWorksheet objects.
                    return new XlsWorksheet(_obj[name]);
                }
            }
            #endregion

            #region AddWorksheet
            public XlsWorksheet AddWorksheet(string name)
            {
                return new XlsWorksheet(_obj.AddWorksheet(name));
            }
            #endregion

            #region Close
            public void Close()
            {
                _obj.Close();
			
            }
            #endregion
        }
        #endregion
        #region XlsWorksheet
        /// <summary>
        /// Wraps a worksheet from the xlsgen library, as XlsWorkbook hands it back.
        /// </summary>
        public class XlsWorksheet
        {
            private IXlsWorksheet _obj;

            public XlsWorksheet(IXlsWorksheet worksheet)
            {
                _obj = worksheet;
            }
        }
        #endregion
}
