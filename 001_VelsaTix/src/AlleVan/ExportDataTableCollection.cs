/*
 * List of export tables built on BasicListBase. The extra Add overload appends every table of
 * another IBasicList in enumeration order.
 */
using System;
using System.Runtime.InteropServices;

using MelveZo;

[assembly: CLSCompliant(true)] // force compliance throughout the assembly
namespace AlleVan
{
	[ClassInterface(ClassInterfaceType.None)]
	public class ExportDataTableCollection : BasicListBase<IExportDataTable>
	{
		public void Add(IBasicList<IExportDataTable> items)
		{
			foreach(IExportDataTable item in items)
			{
				base.Add(item);
			}
		}
	}
}
