using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MelveZo
{
	/// <summary>
	/// Base for an extended list.
	/// An extended list is a list with an index added (based on the item's unique identifyer, 
	/// in order to get faster search on specified items. 
	/// </summary>
    [Serializable, ComVisible(false)]
    public abstract class ExtendedListBase<T, C> : BasicListBase<T>, IExtendedList<T, C> where T : IExtendedListItem where C : IBasicList<T>
	{
		///<summary>
		/// Index used when item not found.
		///</summary>
		///<remarks>This index is often used in method that return the index of a resource</remarks>
		protected const int NOT_FOUND = -1;

        /// <summary>
        /// Maps each UniqueIdentifier to its position in the list. Every method that shifts
        /// positions must rebuild it, or lookups return stale indexes.
        /// </summary>
        Hashtable m_arrIndexByUniqueId = new Hashtable();

        /// <summary>
        /// While true, RebuildIndex does nothing, so bulk operations rebuild once at the end
        /// instead of after every item.
        /// </summary>
        private bool m_isTransaction;


        /// <summary>
        /// Adds an object to the end of the Collection object.
        /// </summary>
        /// <param name="item">Object to be added to the end of the Collection.</param>
        public override void Add(T item)
        {
			string key = item.UniqueIdentifier;
			// Duplicates are silently ignored, so the list keeps at most one entry per
			// UniqueIdentifier.
			if (m_arrIndexByUniqueId.ContainsKey(key))
				// This item is already defined in the list. Quit
				return;
            // Count before base.Add is the new item's position, e.g. adding to a list of 3 indexes
            // it at 3 with no rebuild.
            m_arrIndexByUniqueId.Add(key, Count);
			base.Add (item);
        }

        /// <summary>
        /// Removes all objects from the Collection object.
        /// </summary>
        public override void Clear()
        {
            m_arrIndexByUniqueId.Clear();
            base.Clear();
        }
		/// <summary>
		/// Inserts an object into the Collection at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index location to insert the object.</param>
		/// <param name="item">The object to insert.</param>
        public override void Insert(int index, T item)
        {
			int pos = index;
			int tmpPos = m_isTransaction ? FindPosition(item.UniqueIdentifier) : GetIndex(item);
			if (tmpPos != NOT_FOUND)
			{
				// Removing an earlier copy shifts later items down by one. Moving an item from 1
				// to 4 ends up inserting at 3.
				if (tmpPos < pos) 
					pos--;
				 // Item already exists. Remove it
				bool oldTrans = m_isTransaction;
				// Suppresses the rebuild inside Remove. The index stays stale until the
				// RebuildIndex call below, and GetIndex must not be used between them.
				m_isTransaction = true;
				Remove (item);
				m_isTransaction = oldTrans;
			}
            base.Insert(pos, item);
			RebuildIndex();
        }

        /// <summary>
        /// Removes the specified object from the collection.
        /// </summary>
        /// <param name="Item">The object to remove.</param>
        public override void Remove(T Item)
        {
            base.Remove(Item);
            RebuildIndex();
        }

        /// <summary>
        /// Removes the object at the specified index of the collection.
        /// </summary>
        /// <param name="Index">The zero-based index of the object to remove.</param>
        public override void RemoveAt(int Index)
        {
            base.RemoveAt(Index);
            RebuildIndex();
        }
		
        /// <summary>
        /// replace an item in the collection, if the item is not found, nothing is changed.
        /// </summary>
        /// <param name="item">The new item.</param>
		/// <returns>a boolean value indicating whether the item was found or not</returns>
        public virtual bool Update(T item)
        {
			// get the index base on the unique identifier
			int index = GetIndex(item);
			if (index == NOT_FOUND)
				return false;
			// and replace the item
			this[index] = item;
			return true;
        }
        /// <summary>
        /// replace all items in the collection, items that aren't found are ignored.
        /// </summary>
        /// <param name="Items">the collection of new items.</param>
		/// <returns>Always true.</returns>
        public virtual bool Update(C Items)
        {
            // update each item
			m_isTransaction = true;
            // Cast to IBasicList<T> so the enumerator comes from the list contract and not from
            // C's own members.
            System.Collections.IEnumerator objEnum = ((IBasicList<T>)Items).GetEnumerator();
            while (objEnum.MoveNext())
            {
                Update((T)objEnum.Current);
            }
			// Update only replaces items in place, so positions do not change and no rebuild is
			// needed after the loop.
			m_isTransaction = false;
            return true;
        }
        /// <summary>
        /// Search in the collection for a specified item based on its unique identifier.
        /// </summary>
        /// <param name="uniqueIdentifier"></param>
        /// <returns></returns>
		/// <remarks>
		/// This method uses the index for searching
		/// </remarks>
        public virtual T GetFromUniqueIdentifier(string uniqueIdentifier)
        {
            int intIndex = GetIndex(uniqueIdentifier);
            if (intIndex == NOT_FOUND)
                return default(T);
            return this[intIndex];
        }
        /// <summary>
        /// addds a collection of objects to the end of the Collection object.
        /// </summary>
        /// <param name="Items">The collection of objects to add to the end of the collection.</param>
        public virtual void Add(C Items)
        {
			// Add keeps the index current by itself and never calls RebuildIndex, so the flag
			// changes nothing here.
			m_isTransaction = true;
			System.Collections.IEnumerator objEnum = ((IBasicList<T>)Items).GetEnumerator();
            while (objEnum.MoveNext())
            {
                Add((T)objEnum.Current);
            }
			m_isTransaction = false;
        }
        /// <summary>
        /// Removes the object in the collection
        /// </summary>
        /// <param name="Items">items to remove</param>
        public virtual void Remove(C Items)
		{
			m_isTransaction = true;
			System.Collections.IEnumerator objEnum = ((IBasicList<T>)Items).GetEnumerator();
            while (objEnum.MoveNext())
            {
                Remove(((T)objEnum.Current));
            }
			m_isTransaction = false;
			// The removals above skipped rebuilding, so the index is rebuilt once here.
			RebuildIndex();
        }
        /// <summary>
        /// inserts an object into the collection before a targeted specified object.
        /// </summary>
        /// <param name="TargetItem">Item targeted.</param>
        /// <param name="ItemToInsert">Item to insert.</param>
        public virtual void Insert(T TargetItem, T ItemToInsert)
        {
			// If the target is missing, nothing is inserted.
			int intTargetIndex = GetIndex(TargetItem);
			if (intTargetIndex==NOT_FOUND)
				return;
			Insert(intTargetIndex, ItemToInsert);
        }
        /// <summary>
        /// inserts a collection of objects to the specified targeted object.
        /// </summary>
        /// <param name="TargetItem">Target item</param>
        /// <param name="ItemsToInsert">collection of items to insert.</param>
        public virtual void Insert(T TargetItem, C ItemsToInsert)
        {
			int intTargetIndex = GetIndex(TargetItem);
			if (intTargetIndex==NOT_FOUND)
				return;
			Insert(intTargetIndex, ItemsToInsert);
        }
        /// <summary>
        /// Inserts a collection of objects into the Collection at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index location to insert the object.</param>
        /// <param name="Items">The collection of objects to insert.</param>
        public virtual void Insert(int index, C Items)
        {
			m_isTransaction = true;
			int intCurrentTargetIndex = index;
			System.Collections.IEnumerator objEnum = ((IBasicList<T>)Items).GetEnumerator();
            while (objEnum.MoveNext())
            {
				// Insert items from the targeted position
                Insert(intCurrentTargetIndex, (T)objEnum.Current);
				// The next item goes right after this one, wherever an earlier copy of it stood
				intCurrentTargetIndex = FindPosition(((T)objEnum.Current).UniqueIdentifier) + 1;
            }
			m_isTransaction = false;
			// One rebuild after the loop restores the index for all the inserted items.
			RebuildIndex();
        }
		/// <summary>
		/// Rebuild the index
		/// </summary>
		protected virtual void RebuildIndex()
		{
			if (!m_isTransaction)
			{
				m_arrIndexByUniqueId.Clear();
				for (int i=0; i<Count; i++)
				{
					string key = this[i].UniqueIdentifier;
					// If the list holds duplicate identifiers, the first position wins. This
					// matches Add, which keeps the earliest entry.
					if (m_arrIndexByUniqueId.ContainsKey(key))
						continue;
					m_arrIndexByUniqueId.Add(key, i);
				}
			}
		}
		/// <summary>
		/// Find the index of a object with a given unique identifier in the collection
		/// </summary>
		/// <param name="UniqueIdentifier">unique identifier to search</param>
		/// <returns>-1 is not found</returns>
		protected int GetIndex(string UniqueIdentifier)
		{
			// A null identifier makes Hashtable throw ArgumentNullException here instead of
			// returning NOT_FOUND.
			if (!m_arrIndexByUniqueId.ContainsKey(UniqueIdentifier))
				return NOT_FOUND;
			return (int)m_arrIndexByUniqueId[UniqueIdentifier];
		}
		/// <summary>
		/// Find the index of a object with a given value with the same unique identifier in the collection
		/// </summary>
		/// <param name="Item">item to search</param>
		/// <returns>-1 if not found</returns>
		protected int GetIndex(T Item)
		{
			// The lookup uses only the identifier, so a different object with the same
			// UniqueIdentifier matches.
			string key = Item.UniqueIdentifier;
			return GetIndex(key);
		}
		/// <summary>
		/// Find the current position of an identifier by scanning the list, without using the index
		/// </summary>
		/// <param name="key">unique identifier to search</param>
		/// <returns>-1 if not found</returns>
		private int FindPosition(string key)
		{
			for (int i=0; i<Count; i++)
				if (this[i].UniqueIdentifier == key)
					return i;
			return NOT_FOUND;
		}
	}
}
