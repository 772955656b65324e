/*
 * Base for objects that stand for no stored record: Id and Name come from Init, audit properties
 * return fixed values, LastException is always null, and Save, Delete, Remove, Restore and setting
 * ApplyTo throw InvalidOperationException.
 */
namespace VelsaTix.TelneNo
{
	using System;
	using System.Globalization;
	using global::MelveZo;
	using VelreNix.Cryptography;

	public abstract class DbObjectNullBase : IDbObject, IExceptionnable, IMD5
	{
		protected DbObjectNullBase()
		{
			Name = string.Empty;
			Id = 0;
		}

		/// <summary>
		/// The constructor sets Id 0 and an empty Name; derived classes call this to set both.
		/// </summary>
		protected void Init(int id, string name)
		{
			Id = id;
			Name = name;
		}

		public int Id { get; private set; }

		public string Name { get; set; }

		/// <summary>
		/// Fixed level of 4; any write throws.
		/// </summary>
		public int ApplyTo
		{
			get { return 4; }
			set { throw new InvalidOperationException("Cannot change the level of null DbObject"); }
		}

		public int CreatedBy
		{
			get { return 1; }
		}

		public double CreationDate
		{
			get { return 0; }
		}

		public int UpdatedBy
		{
			get { return 1; }
		}

		public double UpdateDate
		{
			get { return 0; }
		}

		public bool IsDeleted
		{
			get { return false; }
		}

		public int DeletedBy
		{
			get { return 0; }
		}

		public double DeletionDate
		{
			get { return 0; }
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
			get { return null; }
		}

		/// <summary>
		/// Hashes only the invariant-culture Id text, so two instances with the same Id and
		/// different names give the same digest unless a derived class overrides this.
		/// </summary>
		public virtual string GetMD5()
		{
			CryptographyEngine oEngine = new CryptographyEngine(CryptographyEngine.AlgorithmType.MD5);
			return oEngine.Encrypt(Id.ToString(CultureInfo.InvariantCulture));
		}
	}
}
