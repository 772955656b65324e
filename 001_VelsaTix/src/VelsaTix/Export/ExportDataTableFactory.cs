/*
 * Builds in-memory export tables of cells, rows, columns, charts and hyperlinks, plus an
 * aggregator that merges groups of tables into one collection headed by a table-of-contents sheet.
 * Callers get instances only through the static Get methods, since the concrete classes are
 * private. A table hands out rows through NewRow. Each row places its cells left to right,
 * skipping grid positions that spanning cells have marked as used in the table, and grows the
 * table's columns as it goes. A table built with a stream reader stores no rows; enumerating it
 * pulls rows from the reader until it returns null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using VelsaTix.Core;
using VelsaTix.Layout;

namespace VelsaTix.Export
{
    public static class ExportDataTableFactory
    {
        #region Properties

        /// <summary>
        /// Hyperlink target and fallback text for summary entries. N counts tables from 1 across
        /// all collections in enumeration order, giving "Page 1", "Page 2" and so on.
        /// </summary>
        public const string PageNameFormat = "Page {0}";

        #endregion Properties

        #region Methods

        /// <summary>
        /// The context may be null; the summary label then falls back to its built-in default.
        /// </summary>
        public static IExportDataTablesAggregator GetAggregator(IContext context)
        {
            return new ExportDataTablesAggregator(context);
        }

        /// <summary>
        /// Holds groups of tables. ToDataTableCollection flattens them, in order, into a single
        /// collection.
        /// </summary>
        private class ExportDataTablesAggregator : BasicListBase<IExportDataTableCollection>, IExportDataTablesAggregator
        {
            #region Variables

            private readonly Core.IContext _context;

            #endregion Variables

            #region Constructors

            public ExportDataTablesAggregator(Core.IContext context)
            {
                _context = context;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Builds the table-of-contents sheet. Its rows are: an optional title row and a blank
            /// row, a header row, a blank row, then for each collection an optional subtitle row,
            /// one row per table and a closing blank row. For example, collections holding 2 and 1
            /// tables yield entries linked to Page 1, Page 2 and Page 3.
            /// </summary>
            private IExportDataTable GetSummarySheet(string summarySheetTitle = "")
            {
                // The translation is used only when both the context and its Translation are
                // non-null. The resulting label serves as both the sheet name and the header text.
                var translation = _context != null && _context.Translation != null ? _context.Translation : null;
                var label = translation != null ? translation["lblExportSummary"] : "Table of content";
                var dataTable = GetDataTable(label);
                // Set before any column exists, so every column that NewColumn later creates
                // copies this AutoFit value.
                dataTable.Columns.AutoFit = true;

                if (!string.IsNullOrEmpty(summarySheetTitle))
                {
                    var titleRow = dataTable.NewRow();
                    var titleCell = GetCell(summarySheetTitle);
                    titleCell.CSSStyles.Name = "MainTitle";
                    titleCell.CSSStyles.Font.Size = 19;
                    titleCell.CSSStyles.Font.IsBold = true;
                    titleRow.Add(titleCell);
                    // The row returned here is left empty, which puts a blank row between the
                    // title and the header.
                    dataTable.NewRow();
                }

                var headerRow = dataTable.NewRow();
                var headerCell = GetCell(label);
                headerCell.CSSStyles.Name = "Summary";
                headerCell.CSSStyles.Font.Size = 16;
                headerCell.CSSStyles.Font.IsBold = true;
                headerRow.Add(headerCell);

                // Blank spacer row after the header.
                dataTable.NewRow();
                var pageIndex = 0;
                foreach (var dataTablesCollection in this)
                {
                    if (!string.IsNullOrEmpty(dataTablesCollection.Title))
                    {
                        var collectionTitleRow = dataTable.NewRow();
                        var collectionTitleCell = GetCell(dataTablesCollection.Title);
                        collectionTitleCell.CSSStyles.Name = "SubTitle";
                        collectionTitleCell.CSSStyles.Font.Size = 15;
                        collectionTitleCell.CSSStyles.Font.IsBold = true;
                        collectionTitleRow.Add(collectionTitleCell);
                    }
                    foreach (var table in dataTablesCollection)
                    {
                        var dataRow = dataTable.NewRow();
                        // pageIndex is never reset between collections, so numbering continues
                        // across groups.
                        var pageNumber = pageIndex + 1;
                        var targetName = string.Format(PageNameFormat, pageNumber);
                        // The first cell shows the table's title, or "Page N" when the title is
                        // empty. The second cell always shows "Page N", and both cells link to the
                        // same target.
                        var cellData = GetCell(string.IsNullOrEmpty(table.Title) ? targetName : table.Title);
                        cellData.Hyperlink.Target = targetName;
                        dataRow.Add(cellData);

                        cellData = GetCell(targetName);
                        cellData.Hyperlink.Target = targetName;
                        dataRow.Add(cellData);

                        pageIndex++;
                    }
                    // Added even for a collection with no tables, so empty groups still leave a
                    // blank row.
                    dataTable.NewRow();
                }
                return dataTable;
            }

            /// <summary>
            /// The result is a new untitled collection: the summary sheet first, then every table
            /// of every group in order. The Nth table after the summary is the one the summary
            /// labels Page N.
            /// </summary>
            public IExportDataTableCollection ToDataTableCollection(string summarySheetTitle = "")
            {
                var result = GetDataTableCollection();

                // The summary is skipped only when there is exactly one group holding exactly one
                // table. With zero groups, or two groups of one table each, it is added.
                var shouldAddSummarySheet = !(Count == 1 && this[0].Count == 1);

                if (shouldAddSummarySheet)
                {
                    result.Add(GetSummarySheet(summarySheetTitle));
                }

                foreach (var table in this)
                {
                    // Each group is passed whole. The collection's list-taking Add overload then
                    // appends its tables one by one.
                    result.Add(table);
                }
                return result;
            }

            #endregion Methods
        }

        /// <summary>
        /// New cells have an empty-string Value and Format, a blank hyperlink, position 0,0 and
        /// spans of 1.
        /// </summary>
        public static IExportDataCell GetCell()
        {
            return new ExportDataCell();
        }

        public static IExportDataCell GetCell(object value)
        {
            return new ExportDataCell(value);
        }

        /// <summary>
        /// RowIndex and ColumnIndex are overwritten by ExportDataRow.Add when the cell is placed,
        /// so values set beforehand do not survive.
        /// </summary>
        private class ExportDataCell : IExportDataCell
        {
            #region Variables

            private int _colspan = 1;

            private int _rowspan = 1;

            #endregion Variables

            #region Constructors

            public ExportDataCell()
            {
                Hyperlink = new ExportHyperlink();
                Properties = new Hashtable();
                CSSStyles = new CSSSelectorsAgregator();
                RowIndex = 0;
                ColumnIndex = 0;
                ForceValueAsText = false;
                Value = string.Empty;
                Format = string.Empty;
            }

            public ExportDataCell(object value) : this()
            {
                Value = value;
            }

            #endregion Constructors

            #region Properties

            public object Value { get; set; }

            public string Format { get; set; }

            public bool ForceValueAsText { get; set; }

            public int ColumnIndex { get; set; }

            public int RowIndex { get; set; }

            public int Colspan
            {
                get { return _colspan; }
                set
                {
                    // Values below 1 are ignored and the previous span is kept; for example,
                    // setting 0 on a new cell leaves 1.
                    if (value < 1) return;
                    _colspan = value;
                }
            }

            public int Rowspan
            {
                get { return _rowspan; }
                set
                {
                    if (value < 1) return;
                    _rowspan = value;
                }
            }

            public CSSSelectorsAgregator CSSStyles { get; set; }

            public Hashtable Properties { get; set; }

            public IExportHyperLink Hyperlink { get; set; }

            public int? CalculationCode { get; set; }

            #endregion Properties
        }

        public static IExportChart GetChart()
        {
            return new ExportChart();
        }

        /// <summary>
        /// Unlike a cell, a chart clamps spans below 1 to 1 rather than ignoring them.
        /// </summary>
        private class ExportChart : IExportChart
        {
            #region Variables

            private int _rowSpan = 1;

            private int _colSpan = 1;

            #endregion Variables

            #region Constructors

            public ExportChart()
            {
                Template = null;
                ImageFilePath = string.Empty;
                IsImageFile = false;
                EndDataColumn = 0;
                BeginDataColumn = 0;
                // The begin and end data rows are shifted by the host table's row count when
                // ExportDataTable.Add merges the chart's table.
                EndDataRow = 0;
                BeginDataRow = 0;
                ColumnIndex = 0;
                RowIndex = 0;
            }

            #endregion Constructors

            #region Properties

            public int RowIndex { get; set; }

            public int Rowspan
            {
                get { return _rowSpan; }
                set { _rowSpan = value < 1 ? 1 : value; }
            }

            public int ColumnIndex { get; set; }

            public int Colspan
            {
                get { return _colSpan; }
                set { _colSpan = value < 1 ? 1 : value; }
            }

            public int BeginDataRow { get; set; }

            public int EndDataRow { get; set; }

            public int BeginDataColumn { get; set; }

            public int EndDataColumn { get; set; }

            public bool IsImageFile { get; set; }

            public string ImageFilePath { get; set; }

            public IChartTemplate Template { get; set; }

            #endregion Properties
        }

        /// <summary>
        /// Backed by an untyped list, so the indexer casts on every read. Charts can only be
        /// appended or replaced, never removed.
        /// </summary>
        private class ExportChartCollection : IExportChartCollection
        {
            #region Variables

            private readonly ArrayList _charts = new ArrayList();

            #endregion Variables

            #region Methods

            public void Add(IExportChart chart)
            {
                _charts.Add(chart);
            }

            #endregion Methods

            #region Properties

            public IExportChart this[int index]
            {
                get { return (IExportChart) _charts[index]; }
                set { _charts[index] = value; }
            }

            public int Count
            {
                get { return _charts.Count; }
            }

            #endregion Properties
        }

        public static IExportDataTableCollection GetDataTableCollection(string title = "")
        {
            return new ExportDataTableCollection(title);
        }

        private class ExportDataTableCollection : BasicListBase<IExportDataTable>, IExportDataTableCollection
        {
            #region Constructors

            public ExportDataTableCollection(string title = "")
            {
                Title = title;
            }

            #endregion Constructors

            #region Properties

            public string Title { get; set; }

            #endregion Properties

            #region Methods

            /// <summary>
            /// Flattens another list into this one, keeping its order.
            /// </summary>
            public void Add(IBasicList<IExportDataTable> items)
            {
                foreach (var item in items)
                {
                    Add(item);
                }
            }

            #endregion Methods
        }

        private class ExportDataColumn : IExportDataColumn
        {
            #region Constructors

            public ExportDataColumn(int index, bool isAutoFit)
            {
                Index = index;
                AutoFit = isAutoFit;
            }

            #endregion Constructors

            #region Properties

            public bool AutoFit { get; set; }

            public int Index { get; set; }

            #endregion Properties
        }

        /// <summary>
        /// AutoFit defaults to false. Each new column copies the current value, so changing AutoFit
        /// later leaves existing columns untouched.
        /// </summary>
        private class ExportDataColumnCollection : IExportDataColumnCollection
        {
            #region Variables

            private readonly ArrayList _columns = new ArrayList();

            #endregion Variables

            #region Constructors

            public ExportDataColumnCollection()
            {
                AutoFit = false;
            }

            #endregion Constructors

            #region Properties

            public bool AutoFit { get; set; }

            public IExportDataColumn this[int index]
            {
                get { return (IExportDataColumn) _columns[index]; }
                set { _columns[index] = value; }
            }

            public IExportDataColumn NewColumn()
            {
                // The new column's index is the count before adding, so columns are numbered
                // 0..n-1 in creation order.
                var colIndex = _columns.Count;
                _columns.Add(new ExportDataColumn(colIndex, AutoFit));

                return this[colIndex];
            }

            public int Count
            {
                get { return _columns.Count; }
            }

            #endregion Properties
        }

        /// <summary>
        /// Defaults to an empty, internal target at row and cell 0.
        /// </summary>
        private class ExportHyperlink : IExportHyperLink
        {
            #region Constructors

            public ExportHyperlink()
            {
                TargetCellIndex = 0;
                TargetRowIndex = 0;
                IsExternal = false;
                Target = string.Empty;
            }

            #endregion Constructors

            #region Properties

            public string Target { get; set; }

            public bool IsExternal { get; set; }

            public int TargetRowIndex { get; set; }

            public int TargetCellIndex { get; set; }

            #endregion Properties
        }

        private class ExportDataRowEnumerator : EnumeratorBase<IExportDataRow>
        {
            #region Constructors

            public ExportDataRowEnumerator(ArrayList list) : base(list) {}

            #endregion Constructors
        }

        /// <summary>
        /// Each MoveNext reads one row from the reader, and enumeration stops at the first null.
        /// Reset does not rewind the reader, and every enumerator the table creates shares that
        /// same reader.
        /// </summary>
        private class ExportDataRowSreamEnumerator : IEnumerator<IExportDataRow>
        {
            #region Variables

            private readonly IExportDataStreamReader _streamReader;

            #endregion Variables

            #region Constructors

            public ExportDataRowSreamEnumerator(IExportDataStreamReader streamReader)
            {
                _streamReader = streamReader;
            }

            #endregion Constructors

            #region Methods

            public void Dispose()
            {}

            public bool MoveNext()
            {
                // Current is assigned even when the reader returns null, so it reads as null after
                // the end.
                Current = _streamReader.Read();
                return Current != null;
            }

            public void Reset()
            {}

            #endregion Methods

            #region Properties

            public IExportDataRow Current { get; private set; }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            #endregion Properties
        }

        public static IExportDataTable GetDataTable(string name)
        {
            return new ExportDataTable(name);
        }

        public static IExportDataTable GetDataTable(string name, IExportDataStreamReader streamReader)
        {
            return new ExportDataTable(name, streamReader);
        }

        /// <summary>
        /// Works in one of two modes. Without a stream reader, rows are stored and can be fetched
        /// by index. With one, rows are counted but not kept, GetRow throws and enumeration reads
        /// from the reader. _usedCells records grid positions covered by spanning cells.
        /// </summary>
        private class ExportDataTable : IExportDataTable
        {
            #region Variables

            private readonly ArrayList _rows = new ArrayList();
            private readonly Hashtable _usedCells = new Hashtable();

            /// <summary>
            /// Counts every row created in either mode; without a reader it equals the number of
            /// stored rows.
            /// </summary>
            private int _nextRowIndex = 0;

            private readonly IExportDataStreamReader _streamReader;

            #endregion Variables

            #region Constructors

            public ExportDataTable(string tableName)
            {
                Charts = new ExportChartCollection();
                Columns = new ExportDataColumnCollection();
                Name = tableName;
            }

            public ExportDataTable(string tableName, IExportDataStreamReader streamReader)
                : this(tableName)
            {
                _streamReader = streamReader;
            }

            #endregion Constructors

            #region Methods

            private void Add(IExportDataRow dataRow)
            {
                if (_streamReader == null)
                {
                    _rows.Add(dataRow);
                }

                _nextRowIndex++;
            }

            private static string GetCellsKey(int rowIndex, int columnIndex)
            {
                // Invariant culture keeps keys such as "3:12" independent of the current culture.
                // The separator keeps (1,23) and (12,3) from colliding.
                return rowIndex.ToString(CultureInfo.InvariantCulture) + ":" +
                       columnIndex.ToString(CultureInfo.InvariantCulture);
            }

            #endregion Methods

            #region Properties

            public string Name { get; set; }

            public string Title { get; set; }

            public IExportDataRow GetRow(int index)
            {
                if (_streamReader != null)
                {
                    throw new InvalidOperationException("Could not get the row with a ExportDataTable initialized with the stream reader");
                }
                return (IExportDataRow) _rows[index];
            }

            public int GetNextRowIndex()
            {
                return _nextRowIndex;
            }

            public IExportDataColumnCollection Columns { get; set; }

            public IExportChartCollection Charts { get; set; }

            public IEnumerator<IExportDataRow> GetEnumerator()
            {
                if(_streamReader == null)
                {
                    return new ExportDataRowEnumerator(_rows);
                }

                return new ExportDataRowSreamEnumerator(_streamReader);
            }

            #endregion Properties

            #region IDataTable Members

            /// <summary>
            /// The row's index is taken before the counter advances. Without a reader, the stored
            /// row is returned; with one, the row is returned for the caller to fill but is not
            /// kept.
            /// </summary>
            public IExportDataRow NewRow()
            {
                var rowIndex = GetNextRowIndex();
                IExportDataRow row = new ExportDataRow(this, rowIndex);
                Add(row);

                return _streamReader == null ? GetRow(rowIndex) : row;
            }

            public void SetAsUsed(int rowIndex, int columnIndex)
            {
                var key = GetCellsKey(rowIndex, columnIndex);
                // Marking the same position twice has no further effect.
                if (!_usedCells.ContainsKey(key))
                {
                    _usedCells.Add(key, true);
                }
            }

            public void UpdateMaxColumns(int columnIndex)
            {
                // Ensures there are at least columnIndex + 1 columns and never removes any. For
                // example, with 2 columns and columnIndex 4, columns 2, 3 and 4 are created,
                // giving 5.
                if(Columns.Count > columnIndex) return;

                var currentColumnsCount = Columns.Count;

                for(var colIndex = currentColumnsCount ; colIndex < columnIndex+1 ; colIndex++)
                {
                    Columns.NewColumn();
                }
            }

            public bool IsUsed(int rowIndex, int columnIndex)
            {
                return _usedCells.ContainsKey(GetCellsKey(rowIndex, columnIndex));
            }

            /// <summary>
            /// Appends another table below this one: one blank separator row, then a new row per
            /// source row. Cells are re-added as the same objects, so their row and column indexes
            /// are reassigned and their spans are re-marked in this table. Only the source's first
            /// chart is moved. The method returns true in every case.
            /// </summary>
            public bool Add(IExportDataTable table)
            {
                NewRow();

                if (table.Charts.Count > 0)
                {
                    // Example: with 5 rows before the merge, the separator takes index 5 and the
                    // count becomes 6. Source row 0 lands at 6, so the chart's data rows shift by
                    // 6 and the chart itself is placed at row 8.
                    var dataRowCount = GetNextRowIndex();
                    var rowIndex = dataRowCount + 2;

                    // The chart object is modified in place, so the source table's copy of it
                    // changes too.
                    var chart = table.Charts[0];
                    chart.RowIndex = rowIndex;
                    chart.BeginDataRow += dataRowCount;
                    chart.EndDataRow  += dataRowCount;

                    Charts.Add(chart);
                }

                foreach (var row in table)
                {
                    var newRow = NewRow();
                    for (var index = 0; index < row.Count; index++)
                    {
                        newRow.Add(row[index]);
                    }
                }
                return true;
            }

            #endregion IDataTable Members

            #region IEnumerable Members

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            #endregion IEnumerable Members
        }

        private class ExportDataRow : IExportDataRow
        {
            #region Variables

            private readonly ArrayList _columns = new ArrayList();

            /// <summary>
            /// Column just past the last added cell's span. The search for the next free column
            /// starts here.
            /// </summary>
            private int _nextPotentialIndex = 0;

            private readonly IExportDataTable _table;

            #endregion Variables

            #region Constructors

            public ExportDataRow(IExportDataTable dataTable, int rowIndex)
            {
                _table = dataTable;
                Index = rowIndex;
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Scans right past positions marked used in this row by spanning cells from rows above
            /// or earlier in this row. For example, if a cell at (0,1) has Rowspan 2, then in row 1
            /// the first cell takes column 0 and the next skips column 1 to land in column 2. The
            /// cast requires the owning table to be an ExportDataTable.
            /// </summary>
            private int GetNextColumnIndex()
            {
                var colIndex = _nextPotentialIndex;
                var expTable = (ExportDataTable) _table;
                while(expTable.IsUsed(Index, colIndex))
                {
                    colIndex++;
                }
                return colIndex;
            }

            #endregion Methods

            #region Properties

            public IExportDataCell this[int index]
            {
                // Reading casts to ExportDataCell, so a cell of another implementation stored
                // through the setter would throw when read.
                get { return (ExportDataCell) _columns[index]; }
                set { _columns[index] = value; }
            }

            public int Index { get; set; }

            public int Count
            {
                get { return _columns.Count; }
            }

            #endregion Properties

            #region IDataRow Members

            public void Add(IExportDataCell dataCell)
            {
                // The position is chosen before RowIndex and ColumnIndex are set, because the span
                // marking below depends on them.
                var colIndex = GetNextColumnIndex();
                dataCell.RowIndex = Index;
                dataCell.ColumnIndex = colIndex;
                _columns.Add(dataCell);

                // Cells spanning only themselves mark nothing, since the cursor already moves past
                // them. A spanning cell marks its whole rectangle, including its own position.
                if(dataCell.Rowspan > 1 || dataCell.Colspan > 1)
                {
                    var rowEnd = dataCell.RowIndex + dataCell.Rowspan;
                    var colEnd = dataCell.ColumnIndex + dataCell.Colspan;
                    for (var rowIndex = dataCell.RowIndex; rowIndex < rowEnd; rowIndex++)
                    {
                        for (var colidx = dataCell.ColumnIndex; colidx < colEnd; colidx++)
                        {
                            _table.SetAsUsed(rowIndex, colidx);
                        }
                    }
                }

                // Example: a cell placed at column 2 with Colspan 3 on row 4 and Rowspan 2 marks
                // rows 4–5 and columns 2–4. The cursor moves to 5, and UpdateMaxColumns(5) leaves
                // at least 6 columns.
                _nextPotentialIndex = dataCell.ColumnIndex + dataCell.Colspan;
                _table.UpdateMaxColumns(_nextPotentialIndex);
            }

            #endregion IDataRow Members
        }

        #endregion Methods
    }
}
