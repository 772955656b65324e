/*
 * Thrown by the enumerators when Current is read before MoveNext or after Reset; the constructor
 * stores a fixed text, and the overridden Message returns it instead of the base message.
 */
using System;

namespace VelsaTix.Core
{
	public class EnumeratorCurrentOutOfRange : Exception
	{
		#region Constants
		private const string DefaultMessage = "Cannot obtain the Current object from the enumerator." +
		                                      "The MoveNext() method was not called or the enumerator was reset.";
		#endregion
		#region Private Members
		private readonly string _currentMessage = string.Empty;
		#endregion
		#region Override Methods

		public EnumeratorCurrentOutOfRange()
		{
			_currentMessage = DefaultMessage;
		}
		#endregion

		#region Override Properties
		public override string Message
		{
			get { return _currentMessage; }
		}
		#endregion
	}

}
