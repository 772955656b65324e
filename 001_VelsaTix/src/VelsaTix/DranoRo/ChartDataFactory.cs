/*
 * Creates chart data objects: empty, taken over from a builder, or built by streaming an XML file
 * through a parser into a ChartDataBuilder. The builder acts as a state machine over the nodes.
 * Header, footer, title and question-caption nodes write straight into the result context. A "def"
 * element collects column captions from "c" children and row captions from "r" children, then
 * emits the column headers when it closes. A "data" element collects "c" cells, grouping them into
 * a table row whenever the row id changes and formatting numeric values by calculation type. Open
 * must come before Append, and Close adds the table to the dataset.
 */
using System;
using System.Collections;
using System.IO;
using EvroZo;
using MelveZo;
using VelsaTix.Analysis.XTab;

namespace VelsaTix.DranoRo
{
	//==========================================================
	public sealed class ChartDataFactory
	{
		//------------------------------------------------------
		public static IChartData FromXmlFile(string FileName, IXTabResultContext Context)
		{
			return new ChartData(FileName, Context);
		}

		//------------------------------------------------------
		public static IChartData FromDataBuilder(ChartDataBase Builder)
		{
			return new ChartData(Builder);
		}

		//------------------------------------------------------
		public static IChartDataBuilder GetChartDataBuilder(IXTabResultContext Context)
		{
			return new ChartDataBuilder(Context);
		}

		//------------------------------------------------------
		public static IChartData GetChartData()
		{
			return new ChartData();
		}

		//------------------------------------------------------
		//				From ChartData serialized into an XML Document
		//------------------------------------------------------
		private class ChartData: ChartDataBase
		{

            public ChartData()
            {
            }

			//-------------------------------------------
			public ChartData(string FileName, IXTabResultContext Context)
			{	
				// A missing file or parser leaves an empty dataset, with the error available
				// through LastException.
				LoadXml(FileName, Context);
			}
			
			public ChartData(ChartDataBase Builder)
			{
				Init(Builder);
			}

			//-------------------------------------------
			private void LoadXml(string FileName, IXTabResultContext Context)
			{
				if(!File.Exists(FileName))
				{
					SetException(new Exception("The file '" + FileName + "' doesn't exist."));
					return;
				}
	
				IXmlParser Parser = XmlParserFactory.CreateFromFile(FileName);
			
				if(Parser == null)
				{
					SetException(new Exception("Cannot obtain the parser"));
					return;
				}

				// A null context is replaced inside the builder's constructor.
				ChartDataBuilder Builder = new ChartDataBuilder(Context);

				Builder.Open();
				while(Parser.MoveNext())
				{
					Builder.Append(Parser.Current);
				};
				Builder.Close();

				// This instance takes over the builder's dataset and caption lists.
				Init(Builder);
			}
	
		}

		private class ChartDataBuilder: ChartDataBase, IChartDataBuilder
		{
			//--------------------------------------------
			private bool			m_IsWritingChartDef;
			/// <summary>
			/// Flags for whether the parser is currently inside a def or a data element.
			/// </summary>
			private bool			m_IsWritingChartData;

			/// <summary>
			/// Column captions gathered inside def; they start with the caption column name so
			/// AddColumnsHeader skips it.
			/// </summary>
			private ArrayList		m_arrColumnsHeader;
			/// <summary>
			/// Maps row id to row caption.
			/// </summary>
			private Hashtable		m_MyRowHeader;
			/// <summary>
			/// Row id of the previous cell, used to detect where a row ends.
			/// </summary>
			private int				m_nLastRowId;
			/// <summary>
			/// Cells of the row being collected; null until the first cell of a data block.
			/// </summary>
			private ArrayList		m_arrRow;
			
			//--------------------------------------------
			public ChartDataBuilder(IXTabResultContext Context)
			{
				//
				// note: this contructor is using only for response builder (chart with no XTab context)
				//
				if(Context == null)
				{
					// Used when no cross-tab context is supplied, so the header and title setters
					// always have a target.
					this.Context = XTabFactory.GetResultContext();
				}
				else
					this.Context = Context;
			}

			//--------------------------------------------
			public void Open()
			{
				OpenDataTable();
			}

			//--------------------------------------------
			public void Append(IXmlNode Node)
			{
				// Named nodes are matched first, whatever the flags; other nodes go to the def or
				// data handler, with def taking priority.
				if(Node.Name == "h")
				{
					Context.Headers.Headers.Left	 = Node.Attributes["l"].Value;
					Context.Headers.Headers.Center = Node.Attributes["c"].Value;
					Context.Headers.Headers.Right	 = Node.Attributes["r"].Value;
					return;
				}

				if(Node.Name == "f")
				{
					Context.Headers.Footers.Left	 = Node.Attributes["l"].Value;
					Context.Headers.Footers.Center = Node.Attributes["c"].Value;
					Context.Headers.Footers.Right	 = Node.Attributes["r"].Value;
					return;
				}

				if(Node.Name == "t")
				{
					Context.Title = Node.Attributes["c"].Value;
					return;
				}
	
				if(Node.Name == "qRow")
				{
					Context.CaptionOfQuestion.Row = Node.Attributes["c"].Value;
					return;
				}

				if(Node.Name == "qCol")
				{
					Context.CaptionOfQuestion.Column = Node.Attributes["c"].Value;
					return;
				}

				if(Node.Name == "def")
				{
					SetDefinition(Node);
					return;
				}

				if(Node.Name == "data")
				{
					SetData(Node);
					return;
				}


				if(m_IsWritingChartDef)
				{
					SetInnerDefinition(Node);
					return;
				}

				if(m_IsWritingChartData)
				{
					SetInnerData(Node);
					return;
				}
			}

			//--------------------------------------------
			public void Close()
			{
				CloseDataTable();
			}
			
			//----------------------------------
			private void SetDefinition(IXmlNode Node)
			{
				// The start tag resets the caption state; the end tag emits the headers, which
				// needs Open to have been called first.
				if(Node.Type == eXmlNodeType.Element)
				{
					m_IsWritingChartDef = true;
					m_arrColumnsHeader = new ArrayList();
					m_arrColumnsHeader.Add(COLUMN_RESPONSE_IN_ROW);
					m_MyRowHeader	= new Hashtable();
				}
				else if(Node.Type == eXmlNodeType.EndElement)
				{
					AddColumnsHeader(m_arrColumnsHeader);
					m_IsWritingChartDef = false;
				}
			}

			//----------------------------------
			private void SetInnerDefinition(IXmlNode Node)
			{
				//--------------------------------------------
				if(Node.Name == "c")			
				{
					// The column caption comes from the "c" attribute of each "c" node.
					m_arrColumnsHeader.Add(Node.Attributes["c"].Value);
					return;
				}

				//--------------------------------------------
				if(Node.Name == "r")	
				{
					int RowId	= Converter.ToInt(Node.Attributes["id"].Value);
					string RowCaption = Node.Attributes["c"].Value;

					// For duplicate row ids the first caption is kept.
					if(!m_MyRowHeader.ContainsKey(RowId))
					{
						m_MyRowHeader.Add(RowId, RowCaption);
					}
					return;
				}
	
			}

			//----------------------------------
			private void SetData(IXmlNode Node)
			{
				//-----------------------------------
				if(Node.Type == eXmlNodeType.Element)
				{
					m_IsWritingChartData = true;
					// Row ids are tracked afresh for each data block.
					m_nLastRowId = 0;
				}
				else if(Node.Type == eXmlNodeType.EndElement)
				{
					// Flushes the last pending row, since rows are otherwise only written when the
					// next row starts.
					if(m_arrRow != null)
						AddRow(m_arrRow);
					m_arrRow = null;
					m_IsWritingChartData = false;
				}
			}

			//----------------------------------
			private void SetInnerData(IXmlNode Node)
			{
				// Within data, only "c" cells are used.
				if(Node.Name != "c")
					return;

				//-----------------------------------
				int RowId = Converter.ToInt(Node.Attributes["r"].Value);
				
				// A new row starts whenever the id differs from the previous cell's, so cells of a
				// row must be contiguous; e.g. ids 1,1,2,1 produce three rows.
				if((m_arrRow == null) || (RowId != m_nLastRowId))
				{
					if(m_arrRow != null)
						AddRow(m_arrRow);

					m_arrRow		= new ArrayList();

					// A row id with no caption from def gets an empty caption.
					if(m_MyRowHeader.ContainsKey(RowId))
						m_arrRow.Add(m_MyRowHeader[RowId].ToString());
					else
						m_arrRow.Add(string.Empty);
				}

				//-----------------------------------
				string Value				= Node.Attributes["v"].Value;

				// apply the NumberFormatting
				if(MathUsefull.IsNumber(Value) && Node.Attributes.Contains("calcId"))
				{

					// Numeric cells with a calcId are formatted as count, percentage or other; all
					// other values stay as they are.
					int CalcId = Converter.ToInt(Node.Attributes["calcId"].Value);

					if(global::Analysis.XTab.CalculationFactory.IsCount(CalcId))
						Value 	= Context.NumberFormattings.Count.Format(Value);
					else if(global::Analysis.XTab.CalculationFactory.IsPercentage(CalcId))
						Value 	= Context.NumberFormattings.Percentage.Format(Value);
					else
						Value 	= Context.NumberFormattings.Other.Format(Value);
				}

				// Values are appended in file order, so they must follow the column order.
				m_arrRow.Add(Value);
				//----------------------------------------

				m_nLastRowId = RowId;
			}
		}
	}
}
