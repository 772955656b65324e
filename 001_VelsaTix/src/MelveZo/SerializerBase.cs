namespace MelveZo
{
	using System;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;

	/// <summary>
	/// Base class for serializer
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public abstract class SerializerBase<T> : ISerializer<T>, IExceptionnable
	{
		/// <summary>
		/// Serialize the element of the given type into the specified file name
		/// </summary>
		/// <param name="Element">Element to serialize</param>
		/// <param name="FileName">Path to the file where the element will be serialized</param>
		/// <returns>
		/// -true: Succeed
		/// -false: otherwise
		/// </returns>
		public virtual bool Serialize(T Element, string FileName)
		{
			// FileMode.Create truncates an existing file, so saving to the same path replaces its
			// previous content.
			var fs = new FileStream(FileName, FileMode.Create);
			var binaryFormatter = new BinaryFormatter();
			binaryFormatter.Serialize(fs, Element);
			fs.Close();
			return true;
		}
		/// <summary>
		/// Deserialize the object contained in the given file name
		/// </summary>
		/// <param name="FileName">Path to the file where the element is serialized</param>
		/// <returns>Element retrieved from the specified file name</returns>
		public virtual T Deserialize(string FileName)
		{
			// FileMode.Open throws when the file does not exist; LoadTemporary checks File.Exists
			// before calling this.
			var fs = new FileStream(FileName, FileMode.Open);
			var binaryFormatter = new BinaryFormatter();
			object obj = binaryFormatter.Deserialize(fs);
			fs.Close();
			// A stream that held a null yields null here; returning default(T) avoids an unboxing
			// cast failure when T is a value type.
			if (obj == null)
			{
				return default(T);
			}
			return (T)obj;
		}
        
		/// <summary>
		/// Holds only the latest exception passed to SetException; nothing here clears it.
		/// </summary>
		private Exception m_MyLastException;
		/// <summary>
		/// Get last exception occured in the Serializer
		/// </summary>
		public Exception LastException
		{
			get { return m_MyLastException; }
		}

		/// <summary>
		/// Set last exception occured in the Serializer
		/// </summary>
		/// <param name="ex">Exception to keep</param>
		protected void SetException(Exception ex)
		{
			m_MyLastException = ex;
		}
	}
}
