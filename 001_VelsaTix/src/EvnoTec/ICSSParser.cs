/*
 * Looks up selectors by position or by name, with a count and a test for whether a name exists.
 */
using System;

namespace EvnoTec
{
	public interface ICSSParser
	{
		ICSSSelector this[int Index]{set;get;}
		ICSSSelector this[string Name]{set;get;}
		int Count{get;}
		bool Contains(string Name);
	}
}
