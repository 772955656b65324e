using System.Collections.Generic;

namespace VelsaTix.Export
{
	/// <summary>
	/// Template interface for describing an ordered collection of dictionaries
	/// </summary>
	public interface IExportDataTable : IEnumerable<IExportDataRow>
	{
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>The title.</value>
    string Title { get; set; }

    /// <summary>
    /// Gets or sets the charts.
    /// </summary>
    /// <value>The charts.</value>
    IExportChartCollection Charts { get; set; }

    /// <summary>
    /// Gets or sets the columns.
    /// </summary>
    /// <value>The columns.</value>
    IExportDataColumnCollection Columns { get; set; }

		/// <summary>
		/// Gets the row with the specified index.
		/// </summary>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		IExportDataRow GetRow(int index);

		/// <summary>
		/// Gets the index of the next row.
		/// </summary>
		/// <returns></returns>
		int GetNextRowIndex();

		/// <summary>
		/// Creates a new row and insert it into this instance.
		/// </summary>
		/// <returns></returns>
		IExportDataRow NewRow();

		/// <summary>
		/// Marks the cell as used at the specified position.
		/// </summary>
		/// <param name="rowIndex">Index of the row.</param>
		/// <param name="columnIndex">Index of the column.</param>
		void SetAsUsed(int rowIndex, int columnIndex);

		/// <summary>
		/// update the max columns of this table
		/// </summary>
		/// <param name="columnIndex">Index of the column.</param>
		void UpdateMaxColumns(int columnIndex);

		/// <summary>
		/// Determines whether the specified row index is used.
		/// </summary>
		/// <param name="rowIndex">Index of the row.</param>
		/// <param name="columnIndex">Index of the column.</param>
		/// <returns></returns>
		bool IsUsed(int rowIndex, int columnIndex);


    /// <summary>
    /// Adds the specified table.
    /// </summary>
    /// <param name="table">The table.</param>
    /// <returns></returns>
    bool Add(IExportDataTable table);

	}
}
