using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using VelsaTix.Core;

namespace VelsaTix.Core
{
	/// <summary>
	/// Base of an extended inventory list.
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public abstract class ExtendedListBase<T, TC> : BasicListBase<T>, IExtendedList<T, TC>
	{
		#region Private members

		/// <summary>
		/// Maps each item's unique identifier to its position; RebuildIndex must run after any
		/// change that shifts positions, or lookups return stale indexes.
		/// </summary>
		private readonly Hashtable _indexByUniqueId = new Hashtable();
		/// <summary>
		/// While set, RebuildIndex does nothing, so batch operations change the list many times and
		/// rebuild the index once at the end.
		/// </summary>
		private bool _isTransaction;

		/// <summary>
		/// The value returned as &quot;not found&quot; by most methods.
		/// </summary>
		protected const int NotFound = -1;

		#endregion

		#region Public methods

		/// <summary>
		/// Add an item at the end of the list.
		/// </summary>
		/// <param name="item">The item to add.</param>
		public override void Add(T item)
		{
            // Every item must implement IExtendedListItem, or this cast throws.
            string itemId = ((IExtendedListItem)item).UniqueIdentifier;

            // Only the first item with a given identifier is kept; a later duplicate is dropped
            // silently.
            if (_indexByUniqueId.ContainsKey(itemId))
            {
                return;
            }

			// Count before the add is the position the item will take at the end, e.g. 3 items
			// give index 3.
			_indexByUniqueId.Add(itemId, Count);

			base.Add(item);
		}

		/// <summary>
		/// Clear the collection.
		/// </summary>
		public override void Clear()
		{
			_indexByUniqueId.Clear();
			base.Clear();
		}

		/// <summary>
		/// Insert an item ath the specified index.
		/// </summary>
		/// <param name="index">The position.</param>
		/// <param name="item">The item to insert.</param>
		public override void Insert(int index, T item)
		{
			int newIndex = index;
			// An item already present is moved rather than duplicated, found by identifier rather
			// than by reference; inside a batch the index is frozen, so the list is scanned.
			int oldIndex = _isTransaction ? FindPosition(item) : GetIndex(item);

			// The item already exists.
			if (oldIndex != NotFound)
			{
				if (oldIndex < newIndex)
				{
					// We have to move the target index
					// because we are about to remove oldIndex in the _list
					// which will shift all the items to the left
					// -> the future newIndex will shift to the left too.
					newIndex--;
				}

				// Remove the item silently (to save the index rebuild).
				bool isTransaction = _isTransaction;
				
				// Calls the base Remove directly, so no rebuild runs here; the flag is saved and
				// restored so an outer batch keeps its state.
				_isTransaction = true;
				base.Remove(item);
				_isTransaction = isTransaction;
			}

			base.Insert(newIndex, item);
			// Insertion shifts every later item right, so all stored positions have to be
			// recomputed.
			RebuildIndex();
		}

		/// <summary>
		/// Remove an item from the collection.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		public override void Remove(T item)
		{
			base.Remove(item);
			RebuildIndex();
		}

		/// <summary>
		/// Remove an item at the given position.
		/// </summary>
		/// <param name="index">The position of the item to remove.</param>
		public override void RemoveAt(int index)
		{
			base.RemoveAt(index);
			RebuildIndex();
		}

		/// <summary>
		/// Updates an existing item in the collection. The item is identified by a unique ID.
		/// </summary>
		/// <param name="item">The item to update.</param>
		/// <returns>Success.</returns>
		public virtual bool Update(T item)
		{
			int position = GetIndex(item);

			if (position == NotFound)
				return false;

			// Replaces the stored item at the position of the one with the same identifier, so the
			// index stays valid without a rebuild.
			this[position] = item;
			return true;
		}

		/// <summary>
		/// Updates existing items in the current collection. The item is identified by a unique ID.
		/// </summary>
		/// <param name="items">The items to update.</param>
		/// <returns>Success</returns>
		public virtual bool Update(TC items)
		{
			// The flag is cleared only on the normal path, so an exception thrown in this loop
			// leaves rebuilds turned off.
			_isTransaction = true;
			IEnumerator<T> itemList = ((IBasicList<T>)items).GetEnumerator();

			while (itemList.MoveNext())
			{
				Update(itemList.Current);
			}

			_isTransaction = false;
			return true;
		}

		/// <summary>
		/// Returns the item from the collection with the given ID.
		/// </summary>
		/// <param name="uniqueIdentifier">The element ID.</param>
		/// <returns>The element requested, otherwise null.</returns>
		public virtual T GetFromUniqueIdentifier(string uniqueIdentifier)
		{
			int position = GetIndex(uniqueIdentifier);

			// An unknown identifier gives default(T), which is null for reference types.
			return position != NotFound ? this[position] : default(T);
		}

		/// <summary>
		/// Add some items at the end of the list.
		/// </summary>
		/// <param name="items">The items to add.</param>
		public virtual void Add(TC items)
		{
			_isTransaction = true;
			IEnumerator<T> itemList = ((IBasicList<T>)items).GetEnumerator();

			while (itemList.MoveNext())
			{
				// Goes through the single-item Add, so duplicate identifiers are dropped and each
				// item is indexed as it is added.
				Add(itemList.Current);
			}

			_isTransaction = false;
		}

		/// <summary>
		/// Remove items from the collection.
		/// </summary>
		/// <param name="items">The items to remove.</param>
		public virtual void Remove(TC items)
		{
			_isTransaction = true;
			IEnumerator<T> itemList = ((IBasicList<T>)items).GetEnumerator();

			while (itemList.MoveNext())
			{
				base.Remove(itemList.Current);
			}

			_isTransaction = false;
			RebuildIndex();
		}

		/// <summary>
		/// Insert an item ath the specified index.
		/// </summary>
		/// <param name="targetItem">The target item. The item after will be place the new item(s).</param>
		/// <param name="itemToInsert">The item to insert.</param>
		public virtual void Insert(T targetItem, T itemToInsert)
		{
			var targetIndex = GetIndex(targetItem);
            
            if (targetIndex == NotFound)
				return;

			// Puts the new item at the target's position, ahead of the target; the single-item
			// Insert moves an existing copy and rebuilds the index.
			Insert(targetIndex, itemToInsert);
		}

		/// <summary>
		/// Insert an item ath the specified index.
		/// </summary>
		/// <param name="targetItem">The target item. The item after will be place the new item(s).</param>
		/// <param name="itemsToInsert">The items to insert.</param>
		public virtual void Insert(T targetItem, TC itemsToInsert)
		{
			int targetIndex = GetIndex(targetItem);

			if (targetIndex == NotFound) 
				return;

			Insert(targetIndex, itemsToInsert);
		}

		/// <summary>
		/// Insert items at the specified position.
		/// </summary>
		/// <param name="index">The position.</param>
		/// <param name="items">The items to insert.</param>
		public virtual void Insert(int index, TC items)
		{
			_isTransaction = true;
			int currentIndex = index;
			IEnumerator<T> itemList = ((IBasicList<T>)items).GetEnumerator();

			while (itemList.MoveNext())
			{
                
				// The single-item Insert removes an existing copy first, so an item already
				// present is moved rather than duplicated.
				Insert(currentIndex, itemList.Current);
				// The next item goes right after this one, wherever an earlier copy of it stood.
				currentIndex = FindPosition(itemList.Current) + 1;
			}

			_isTransaction = false;
			RebuildIndex();
		}

		#endregion

		#region Protected methods

		/// <summary>
		/// (Re)builds the hash index.
		/// </summary>
		protected virtual void RebuildIndex()
		{
			if (_isTransaction)
				return;

			_indexByUniqueId.Clear();

			for (int index = 0; index < Count; index++)
			{
                string itemId = ((IExtendedListItem)this[index]).UniqueIdentifier;

                // With duplicates in the list, the first position wins, matching what Add keeps.
                if (_indexByUniqueId.ContainsKey(itemId))
                {
                    continue;
                }
				_indexByUniqueId.Add(itemId, index);

			}
		}

		/// <summary>
		/// Returns the position of an item in the collection.
		/// </summary>
		/// <param name="uniqueIdentifier">The unique identifier string.</param>
		/// <returns>The position of the element, otherwise -1.</returns>
		protected int GetIndex(string uniqueIdentifier)
		{
			// Hashtable boxes the position, hence the unboxing cast.
			return !_indexByUniqueId.ContainsKey(uniqueIdentifier) ? NotFound : (int)_indexByUniqueId[uniqueIdentifier];
		}

		/// <summary>
		/// Returns the position of an item in the collection.
		/// </summary>
		/// <param name="item">The item we are looking for in the items.</param>
		/// <returns>The position of the element, otherwise -1.</returns>
		protected int GetIndex(T item)
		{
			string uniqueIdentifier = ((IExtendedListItem)item).UniqueIdentifier;
			
			return GetIndex(uniqueIdentifier);
		}

		/// <summary>
		/// Returns the current position of an item by scanning the list, without the index.
		/// </summary>
		/// <param name="item">The item we are looking for in the items.</param>
		/// <returns>The position of the element, otherwise -1.</returns>
		private int FindPosition(T item)
		{
			string uniqueIdentifier = ((IExtendedListItem)item).UniqueIdentifier;

			for (int index = 0; index < Count; index++)
			{
				if (((IExtendedListItem)this[index]).UniqueIdentifier == uniqueIdentifier)
					return index;
			}
			return NotFound;
		}
		#endregion
	}
}
