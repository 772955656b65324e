/*
 * Walks an ArrayList by index and casts each element to T, serving both the generic and the
 * non-generic enumerator interfaces. Reading Current before the first MoveNext, or after Reset or
 * Dispose, throws EnumeratorCurrentOutOfRange, whose Message returns a fixed text.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace MelveZo
{
	#region T Enumerator Template Class
	//=========================================================
	//	Template Enumerator : Generic Enumerator
	//=========================================================
	[ComVisible(false)]
	public class EnumeratorBase<T> : System.Collections.Generic.IEnumerator<T>
	{
		private ArrayList m_arrList;
		/// <summary>
		/// -1 means "before the first element". Init, Reset and Dispose all return to it, and both
		/// Current getters test only for this value.
		/// </summary>
		private int m_nCurrentElement = -1;
		public EnumeratorBase(ArrayList List)
		{
			Init(List);
		}
		protected void Init(ArrayList List)
		{
			m_nCurrentElement = -1;
			m_arrList = List;
		}

		// IEnumerator<T>
		public T Current{
			get{	if (m_nCurrentElement == -1)
						throw new EnumeratorCurrentOutOfRange();
				return (T)m_arrList[m_nCurrentElement];	}
		}

		// IDisposable
		public void Dispose(){
			m_arrList = null;
			m_nCurrentElement = -1;
		}

		// IEnumerator
		object System.Collections.IEnumerator.Current{
			get{if (m_nCurrentElement == -1)
					throw new EnumeratorCurrentOutOfRange();
				return (T)m_arrList[m_nCurrentElement];}
		}

		// IEnumerator
		public bool MoveNext(){
			// An empty list answers false without advancing, so the index stays at -1.
			if (m_arrList.Count == 0)
				return false;
			m_nCurrentElement++;
			// With three elements, MoveNext moves to indexes 0, 1 and 2 and returns true each
			// time, then moves to 3 and returns false.
			return (m_nCurrentElement<m_arrList.Count);
		}

		// IEnumerator
		public void Reset(){
			m_nCurrentElement = -1;
		}
	}
	#endregion
	#region Exceptions
	public class EnumeratorCurrentOutOfRange : System.Exception
	{
		private const string MESSAGE = @"Cannot obtain the Current object from the enumerator.The MoveNext() method was not called or the enumerator was reset.";
		private string m_strMessage = string.Empty;
		public EnumeratorCurrentOutOfRange()
		{
			m_strMessage = MESSAGE;
		}

		public override string Message
		{
			get { return m_strMessage; }
		}
	}
	#endregion
}
