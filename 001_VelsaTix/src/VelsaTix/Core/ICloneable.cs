using System.Runtime.InteropServices;

namespace VelsaTix.Core
{
	/// <summary>
	/// Defines a generic method for copying a object
	/// </summary>
	/// <typeparam name="T">The Type of the copied object</typeparam>
	[ComVisible(false)]
	public interface ICloneable<out T>
	{
		/// <summary>
		/// Creates a new instance that is a copy of the current object
		/// </summary>
		/// <returns>A copy of the current object of type T</returns>
		T Clone();
	}
}
