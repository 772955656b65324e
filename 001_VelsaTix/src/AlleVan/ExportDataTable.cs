/*
 * Builds a grid-shaped export table in which cells may span rows and columns. NewRow appends a
 * row, and each row's Add places a cell at the first free column at or after a per-row cursor.
 * Cells that span more than one grid cell record every covered position in a "row:col" hashtable
 * shared through the table. Cell placement also grows the column collection. Charts live in a
 * separate list, and SaveToDisk and LoadFromDisk hand the whole table to a SerializerBase
 * subclass.
 */
using System;
using System.Collections;

using MelveZo;

namespace AlleVan
{
	[Serializable]
	public class ExportDataTable : IExportDataTable
	{
		#region Helps classes
		[Serializable]
		private class ExportDataRow : IExportDataRow
		{
			#region Variables
			/// <summary>
			/// Column cursor for this row: the exclusive end column of the last cell added, or 0
			/// for an empty row.
			/// </summary>
			private int m_nNextPotentialIndex = 0;
			private int m_nRowIndex;
			private IExportDataTable m_MyTable;
			private ArrayList m_arrColumns = new ArrayList();
			#endregion
		
			#region Constructor
			public ExportDataRow(IExportDataTable DataTable, int RowIndex)
			{
				this.m_MyTable = DataTable;
				this.m_nRowIndex = RowIndex;
			}
			#endregion
		
			#region private methods
			/// <summary>
			/// Scans right from the cursor while the table reports the position as used. Example:
			/// row 0 holds a 2x2 cell at column 0, which marks (1,0) and (1,1), so the first Add on
			/// row 1 lands at column 2.
			/// </summary>
			private int GetNextColumnIndex()
			{
				int i = this.m_nNextPotentialIndex;
				// The cast requires the owning table to be an ExportDataTable; any other
				// IExportDataTable here throws InvalidCastException.
				for(ExportDataTable Table = (ExportDataTable) this.m_MyTable; Table.IsUsed(this.m_nRowIndex, i); i++) 
					;
				return i;
			}
			#endregion
		
			#region Properties
			public IExportDataCell this[int Index] 
			{
				get { return (ExportDataCell) this.m_arrColumns[Index];	}
				// Replaces the entry only; the indices of the new cell and the used-cell map are
				// left as they were.
				set { this.m_arrColumns[Index] = value;	}
			}
			public int Index 
			{
				get	{ return this.m_nRowIndex; }
				set	{ this.m_nRowIndex = value;	}
			}

			public int Count 
			{ 
				get	{ return this.m_arrColumns.Count; }
			}
			#endregion

			#region public method
			public void Add(IExportDataCell DataCell)
			{
				int i = this.GetNextColumnIndex();

				DataCell.RowIndex = this.m_nRowIndex;
				DataCell.ColumnIndex = i;
				this.m_arrColumns.Add(DataCell);
				// A 1x1 cell is not recorded as used. The cursor already moves past it, and no
				// later row can reach it.
				if (DataCell.Rowspan > 1 || DataCell.Colspan > 1) 
				{
					int Erow = DataCell.RowIndex + DataCell.Rowspan;
					int Ecol = DataCell.ColumnIndex + DataCell.Colspan;

					for(int row = DataCell.RowIndex; row < Erow; row++) 
					{
						for(int col = DataCell.ColumnIndex; col < Ecol; col++)
						{
							this.m_MyTable.SetAsUsed(row, col);
						}
					}
				}

				// Example: a cell at column 2 with Colspan 3 moves the cursor to 5, and
				// UpdateMaxColumns(5) makes the table have at least 6 columns.
				this.m_nNextPotentialIndex = DataCell.ColumnIndex + DataCell.Colspan;
				this.m_MyTable.UpdateMaxColumns(this.m_nNextPotentialIndex);
			}
			#endregion
		}
		
		#region Collection
		[Serializable]
		private class ExportDataColumnCollection: IExportDataColumnCollection
		{
			#region Variable declaration
			private bool m_isAutoFit;
			private ArrayList m_arrColumns = new ArrayList();
			#endregion

			#region Constructor
			public ExportDataColumnCollection() {}
			#endregion

			#region Properties
			public bool AutoFit
			{
				get	{ return this.m_isAutoFit; }
				set	{ this.m_isAutoFit = value;	}
			}

			public IExportDataColumn this[int Index]
			{
				get => (IExportDataColumn) this.m_arrColumns[Index];
				set => this.m_arrColumns[Index] = value;
			}
			#endregion

			#region Public methods
			/// <summary>
			/// The new column's Index equals its position. It copies the collection's current
			/// AutoFit, so changing AutoFit later does not affect columns already created.
			/// </summary>
			public IExportDataColumn NewColumn()
			{
				int NewIndex = this.m_arrColumns.Count;
				this.m_arrColumns.Add(new ExportDataColumn(NewIndex, this.m_isAutoFit));
				return this[NewIndex];
			}
			#endregion

			public int Count 
			{ 
				get	{ return this.m_arrColumns.Count; }
			}
		}
		[Serializable]
		private class ExportDataColumn: IExportDataColumn
		{
			private bool m_isAutoFit;
			private int m_nIndex;

			#region Constructor
			public ExportDataColumn(int Index, bool IsAutoFit) 
			{
				this.m_nIndex = Index;
				this.m_isAutoFit = IsAutoFit;
			}
			#endregion

			#region	Properties
			public bool AutoFit
			{
				get	{ return this.m_isAutoFit; }
				set	{ this.m_isAutoFit = value;	}
			}

			public int Index
			{
				get => this.m_nIndex;
				set => this.m_nIndex = value;
			}
			#endregion
		}

		[Serializable]
		private class ExportChartCollection : IExportChartCollection
		{
			#region Variable declaration
			ArrayList m_arrCharts = new ArrayList();
			#endregion

			#region Constructor
			public ExportChartCollection() {}
			#endregion

			#region Public methods
			public void Add(IExportChart Chart)
			{
				this.m_arrCharts.Add(Chart);
			}
			#endregion

			#region Properties
			public IExportChart this[int Index]
			{
				get => (IExportChart) this.m_arrCharts[Index];
				set => this.m_arrCharts[Index] = value;
			}

			public int Count 
			{ 
				get	{ return this.m_arrCharts.Count; }
			}
			#endregion
		}
		#endregion

		#region Helper classes serializer
		/// <summary>
		/// Adds nothing of its own; serialization and deserialization come entirely from
		/// SerializerBase.
		/// </summary>
		private class ExportDataTableSerializer : SerializerBase<IExportDataTable>
		{
			#region Constructor
			public ExportDataTableSerializer() {}
			#endregion
		}
		#endregion
		#endregion

		#region Variables declaration
		string m_strName = string.Empty;
		ArrayList m_arrRows = new ArrayList();
		IExportDataColumnCollection m_arrColumns = new ExportDataColumnCollection();
		/// <summary>
		/// Only key presence matters; every stored value is true.
		/// </summary>
		Hashtable m_arrUsedCells = new Hashtable();
		IExportChartCollection m_arrChars = new ExportChartCollection();
		#endregion

		#region Constructor
		public ExportDataTable(string TableName)
		{
			this.m_strName = TableName;
		}
		#endregion

		#region Private method(s)
		private void Add(IExportDataRow DataRow)
		{
			this.m_arrRows.Add(DataRow);
		}

		/// <summary>
		/// Example: (1, 2) gives "1:2". The separator keeps (1, 12) and (11, 2) apart.
		/// </summary>
		private string GetCellsKey(int RowIndex, int ColumnIndex)
		{
			return RowIndex.ToString() + ":" + ColumnIndex.ToString();
		}
		#endregion

		#region Properties
		public string Name 
		{
			get => this.m_strName;
			set => this.m_strName = value;
		}
		
		public int Count 
		{ 
			get	{ return this.m_arrRows.Count; }
		}

		public IExportDataRow this[int Index]
		{
			get => (IExportDataRow) this.m_arrRows[Index];
			set => this.m_arrRows[Index] = value;
		}

		public IExportDataColumnCollection Columns 
		{
			get	{ return this.m_arrColumns;	}
			set	{ this.m_arrColumns = value; }
		}

		public IExportChartCollection Charts
		{
			get	{ return this.m_arrChars; }
			set	{ this.m_arrChars = value; }
		}
		#endregion

		#region Public method(s)
		/// <summary>
		/// Rows are numbered by creation order starting at 0. Spanning cells mark positions in
		/// later rows by number, so those rows pick up the marks when they are created and filled.
		/// </summary>
		public IExportDataRow NewRow()
		{
			int Index = this.Count;
			IExportDataRow Line = new ExportDataRow(this, Index);

			this.Add(Line);
			return this[Index];
		}

		public void SetAsUsed(int RowIndex, int ColumnIndex)
		{
			string Key = this.GetCellsKey(RowIndex, ColumnIndex);
			// Hashtable.Add throws on a duplicate key, so repeated marks of the same cell are
			// skipped.
			if (!this.m_arrUsedCells.ContainsKey(Key)) 
			{
				this.m_arrUsedCells.Add(Key, true);
			}
		}

		/// <summary>
		/// If the column count already exceeds ColumnIndex, nothing happens. Otherwise columns are
		/// added until the count equals ColumnIndex + 1, for example from 2 columns to 6 for
		/// ColumnIndex 5.
		/// </summary>
		public void UpdateMaxColumns(int ColumnIndex)
		{
			if (this.m_arrColumns.Count > ColumnIndex)
				return;
			int Hop = m_arrColumns.Count;
			for(int i = Hop; i < ColumnIndex + 1;i++)
			{
				m_arrColumns.NewColumn();
			}
		}

		public bool IsUsed(int RowIndex, int ColumnIndex)
		{
			return this.m_arrUsedCells.ContainsKey(this.GetCellsKey(RowIndex, ColumnIndex));
		}
		#endregion

		/// <summary>
		/// Returns whatever the serializer reports for the write.
		/// </summary>
		public static bool SaveToDisk(IExportDataTable DataTable, string FileName)
		{
			ISerializer<IExportDataTable> Serializer = new ExportDataTableSerializer();
			return Serializer.Serialize(DataTable, FileName);
		}

		public static IExportDataTable LoadFromDisk(string FileName)
		{
			ISerializer<IExportDataTable> Serializer = new ExportDataTableSerializer();
			return Serializer.Deserialize(FileName);
		}
	}
}
