/*
 * One cell of an export table. It holds a value, its grid position and spans, a flag to force the
 * value to text, CSS styles, a property hashtable and a hyperlink. ExportDataTable's row Add
 * assigns RowIndex and ColumnIndex and reads the spans to mark the grid cells the cell covers.
 * Spans must therefore be set before the cell is added to a row. The nested hyperlink type either
 * points to an external URL or to a table name plus a target row and cell index.
 */
using System;
using System.Collections;

using EvnoTec;

namespace AlleVan
{
	[Serializable]
	public class ExportDataCell : IExportDataCell
	{
		#region Helps classes
		/// <summary>
		/// The URL constructor is the only one that sets IsExternal to true. The table constructor
		/// stores the table name in Target and leaves IsExternal false.
		/// </summary>
		[Serializable]
		private class ExportHyperlink : IExportHyperLink
		{
			#region Variable(s)
			private bool m_IsExternal = false;
			private int m_nTargetRowIndex;
			private int m_nTargetCellIndex;
			private string m_strTarget = string.Empty;
			#endregion

			public ExportHyperlink() {}

			public ExportHyperlink(string Url)
			{
				this.m_strTarget = Url;
				this.m_IsExternal = true;
			}

			public ExportHyperlink(string TableName , int TargetRowIndex, int TargetCellIndex)
			{
				this.m_strTarget = TableName;
				this.m_nTargetRowIndex = TargetRowIndex;
				this.m_nTargetCellIndex = TargetCellIndex;
			}

			#region Properties
			public string Target 
			{
				get => this.m_strTarget;
				set => this.m_strTarget = value;
			}
			
			public bool IsExternal 
			{
				get => this.m_IsExternal;
				set => this.m_IsExternal = value;
			}

			public int TargetRowIndex
			{
				get => this.m_nTargetRowIndex;
				set => this.m_nTargetRowIndex = value;
			}
			
			public int TargetCellIndex
			{
				get => this.m_nTargetCellIndex;
				set => this.m_nTargetCellIndex = value;
			}
			#endregion
		}
		#endregion

		#region Variable declaration
		object m_oValue;
		int m_nColSpan = 1;
		int m_nRowSpan = 1;
		int m_nColIndex;
		int m_nRowIndex;
		bool m_isForceValueAsText;
		CSSSelectorsAgregator m_CSSStyles = new CSSSelectorsAgregator();
		Hashtable m_MyProperties = new Hashtable();
		/// <summary>
		/// Each cell starts with an empty, non-external hyperlink, so Hyperlink is not null unless
		/// a caller sets it to null.
		/// </summary>
		IExportHyperLink m_MyHyperlink = new ExportHyperlink();
		#endregion

		#region Constructors
		/// <summary>
		/// The default value is an empty string rather than null.
		/// </summary>
		public ExportDataCell()
		{
			this.m_oValue = string.Empty;
		}
        

		public ExportDataCell(object Value)
		{
			this.m_oValue = Value;
		}

		#endregion

		#region IDataCell Membres
		public object Value
		{
			get { return this.m_oValue; }
			set { this.m_oValue = value; }
		}
		public bool ForceValueAsText
		{
			get => this.m_isForceValueAsText;
			set => this.m_isForceValueAsText = value;
		}

		/// <summary>
		/// Overwritten by ExportDataRow.Add when the cell is placed, so a value set beforehand is
		/// lost.
		/// </summary>
		public int ColumnIndex
		{
			get	{ return this.m_nColIndex; }
			set	{ this.m_nColIndex = value;	}
		}

		public int RowIndex	
		{
			get	{ return this.m_nRowIndex; }
			set	{ this.m_nRowIndex = value;	}
		}

		public int Colspan 
		{
			get => this.m_nColSpan;
			set
			{
				// Values below 1 are ignored and the previous span stays: setting 3 and then 0
				// leaves 3.
				if (value < 1) return;
				this.m_nColSpan = value;
			}
		}
		
		public int Rowspan 
		{
			get => this.m_nRowSpan;
			set
			{
				if (value < 1) return;
				this.m_nRowSpan = value;
			}
		}

		public CSSSelectorsAgregator CSSStyles
		{
			get	{ return this.m_CSSStyles; }
			set	{ this.m_CSSStyles = value; }
		}
		public Hashtable Properties
		{
			get	{ return this.m_MyProperties; }
			set	{ this.m_MyProperties = value; }
		}

		public IExportHyperLink Hyperlink
		{
			get	{ return this.m_MyHyperlink; }
			set	{ this.m_MyHyperlink = value; }
		}
		#endregion
	}
}
