/*
 * A cloneable list of fields with Add, Clear, Count, a name test, and access by index or by string
 * key.
 */
using System;
using MelveZo;

namespace VelsaTix.TelneNo
{
    public interface IDbFieldCollection : ICloneable<IDbFieldCollection>
	{
		void Add(IDbField field);
		void Clear();
		bool ContainsField(string name);
		int Count{get;}
		IDbField this[int index]{set;get;}
		IDbField this[string key]{set;get;}
	}
}
