/*
 * Contract for a group record with company link, default settings, licence fields and a Users
 * collection, plus the database, exception and IMd5 contracts it inherits.
 */
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using System.Security.Cryptography;

namespace VelsaTix.User
{
    public interface IGroup : IDbObject, IExceptionnable, IMd5
    {
        #region Properties

        string GUID { get; set; }
        int CompanyId { get; set; }
        string Description { get; set; }
        int DefaultTabStyle { get; set; }
        int DefaultSurvey { get; set; }
        int DefaultPlugIn { get; set; }
        /// <summary>
        /// Declared as double, as are the date properties of IUser.
        /// </summary>
        double LicenceExpiration { get; set; }
        int LicenceEmail { get; set; }
        string LicenceSendAlertTo { get; set; }
        int DisableConcurrentUsers { get; set; }
        IUserCollection Users { get; set; }

		#endregion

		#region Methods

		void LoadUsers();

		#endregion
	}
}
