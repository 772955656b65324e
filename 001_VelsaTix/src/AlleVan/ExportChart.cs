/*
 * Serializable description of one chart in an export grid: an anchor cell with row and column
 * spans, a data range given by begin and end rows and columns, an optional image file path and a
 * chart template. The two span setters clamp values below 1 up to 1. Every other property stores
 * its value as given, so nothing here relates the begin values to the end values.
 */
using System;

using DranoRo;

namespace AlleVan
{
	[Serializable]
	public class ExportChart : IExportChart
	{
		#region Variable declaration
		int m_nRowIndex;
		/// <summary>
		/// Spans start at 1, so a new chart covers exactly its anchor cell until told otherwise.
		/// </summary>
		int m_nRowSpan = 1;
		int m_nColumnIndex;
		int m_nColSpan = 1;
		int m_nBeginDataRow;
		int m_nEndDataRow;
		int m_nBeginDataColumn;
		int m_nEndDataColumn;
		bool m_isUseImageFile;
		string m_strImageFilePath = string.Empty;
		IChartTemplate m_MyTemplate;
		#endregion

		#region Public constructor(s)
		public ExportChart() {}
		#endregion

		#region Properties 
		public int RowIndex 
		{
			get => this.m_nRowIndex;
			set => this.m_nRowIndex = value;
		}
		
		public int Rowspan
		{
			get => this.m_nRowSpan;
			set 
			{
				// Zero or negative spans become 1. ExportDataCell handles this case differently:
				// it ignores such values and keeps its previous span.
				if (value < 1)
					this.m_nRowSpan = 1;
				else
					this.m_nRowSpan = value;
			}
		}

		public int ColumnIndex 
		{
			get => this.m_nColumnIndex;
			set => this.m_nColumnIndex = value;
		}
		
		public int Colspan
		{
			get => this.m_nColSpan;
			set 
			{
				if (value < 1)
					this.m_nColSpan = 1;
				else
					this.m_nColSpan = value;
			}
		}

		public int BeginDataRow 
		{
			get => this.m_nBeginDataRow;
			set => this.m_nBeginDataRow = value;
		}
		
		public int EndDataRow 
		{
			get => this.m_nEndDataRow;
			set => this.m_nEndDataRow = value;
		}
		
		public int BeginDataColumn
		{
			get => this.m_nBeginDataColumn;
			set => this.m_nBeginDataColumn = value;
		}
		
		public int EndDataColumn 
		{
			get => this.m_nEndDataColumn;
			set => this.m_nEndDataColumn = value;
		}
		
		/// <summary>
		/// Only a flag; the path in ImageFilePath is stored separately and defaults to an empty
		/// string.
		/// </summary>
		public bool IsImageFile
		{
			get => this.m_isUseImageFile;
			set => this.m_isUseImageFile = value;
		}

		public string ImageFilePath 
		{
			get => this.m_strImageFilePath;
			set => this.m_strImageFilePath = value;
		}
		
		public IChartTemplate Template
		{
			get => this.m_MyTemplate;
			set => this.m_MyTemplate = value;
		}
		#endregion
	}
}
