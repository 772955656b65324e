/*
 * Abstract placeholder IDbObject whose id and name are set once by a subclass through Init. Its
 * audit properties return fixed values, and renaming, changing ApplyTo, Save, Delete, Remove and
 * Restore all throw InvalidOperationException. LastException is always null.
 */
using System;

namespace TelneNo
{
	/// <summary>
	/// Summary description for DbObjectNullBase.
	/// </summary>
	public abstract class DbObjectNullBase : IDbObject, MelveZo.IExceptionnable, MelveZo.IMD5
	{
		#region DbObject Implementation
		private string m_strName = string.Empty;
		private int m_nId;
		/// <summary>
		/// This is the only way to set the id and name, because the Name setter throws.
		/// </summary>
		protected void Init(int Id, string Name)
		{
			m_nId = Id;
			m_strName = Name;
		}

		public int Id
		{
			get { return m_nId;}
		}
		public string Name
		{
			get { return m_strName; }
			set { throw new InvalidOperationException("Cannot rename the null DbObject");}
		}
		public int ApplyTo 
		{
			// Always reports 4, and the setter throws.
			get {return 4;}
			set {throw new InvalidOperationException("Cannot change the level of null DbObject");}
		}
		public int CreatedBy
		{
			get {return 1;}
		}
		public double CreationDate
		{
			get {return 0;}
		}
		public int UpdatedBy
		{
			get {return 1;}
		}
		public double UpdateDate
		{
			get {return 0;}
		}
		public bool IsDeleted
		{
			get { return false;}
		}
		public int DeletedBy
		{
			get { return 0;}
		}
		public double DeletionDate
		{
			get { return 0;}
		}
		public bool Save()
		{
			throw new InvalidOperationException("Cannot save the null DbObject");
		}
		public bool Delete()
		{
			throw new InvalidOperationException("Cannot delete the null DbObject");
		}
		public bool Remove()
		{
			throw new InvalidOperationException("Cannot remove the null DbObject");
		}
		public bool Restore()
		{
			throw new InvalidOperationException("Cannot restore the null DbObject");
		}		
		public Exception LastException
		{
			get {return null;}
		}
		#endregion
		#region IMD5 Memebers
		/// <summary>
		/// The hash covers only the Id, so two null objects with the same id give the same value;
		/// subclasses may override it.
		/// </summary>
		public virtual string GetMD5()
		{
			VelreNix.Cryptography.CryptographyEngine me = new VelreNix.Cryptography.CryptographyEngine(VelreNix.Cryptography.CryptographyEngine.AlgorithmType.MD5);
			return me.Encrypt(Id.ToString());
		}
		#endregion
		
	}
}
