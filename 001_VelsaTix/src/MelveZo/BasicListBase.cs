/*
 * An abstract generic list that stores its items in one untyped ArrayList and delegates every
 * operation to it. Add, Insert, Remove, RemoveAt and Clear are virtual, so subclasses can change
 * how the list is modified.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace MelveZo
{
	[Serializable]
	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class BasicListBase<T> : IBasicList<T>, ICollectionBase
	{
		public T this[int Index]
		{
			// Items are stored as object, so each read casts back to T.
			get	{ return (T)m_arrList[Index]; }
            set { m_arrList[Index] = value; }
		}
		public virtual void Add(T item)
		{
			m_arrList.Add(item);
		}
        public virtual void Insert(int index, T item)
        {
            m_arrList.Insert(index, item);
        }
		public int IndexOf( T Item )
		{
			return m_arrList.IndexOf(Item);
		}
		public int IndexOf( T Item, int StartIndex )
		{
			return m_arrList.IndexOf(Item, StartIndex);
		}
		public virtual void Remove( T Item )
		{
			m_arrList.Remove(Item);
		}
		public virtual void RemoveAt( int Index )
		{
			m_arrList.RemoveAt(Index);
		}
		public int Count
		{
			get { return m_arrList.Count; }
		}
		public virtual void Clear()
		{
			m_arrList.Clear();
		}
        public virtual IEnumerator<T>  GetEnumerator()
        {
            return new EnumeratorBase<T>(m_arrList);
        }
		/// <summary>
		/// This is the only storage, and every member reads or writes it.
		/// </summary>
		private ArrayList m_arrList = new ArrayList();
	}
}
