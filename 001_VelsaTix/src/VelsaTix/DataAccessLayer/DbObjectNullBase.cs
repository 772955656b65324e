/*
 * Gives null-object implementations of IDbObject. They report fixed defaults, throw
 * InvalidOperationException from every mutating or lifecycle call, and derive their hash from Id
 * alone. Subclasses choose the identity through Init.
 */
using System;
using VelsaTix.Core;
using VelsaTix.Security.Cryptography;

namespace VelsaTix.DataAccessLayer
{
    public abstract class DbObjectNullBase : IDbObject, IExceptionnable, IMd5
    {
        protected DbObjectNullBase()
        {
            Name = string.Empty;
            Id = 0;
        }

        /// <summary>
        /// Id has a private setter, so the constructor and this method are the only ways to set it.
        /// Name can also be changed later through its public setter.
        /// </summary>
        protected void Init(int id, string name)
        {
            Id = id;
            Name = name;
        }

        #region implementation of IDbObject

        public int Id { get; private set; }

        public string Name { get; set; }

        /// <summary>
        /// ApplyTo is a constant, and assigning it throws instead of being silently ignored.
        /// </summary>
        public int ApplyTo
        {
            get { return 4; }
            set { throw new InvalidOperationException("Cannot change the level of null DbObject"); }
        }

        public int CreatedBy
        {
            get { return 1 /*Default Administrator*/; }
        }

        public double CreatedAt
        {
            get { return 0.0 /*Long long time ago*/; }
        }

        public int UpdatedBy
        {
            get { return 1 /*Default Administrator*/; }
        }

        public double UpdatedAt
        {
            get { return 0.0 /*Long long time ago */; }
        }

        public bool IsDeleted
        {
            get { return false; }
        }

        public int DeletedBy
        {
            get { return 0; }
        }

        public double DeletedAt
        {
            get { return 0.0; }
        }

        public string FriendlyTypeName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// These throw instead of returning false, so a caller that only checks the boolean result
        /// will see an exception. LastException stays null.
        /// </summary>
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

        #endregion

        /// <summary>
        /// Only the Id, formatted with the invariant culture, is hashed. Two null objects with the
        /// same Id produce the same value whatever their Name.
        /// </summary>
        public virtual string GetMd5()
        {
            var engine = new CryptographyEngine(CryptographyEngine.AlgorithmType.Md5);
            return engine.Encrypt(Id.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
