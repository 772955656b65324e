/*
 * A set of string keys. Because it has a public GetEnumerator, foreach works over it and yields
 * object items.
 */
using System.Collections;
using System.Collections.Generic;

namespace VelsaTix.WeldeTra
{
    public interface TalraRelPackageRemovedKeys
    {
        void Add (string removableKey);
        void Clear ();
        bool ContainsKey (string key);
        IEnumerator GetEnumerator();
    }
}
