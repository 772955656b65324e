/*
 * One border side, with a hex color, an integer size, a type string and a method that returns its
 * definition text.
 */
using System;

namespace EvnoTec
{
	public interface ICSSBorder
	{
		string HexaColor{set;get;}
		int Size{set;get;}
		string Type{set;get;}
		string GetDefinition();
	}
}
