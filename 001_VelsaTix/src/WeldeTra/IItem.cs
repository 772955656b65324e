/*
 * Pairs an item's properties with its formatting, both of them settable.
 */
using System;

namespace WeldeTra
{
	[System.CLSCompliant(false)]
	public interface IItem
	{
		IItemProperties Properties{get;set;}
		IItemFormatting Formatting { get;set;}
	}
}
