/*
 * Indexed list contract that takes Count and Clear from ICollectionBase and adds two IndexOf
 * overloads, one of which starts searching at a given position, plus a typed enumerator.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VelsaTix.Core
{
    [ComVisible(false)]
    public interface IBasicList<T> : ICollectionBase
    {
        T this[int index] { get; set; }

        void Add(T item);

        void Insert(int index, T item);

        int IndexOf(T item);

        int IndexOf(T item, int startIndex);

        void Remove(T item);

        void RemoveAt(int index);

        IEnumerator<T> GetEnumerator();
    }
}
