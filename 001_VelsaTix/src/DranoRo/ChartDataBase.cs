using System;
using System.Collections;
using System.Data;
using System.Xml;

using EvroZo;
using MelveZo;


namespace DranoRo
{
	#region Class Chart
	/// <summary>
	/// Base class for the IChartData interface.
	/// Implementation shared by the ChartData and the ChartDataBuilder
	/// </summary>
	public abstract class ChartDataBase : IChartData, MelveZo.IExceptionnable
	{
		#region Declarations
		/// <summary>
		/// The name of the DataSet object containing the chart data
		/// </summary>
		public const string DATA_SET_NAME = "ChartData";
		/// <summary>
		/// The name of the table containing the chart data.
		/// </summary>
		public const string DATA_TABLE_NAME = "Chart";

		/// <summary>
		/// The name of the table containing the chart's note properties.
		/// </summary>
		public const string DATA_TABLE_PROPERTIES = "Properties";

		/// <summary>
		/// Id of the caption of the response in row.
		/// </summary>
		public const string COLUMN_RESPONSE_IN_ROW = "CaptionX";
		/// <summary>
		/// Id of a data column
		/// </summary>
		public const string COLUMN_VALUE = "Value";

		private DataSet m_MyData = new DataSet( DATA_SET_NAME );
		private DataTable m_MyDataTable;
		private ArrayList m_arrCaptionInCol = new ArrayList();
		private ArrayList m_arrCaptionInRow = new ArrayList();

		#endregion

		private IInterpreter m_MyInterpreter;
		private Analysis.XTab.IXTabResultContext m_MyContext;
		private Exception m_MyLastException;

		/// <summary>
		/// Take over the data, captions and context of another chart data object.
		/// </summary>
		/// <param name="Builder">the object whose data is taken over</param>
		protected void Init( ChartDataBase Builder )
		{
			// References are shared, not copied, so later changes to the builder's captions or
			// DataSet show up here as well.
			m_arrCaptionInCol = Builder.m_arrCaptionInCol;
			m_arrCaptionInRow = Builder.m_arrCaptionInRow;
			m_MyData = Builder.m_MyData;
			m_MyContext = Builder.m_MyContext;
		}
		
		#region Public properties
		/// <summary>
		/// Dataset containing the Chart's data
		/// </summary>
		public System.Data.DataSet Data { get{ return m_MyData; } }

		/// <summary>
		/// true if the chart data is a matrix. otherwise false.
		/// </summary>
		public bool IsCrossTab()
		{
			// Single-row or single-column data is not a matrix. Empty caption lists count as a
			// cross-tab, because neither count equals 1.
			return ! ( m_arrCaptionInCol.Count == 1 || m_arrCaptionInRow.Count == 1 );
		}
		/// <summary>
		/// The caption of the elements in each row.
		/// </summary>
		public ArrayList CaptionsInRow { get{ return m_arrCaptionInRow; } }
		/// <summary>
		/// The caption of the elements in each column.
		/// </summary>
		public ArrayList CaptionsInCol { get{ return m_arrCaptionInCol; } }

		/// <summary>
		/// retrieves the value of the cell at the specified RowIndex and ColIndex.
		/// </summary>
		/// <param name="RowIndex">the 0-based index of the row</param>
		/// <param name="ColIndex">the 0-based index of the column</param>
		public string GetData( int RowIndex, int ColIndex )
		{
			// Column 0 holds the row caption, so cell columns start at 1. For example, ColIndex 0
			// reads table column 1.
			return (string)Data.Tables[ DATA_TABLE_NAME ].Rows[ RowIndex ][ ColIndex + 1 ];
		}

		/// <summary>
		/// retrieves the properties of the cell at the specified RowIndex and ColIndex.
		/// </summary>
		/// <param name="RowIndex">the 0-based index of the row</param>
		/// <param name="ColIndex">the 0-based index of the column</param>
		public string GetDataProperties( int RowIndex, int ColIndex )
		{
			// DataSet.Tables returns null for an unknown table name, so a chart with no properties
			// table yields an empty string.
			if( Data.Tables[ DATA_TABLE_PROPERTIES ] == null )
			{
				return string.Empty;
			}
			if( Data.Tables[ DATA_TABLE_PROPERTIES ].Rows[ RowIndex ] == null )
			{
				return string.Empty;
			}
			if( Data.Tables[ DATA_TABLE_PROPERTIES ].Rows[ RowIndex ][ ColIndex + 1 ] == null )
			{
				return string.Empty;
			}
			return Data.Tables[ DATA_TABLE_PROPERTIES ].Rows[ RowIndex ][ ColIndex + 1 ].ToString();
		}

		/// <summary>
		/// retrieves the link href from the properties of the cell at the specified RowIndex and ColIndex.
		/// </summary>
		/// <param name="RowIndex">the 0-based index of the row</param>
		/// <param name="ColIndex">the 0-based index of the column</param>
		public string GetHrefProperty( int RowIndex, int ColIndex )
		{
			// The properties cell holds an XML fragment whose root element's children carry
			// name/value attributes.
			string sXml = GetDataProperties( RowIndex, ColIndex );
			if( sXml == string.Empty )
			{
				return string.Empty;
			}
			XmlDocument xmldoc = new XmlDocument();
			// With no resolver, no external entities or DTDs are fetched while parsing the cell's
			// XML.
			xmldoc.XmlResolver = null;
			xmldoc.LoadXml( sXml );
			// The first child whose name attribute is the link name wins, and later duplicates are
			// ignored.
			for( int nProperty = 0; nProperty < xmldoc.DocumentElement.ChildNodes.Count; nProperty++ )
			{
				XmlNode node = xmldoc.DocumentElement.ChildNodes[ nProperty ];
				if( node.Attributes[ eXmlDataDef.ATT_NAME ].Value == eXmlDataDef.NAME_LINK )
				{
					return node.Attributes[ eXmlDataDef.ATT_VALUE ].Value;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Interpret the keywords in the string based on the Context
		/// </summary>
		/// <param name="Text">the sting to interpret</param>
		public string Interpret( string Text )
		{
			// Without a context the text is returned unchanged, and no interpreter is created.
			if( m_MyContext == null )
			{
				return Text;
			}
			// The interpreter is created on first use and then reused for every later call.
			if( m_MyInterpreter == null )
			{   
				m_MyInterpreter = KeywordsInterpreterFactory.GetXTabResultInterpreter();
			}
			// The shared context's Input is overwritten on each call, so calls must not overlap on
			// the same object.
			m_MyContext.Input = Text;
			IContext context = m_MyInterpreter.Interpret( m_MyContext );
			return context.Output.ToString();
		}
		#endregion

		#region Protected properties and functions

		/// <summary>
		/// The context used to retrieve the title and header info and to format the numbers.
		/// </summary>
		protected Analysis.XTab.IXTabResultContext Context
		{
			get{ return m_MyContext; }
			set{ m_MyContext = value; }
		}
		#endregion

		#region Data table construction

		/// <summary>
		/// Open the DataSet containing the chart data and properties.
		/// </summary>
		protected void OpenDataTable()
		{
			OpenDataTable( DATA_TABLE_NAME );
		}
		/// <summary>
		/// Open the DataSet containing the chart data and properties.
		/// </summary>
		/// <param name="DataTableName">name of the table</param>
		private void OpenDataTable( string DataTableName )
		{
			// Rows and columns are built on this table, which joins the DataSet only in
			// CloseDataTable.
			m_MyDataTable = new DataTable( DataTableName );
		}

		/// <summary>
		/// Build the column identifiers(caption) based on the array list
		/// and add them to the data table.
		/// </summary>
		/// <param name="Columns">An array list containing the column caption in the order of the columns.</param>
		protected void AddColumnsHeader( ArrayList Columns )
		{
			int nFirstItemToStoreInCol = 0;
			// The caption column is always added first, so data columns come after it.
			m_MyDataTable.Columns.Add( COLUMN_RESPONSE_IN_ROW );
			// A leading caption marker is skipped so that it is not also recorded as a column
			// caption. For example, ["CaptionX","Yes","No"] gives columns CaptionX, "1", "2" and
			// captions Yes, No.
			if( Columns[ 0 ].ToString() == COLUMN_RESPONSE_IN_ROW )
			{
				nFirstItemToStoreInCol = 1;	//first column contain the captions in row
			}
			for( int iCaption = nFirstItemToStoreInCol; iCaption < Columns.Count; iCaption++ )
			{
				m_arrCaptionInCol.Add( Columns[ iCaption ].ToString() );
				m_MyDataTable.Columns.Add( iCaption.ToString() );
			}
		}

		/// <summary>
		/// Set the column based on an array list and add them to the data table.
		/// </summary>
		/// <param name="Row">An array list</param>
		protected void AddRow( ArrayList Row )
		{
			// Element 0 of the row is its caption. The remaining elements fill the data columns in
			// order, so a row may not hold more values than there are columns.
			m_arrCaptionInRow.Add( Row[ 0 ].ToString() );
			m_MyDataTable.Rows.Add( Row .ToArray() );
		}

		/// <summary>
		/// Close the DataSet containing the chart data.
		/// </summary>
		protected void CloseDataTable()
		{
			// The table becomes visible through Data only here, and the working reference is
			// cleared so that a new table must be opened before rows are added again.
			m_MyData.Tables.Add( m_MyDataTable );
			m_MyDataTable = null;
		}
		#endregion
		#region IChartData Implementation

		/// <summary>
		/// Exception which occurred during the last function called.
		/// </summary>
		public Exception LastException { get{ return m_MyLastException; } }

		#endregion

		#region MelveZo.IExceptionnable Membres

		/// <summary>
		/// Set the latest exception
		/// </summary>
		/// <param name="ex">The latest exception</param>
		protected void SetException( Exception ex )
		{
			m_MyLastException = ex;
		}
		#endregion
	}
	#endregion
}
