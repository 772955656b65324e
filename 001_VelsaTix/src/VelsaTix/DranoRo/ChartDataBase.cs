/*
 * Holds chart data as a DataSet whose "Chart" table has the row caption in its first column,
 * followed by value columns named by numeric index. Lists of column and row captions are kept
 * beside the table. Subclasses fill it by calling OpenDataTable, AddColumnsHeader, AddRow for each
 * row, then CloseDataTable, in that order; Init lets another instance take over the finished data.
 * Readers pass zero-based value indexes, and the methods add one to skip the caption column.
 * Errors are recorded for LastException instead of being thrown, and Interpret runs the keyword
 * interpreter over text using the shared result context.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data;
using MelveZo;
using EvroZo;
using VelsaTix.Analysis.XTab;

namespace VelsaTix.DranoRo
{
	
	
	//==========================================================
	public abstract class ChartDataBase: IChartData, IExceptionnable
	{
		#region Variables

		public const string DATA_SET_NAME		= "ChartData";
		public const string DATA_TABLE_NAME		= "Chart";
		public const string DATA_TABLE_PROPERTIES = "Properties";

		/// <summary>
		/// Name of the first column, which holds each row's caption.
		/// </summary>
		public const string COLUMN_RESPONSE_IN_ROW	= "CaptionX";
		public const string COLUMN_VALUE		    = "Value";


		private DataSet			m_MyData				= new DataSet(DATA_SET_NAME);
		/// <summary>
		/// The table under construction; it is only set between OpenDataTable and CloseDataTable.
		/// </summary>
		private DataTable		m_MyDataTable			= null;

		private ArrayList		m_arrCaptionInCol		= new ArrayList();
		private ArrayList		m_arrCaptionInRow		= new ArrayList();

		private IInterpreter	m_MyInterpreter			= null;
		private IXTabResultContext	m_MyContext			= null;

		/// <summary>
		/// Last recorded error, exposed through LastException rather than thrown.
		/// </summary>
		private Exception		m_MyLastException		= null;
		#endregion
		
		//--------------------------------------------------------
		
		protected void Init(ChartDataBase Builder)
		{
			// Shares the builder's collections and dataset by reference; the interpreter and last
			// exception are not taken over.
			m_arrCaptionInCol	= Builder.m_arrCaptionInCol;
			m_arrCaptionInRow	= Builder.m_arrCaptionInRow;
			m_MyData			= Builder.m_MyData;
			m_MyContext			= Builder.m_MyContext;
		}


		//==================================================
		public DataSet Data
		{
			get {return m_MyData;}
		}	

		//==================================================
		// this method is written for CrossTab-DataBinding
		public bool IsCrossTab()
		{

			// True only when neither axis has exactly one caption; e.g. 3 column captions and 1
			// row caption give false, 0 and 0 give true.
			if(m_arrCaptionInCol.Count != 1 && (m_arrCaptionInRow.Count != 1))
				return true;

			return false;
		}

		//==================================================
		public ArrayList CaptionsInRow
		{
			get { return m_arrCaptionInRow ; }
		}

		//==================================================
		public ArrayList CaptionsInCol
		{
			get { return m_arrCaptionInCol ; }
		}

		//==================================================
		public string GetData(int RowIndex, int ColIndex)
		{
			
			// ColIndex + 1 skips the caption column; the columns were added without a type, so
			// cells hold strings.
			return (string)Data.Tables[DATA_TABLE_NAME].Rows[RowIndex][ColIndex + 1];
		}


		//==================================================
		public string GetDataProperties(int RowIndex, int ColIndex)
		{
			if(Data.Tables[DATA_TABLE_PROPERTIES] == null)
				return string.Empty;

			if(Data.Tables[DATA_TABLE_PROPERTIES].Rows[RowIndex] == null)
				return string.Empty;

			if(Data.Tables[DATA_TABLE_PROPERTIES].Rows[RowIndex][ColIndex + 1] == null)
				return string.Empty;

			return Data.Tables[DATA_TABLE_PROPERTIES].Rows[RowIndex][ColIndex + 1].ToString();
		}


		//==================================================
		public string GetHrefProperty(int RowIndex, int ColIndex)
		{
			//
			// used to get the Redirect url for Carret Operation etc ...
			//
			string Xml = GetDataProperties(RowIndex, ColIndex);

			if(Xml == string.Empty)
				return string.Empty;

			// A null resolver stops external entities from being fetched while parsing.
			XmlDocument XmlDoc = new XmlDocument();
			XmlDoc.XmlResolver = null;

			XmlDoc.LoadXml(Xml);

			// Returns the value attribute of the first child whose name attribute is "href"; each
			// child is expected to carry a name attribute.
			for(int i = 0; i < XmlDoc.DocumentElement.ChildNodes.Count; i++)
			{
				XmlNode Node = XmlDoc.DocumentElement.ChildNodes[i];
				if(Node.Attributes["name"].Value == "href")
					return Node.Attributes["value"].Value;
			}

			return string.Empty;
		}

		//==================================================
		public string Interpret(string Text)
		{
			// if(m_MyContext == null) then nothing is done
			if(m_MyContext == null)
				return Text;

			//---------------------------------------
			if(m_MyInterpreter == null)
				m_MyInterpreter = KeywordsInterpreterFactory.GetXTabResultInterpreter();

			//---------------------------------------
			m_MyContext.Input				= Text;

			// The interpreter is created on first use and reused; each call overwrites the
			// context's Input.
			IContext Context				= m_MyInterpreter.Interpret(m_MyContext);

			return Context.Output.ToString();
		}

		//==================================================
		public Exception LastException
		{
			get {return m_MyLastException;}
		}

		//==================================================
		protected IXTabResultContext Context
		{
			get {return m_MyContext;}
			set {m_MyContext = value;}
		}


		#region TableCreation APIs
		//==================================================
		protected void OpenDataTable()
		{
			OpenDataTable(DATA_TABLE_NAME);
		}
		
		//==================================================
		private void OpenDataTable(string DataTableName)
		{
			// Any table still open is replaced, not added.
			m_MyDataTable                   = new DataTable(DataTableName);
		}

		//==================================================
		protected void AddColumnsHeader(ArrayList Columns)
		{
            int			Start;

			//---------------------------------------
			m_MyDataTable.Columns.Add(COLUMN_RESPONSE_IN_ROW);

			// If the list already begins with the caption column name, skip it, since that column
			// was just added; e.g. ["CaptionX","A","B"] gives columns CaptionX, "1", "2" and
			// captions A, B.
			if(Columns[0].ToString() == COLUMN_RESPONSE_IN_ROW)
				Start = 1;
			else
				Start = 0;
			
			for(int i = Start; i < Columns.Count; i++)
			{
				m_arrCaptionInCol.Add(Columns[i].ToString());
				m_MyDataTable.Columns.Add(i.ToString()); // use a numeric binding value instead of caption
			}
		}

		//==================================================
		protected void AddRow(ArrayList Row)
		{
			// The first element is the row caption; the rest fill the value columns in order.
			m_arrCaptionInRow.Add(Row[0].ToString());
			m_MyDataTable.Rows.Add(Row.ToArray());
		}
		
		//==================================================
		protected void CloseDataTable()
		{
			// The finished table joins the dataset and the open reference is cleared, so a new
			// table needs another OpenDataTable.
			m_MyData.Tables.Add(m_MyDataTable);

			m_MyDataTable = null;
		}
		#endregion
		//-------------------------------------------------
		protected void SetException(Exception ex)
		{
			m_MyLastException = ex;
		}
	}
}
