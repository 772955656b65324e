using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VelsaTix.Core
{
	/// <summary>
	/// Base item collection enumerator.
	/// </summary>
	[ComVisible(false)]
	public class EnumeratorBase<T> : IEnumerator<T>
	{
		#region Private Members
		private ArrayList _list;
		private int _currentIndex = -1;
		#endregion

		#region Constructors
		public EnumeratorBase(ArrayList list)
		{
			Init(list);
		} 
		#endregion

		#region Protected Methods
		protected void Init(ArrayList list)
		{
			_currentIndex = -1;
			_list = list;
		}
		#endregion
		#region Public methods
		/// <summary>
		/// Gets the element in the collection at the current position of the enumerator.
		/// </summary>
		public T Current
		{
			get
			{
				// Reading before the first MoveNext or after Reset throws; reading past the end
				// throws from the list instead.
				if (_currentIndex == -1)
				{
					throw new EnumeratorCurrentOutOfRange();
				}
				return (T) _list[_currentIndex];
			}
		}

		/// <summary>
		/// Releases all resources used by an object of the <strong>EnumeratorBase</strong> class.
		/// </summary>
		public void Dispose()
		{
			// After Dispose the list is null, so any later MoveNext throws.
			_list = null;
			_currentIndex = -1;
		}
		#endregion

		#region IEnumerator Members

		object IEnumerator.Current
		{
			get
			{
				if (_currentIndex == -1)
				{
					throw new EnumeratorCurrentOutOfRange();
				}
				return (T) _list[_currentIndex];
			}
		}
		/// <summary>
		/// Advances the enumerator to the next element of the collection.
		/// </summary>
		/// <returns>true if the enumerator was successfully advanced to the next element; false if the enumerator has passed the end of the collection.</returns>
		public bool MoveNext()
		{
			// An empty list never moves the index, so Current stays unreadable.
			if (_list.Count == 0) return false;
			_currentIndex++;
			// Each further call keeps incrementing and still returns false.
			return _currentIndex < _list.Count;
		}

		/// <summary>
		/// Sets the enumerator to its initial position, which is before the first element in the collection.
		/// </summary>
		public void Reset()
		{
			_currentIndex = -1;
		} 
		#endregion
	}
}
