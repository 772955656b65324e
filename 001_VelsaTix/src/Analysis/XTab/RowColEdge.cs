using System;

namespace Analysis.XTab
{
    /// <summary>A simple object with a row, column and edge member.</summary>
    /// <typeparam name="T">Type of the row, column and edge members.</typeparam>
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
	public abstract class RowColEdge<T> : IRowColEdge<T>
	{
		/// <summary>
		/// Starts as default(T), so for a reference type T the row is null until assigned; nothing
		/// here checks for null.
		/// </summary>
		private T m_oRow = default(T);
		/// <summary>Gets/Sets the row</summary>
		public T Row
		{
			get { return this.m_oRow; }
			set { this.m_oRow = value; }
		}

		private T m_oColumn = default(T);
		/// <summary>Gets/Sets the column</summary>
		public T Column
		{
			get { return this.m_oColumn; }
			set { this.m_oColumn = value; }
		}

		/// <summary>
		/// Edge is stored and exposed like Row and Column, with no check tying the three together.
		/// </summary>
		private T m_oEdge = default(T);
		/// <summary>Gets/Sets the edge</summary>
		public T Edge
		{
			get { return this.m_oEdge; }
			set { this.m_oEdge = value; }
		}

		/// <summary>Constructor</summary>
		protected RowColEdge()
		{
		}
	}
}
