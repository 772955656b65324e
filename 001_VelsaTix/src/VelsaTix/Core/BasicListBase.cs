using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using VelsaTix.Core;

namespace VelsaTix.Core
{
	/// <summary>
	/// Base of a basic list.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public abstract class BasicListBase<T> : IBasicList<T>
	{
		#region Private members

		/// <summary>
		/// Items are kept untyped and cast back to T on every read, so a value of another type can
		/// only come in through this class's own typed members.
		/// </summary>
		private readonly ArrayList _list = new ArrayList();

		#endregion

		#region Public methods

		/// <summary>
		/// Item at the specified position.
		/// </summary>
		/// <param name="index">The position.</param>
		public T this[int index]
		{
			get { return (T)_list[index]; }
			set { _list[index] = value; }
		}

		/// <summary>
		/// Add an item at the end of the list.
		/// </summary>
		/// <param name="item">The item to add.</param>
		public virtual void Add(T item)
		{
			_list.Add(item);
		}

		/// <summary>
		/// Insert an item ath the specified index.
		/// </summary>
		/// <param name="index">The position.</param>
		/// <param name="item">The item to insert.</param>
		public virtual void Insert(int index, T item)
		{
			_list.Insert(index, item);
		}

		/// <summary>
		/// Retrieve the index of the item
		/// </summary>
		/// <param name="item">The object to search</param>
		/// <returns>Returns positive int (position) if found otherwise -1. </returns>
		public int IndexOf(T item)
		{
			// Matching uses Equals on the items, so with reference types only the same instance or
			// one whose Equals says so is found.
			return _list.IndexOf(item);
		}

		/// <summary>
		/// Searches for the specified object and returns the zero-based index of the first occurrence within the range of elements
		/// in "the arraylist" that starts at the specified index and contains the specified number of elements.
		/// </summary>
		/// <param name="item">The object to search</param>
		/// <param name="startIndex">The specified index</param>
		/// <returns>Returns positive int (position) if found otherwise -1. </returns>
		public int IndexOf(T item, int startIndex)
		{
			return _list.IndexOf(item, startIndex);
		}

		/// <summary>
		/// Remove an item from the collection.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		public virtual void Remove(T item)
		{
			// Removes only the first match; a missing item is ignored without error.
			_list.Remove(item);
		}

		/// <summary>
		/// Remove an item at the given position.
		/// </summary>
		/// <param name="index">The position of the item to remove.</param>
		public virtual void RemoveAt(int index)
		{
			_list.RemoveAt(index);
		}

		/// <summary>
		/// Gets the number of items in the collection.
		/// </summary>
		public int Count
		{
			get { return _list.Count; }
		}

		/// <summary>
		/// Clear the collection.
		/// </summary>
		public virtual void Clear()
		{
			_list.Clear();
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public virtual IEnumerator<T> GetEnumerator()
		{
			// The enumerator reads this same list rather than a copy, so adding or removing items
			// during a loop changes what it yields and is not detected.
			return new EnumeratorBase<T>(_list);
		}

		#endregion
	}
}
