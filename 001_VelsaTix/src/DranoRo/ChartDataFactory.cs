using System;
using System.Collections;
using System.IO;


using MelveZo;
using EvroZo;
using Analysis.XTab;

namespace DranoRo
{
	/// <summary>
	/// Summary description for ChartDataFactory.
	/// </summary>
	public sealed class ChartDataFactory
	{
		/// <summary>
		/// Create the IChartData using an xml file.
		/// </summary>
		/// <param name="FileName">name of the chart xml file.</param>
		/// <param name="Context">the context used to retrieve the title and header info and to format the numbers.</param>
		public static IChartData FromXmlFile( string FileName, IXTabResultContext Context )
		{
			return new ChartData( FileName, Context );
		}

		/// <summary>
		/// Create the IChartData using the underlying data builder.
		/// </summary>
		/// <param name="Builder">IChartDataBuilder used to create the data</param>
		public static IChartData FromDataBuilder( ChartDataBase Builder )
		{
			return new ChartData( Builder );
		}

		/// <summary>
		/// Create an IChartDataBuilder object.
		/// </summary>
		/// <param name="Context">the context used to retrieve the title and header info and to format the numbers.</param>
		public static IChartDataBuilder GetChartDataBuilder( IXTabResultContext Context )
		{
			return new ChartDataBuilder( Context );
		}
		/// <summary>
		/// Create an IChartData object that can be used to write a chart data.
		/// </summary>
		public static IChartData GetChartData()
		{
			return new ChartData();
		}


		#region ChartData - Class ChartData
		private class ChartData : ChartDataBase
		{
			public ChartData()
			{
			}
			public ChartData( string FileName, IXTabResultContext Context )
			{
				LoadXml( FileName, Context );
			}
			public ChartData( ChartDataBase Builder )
			{
				Init( Builder );
			}

			private void LoadXml( string FileName, IXTabResultContext Context )
			{
				// Load failures are reported through LastException instead of being thrown, and
				// the object keeps its empty DataSet.
				if( ! File.Exists( FileName ) )
				{
					SetException( new Exception( "The file '" + FileName + "' doesn't exist." ) );
					return;
				}
				IXmlParser myParser = XmlParserFactory.CreateFromFile( FileName );
				if( myParser == null )
				{
					SetException( new Exception( "Cannot obtain the parser" ) );
					return;
				}
				ChartDataBuilder myBuilder = new ChartDataBuilder( Context );
				// The builder must be opened before nodes are appended and closed before Init, or
				// the table never reaches the DataSet.
				myBuilder.Open();
				while( myParser.MoveNext() )
				{
					myBuilder.Append( myParser.Current );
				}
				myBuilder.Close();
				Init( myBuilder );
			}
		}

		#endregion

		#region ChartDataBuilder - Class ChartDataBuilder
		/// <summary>
		/// Helper class used to helper class to get the raw chart ready to set in the XTabChart class
		/// </summary>
		private class ChartDataBuilder : ChartDataBase, IChartDataBuilder
		{
			private bool m_IsWritingChartDef;
			private bool m_IsWritingChartData;
			private ArrayList m_arrColumnsHeader;
			private Hashtable m_MyRowHeader; //used to associate the row header (index,caption)
			private int m_nLastRowId;
			private ArrayList m_arrRow;

			/// <summary>
			/// Build a ChartDataBuilder using a context.  If Context is null a XTabResultContext
			/// using default values (1 decimal after point, 'x' for missing values and no headers/footers)
			/// will be put in place.
			/// </summary>
			/// <param name="Context">An XTabResultContext object or null</param>
			public ChartDataBuilder( IXTabResultContext Context )
			{
				if( Context == null )
				{
					// Without a context, a default one supplies the headers and number formats
					// used below.
					this.Context = XTabFactory.GetResultContext();
				}
				else
				{
					this.Context = Context;
				}
			}

			#region public IChartDataBuilder functions
			/// <summary>
			/// Start the construction of the chart data
			/// </summary>
			public void Open()
			{
				OpenDataTable();
			}

			/// <summary>
			/// Append a new node received via an MelveZo.IXmlParser
			/// </summary>
			/// <param name="Node">An MelveZo.IXmlParser</param>
			public void Append( IXmlNode Node )
			{
				// Named nodes are matched first. A "c" or "r" node reaches the def or data
				// handlers only when it has none of these names, and only while inside the
				// matching section.
				if( Node.Name == "h" )
				{
					// The left, center and right attributes are read unconditionally, so each must
					// be present.
					Context.Headers.Headers.Left = Node.Attributes[ "l" ].Value;
					Context.Headers.Headers.Center = Node.Attributes[ "c" ].Value;
					Context.Headers.Headers.Right = Node.Attributes[ "r" ].Value;
				}
				else if( Node.Name == "f" )
				{
					Context.Headers.Footers.Left = Node.Attributes[ "l" ].Value;
					Context.Headers.Footers.Center = Node.Attributes[ "c" ].Value;
					Context.Headers.Footers.Right = Node.Attributes[ "r" ].Value;
				}
				else if( Node.Name == "t" )
				{
					Context.Title = Node.Attributes[ "c" ].Value;
				}
				else if( Node.Name == "qRow" )
				{
					Context.CaptionOfQuestion.Row = Node.Attributes[ "c" ].Value;
				}
				else if( Node.Name == "qCol" )
				{
					Context.CaptionOfQuestion.Column = Node.Attributes[ "c" ].Value;
				}
				else if( Node.Name == "def" )
				{
					SetDefinition( Node );
				}
				else if( Node.Name == "data" )
				{
					SetData( Node );
				}
				else if( m_IsWritingChartDef )
				{
					SetInnerDefinition( Node );
				}
				else if( m_IsWritingChartData )
				{
					SetInnerData( Node );
				}
			}

			/// <summary>
			/// End the construction of the chart data
			/// </summary>
			public void Close()
			{
				CloseDataTable();
			}
			#endregion

			#region private functions
			private void SetDefinition( IXmlNode Node )
			{
				// The start tag resets the column and row captions. The end tag commits the
				// columns, so "def" must come before "data".
				if( Node.Type == eXmlNodeType.Element )
				{
					m_IsWritingChartDef = true;
					m_arrColumnsHeader = new ArrayList();
					// The caption marker leads the list so that AddColumnsHeader reserves column 0
					// for row captions.
					m_arrColumnsHeader.Add( COLUMN_RESPONSE_IN_ROW );
					m_MyRowHeader = new Hashtable();
				}
				else if( Node.Type == eXmlNodeType.EndElement )
				{
					AddColumnsHeader( m_arrColumnsHeader );
					m_IsWritingChartDef = false;
				}
			}

			private void SetInnerDefinition( IXmlNode Node )
			{
				if( Node.Name == "c" )
				{
					m_arrColumnsHeader.Add( Node.Attributes[ "c" ].Value );
				}
				else if( Node.Name == "r" )
				{
					int nRowId = Converter.ToInt( Node.Attributes[ "id" ].Value );
					string sRowCaption = Node.Attributes[ "c" ].Value;
					// A repeated row id keeps its first caption.
					if( ! m_MyRowHeader.ContainsKey( nRowId ) )
					{
						m_MyRowHeader.Add( nRowId, sRowCaption );
					}
				}
			}

			private void SetData( IXmlNode Node )
			{
				if( Node.Type == eXmlNodeType.Element )
				{
					m_IsWritingChartData = true;
					// This starts at 0, but a row is still started for the first cell because
					// m_arrRow is null at that point.
					m_nLastRowId = 0;	//id of the row currently parsed, minus 1
				}
				else if( Node.Type == eXmlNodeType.EndElement )
				{
					// The last row is only added when the data element closes, since rows are
					// otherwise flushed when the next row id appears.
					if( m_arrRow != null )
					{
						AddRow( m_arrRow );
					}
					m_arrRow = null;
					m_IsWritingChartData = false;
				}
			}

			private void SetInnerData( IXmlNode Node )
			{
				if( Node.Name != "c" )
				{
					return;
				}
				int nRowId = Converter.ToInt( Node.Attributes[ "r" ].Value );
				// Cells are grouped by consecutive row ids. Ids 1,1,2,1 give three rows, because
				// returning to id 1 starts a new row.
				if( m_arrRow == null || nRowId != m_nLastRowId )
				{
					if( m_arrRow != null )
					{
						AddRow( m_arrRow );
					}
					m_arrRow = new ArrayList();
					// A row id with no caption in the definition gets an empty caption, so the
					// cells stay aligned with their columns.
					if( m_MyRowHeader.ContainsKey( nRowId ) )
					{
						m_arrRow.Add( m_MyRowHeader[ nRowId ].ToString() );
					}
					else
					{
						m_arrRow.Add( string.Empty );
					}
				}
				string sCell = Node.Attributes["v"].Value;
				// Only numeric values that carry a calcId are formatted. Other values are stored
				// exactly as given.
				if( MathUsefull.IsNumber( sCell ) )
				{
					if( Node.Attributes.Contains( "calcId" ) )
					{
						int nCalc = Converter.ToInt( Node.Attributes[ "calcId" ].Value );
						if( CalculationFactory.IsCount( nCalc ) )
						{
							sCell = Context.NumberFormattings.Count.Format( sCell );
						}
						else if( CalculationFactory.IsPercentage( nCalc ) )
						{
							sCell = Context.NumberFormattings.Percentage.Format( sCell );
						}
						else
						{
							sCell = Context.NumberFormattings.Other.Format( sCell );
						}
					}
				}
				m_arrRow.Add( sCell );
				m_nLastRowId = nRowId;
			}
			#endregion
		}
		#endregion

	}
}
