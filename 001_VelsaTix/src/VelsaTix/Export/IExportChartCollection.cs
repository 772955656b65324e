namespace VelsaTix.Export
{
	/// <summary>
	/// Indexed list of charts to place on an export sheet.
	/// </summary>
	public interface IExportChartCollection
	{
		/// <summary>
		/// Adds the specified chart.
		/// </summary>
		/// <param name="chart">The chart.</param>
		void Add(IExportChart chart);

		/// <summary>
		/// Gets or sets the <see cref="IExportChart"/> at the specified index.
		/// </summary>
		/// <value></value>
		IExportChart this[int index] { get; set; }

		/// <summary>
		/// Gets the number of charts
		/// </summary>
		int Count { get; } 
	}
}
