using System;
using MelveZo;

namespace EvnoTec
{
	/// <summary>
	/// One CSS selector with its properties, font and borders.
	/// </summary>
	public interface ICSSSelector
	{
		string Name {set;get;}
		MelveZo.IFont Font{set;get;}
		CSSBorders Borders{set;get;}
		/// <summary>
		/// Properties can be read by position or by property name.
		/// </summary>
		string this[int Index]{set;get;}
		string this[string PropertyName]{set;get;}
		int Count{get;}
		bool Contains(string PropertyName);
		string GetPropertyName(int Index); // return the property name associated to the given index
		/// <summary>
		/// Fills the selector from a CSS definition string.
		/// </summary>
		void Parse(string Definition);
		string GetInitialDefinition();
	}
}
