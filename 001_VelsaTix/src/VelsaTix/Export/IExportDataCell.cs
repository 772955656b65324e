using VelsaTix.Layout;
using System.Collections;

namespace VelsaTix.Export
{
	/// <summary>
	/// Template interface to describe the value of a cell (generally a string but it could be an Object).
	/// </summary>
	public interface IExportDataCell
	{
		/// <summary>
		/// Gets or sets the colspan.
		/// </summary>
		/// <value>The colspan.</value>
		int Colspan { get; set; }

		/// <summary>
		/// Gets or sets the index of the column.
		/// </summary>
		/// <value>The index of the column.</value>
		int ColumnIndex { get; set; }

		/// <summary>
		/// Gets or sets the CSS styles (attribute style).
		/// </summary>
		/// <value>The styles.</value>
		CSSSelectorsAgregator CSSStyles { get; set; }

		/// <summary>
		/// Gets or sets the properties (type= , name=, etc).
		/// </summary>
		/// <value>The properties.</value>
		Hashtable Properties { get; set; }

		/// <summary>
		/// Gets or sets the index of the row.
		/// </summary>
		/// <value>The index of the row.</value>
		int RowIndex { get; set; }

		/// <summary>
		/// Gets or sets the rowspan.
		/// </summary>
		/// <value>The rowspan.</value>
		int Rowspan { get; set; }

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		/// <value>The value.</value>
		object Value { get; set; }

		/// <summary>
		/// Gets or sets the format of cell content. For exemple: "0.00%" or "0.00".
		/// </summary>
		/// <value>The format.</value>
		string Format { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to force value as text.
		/// </summary>
		/// <value><c>true</c> if force value as text; otherwise, <c>false</c>.</value>
		bool ForceValueAsText { get; set; }

		/// <summary>
		/// Gets or sets the hyperlink.
		/// </summary>
		/// <value>The hyperlink.</value>
		IExportHyperLink Hyperlink { get; set; }

		/// <summary>
		/// Gets or sets the calculation code
		/// </summary>
		int? CalculationCode { get; set; }
	}
}
