/*
 * Loads undeleted rows of AV_Users in UserName order. A nonzero group id filters by group and
 * takes precedence over the company id. With neither id set, the base Load(false) is used. After
 * loading, each row is wrapped in a User in place, so the indexer can cast entries to User.
 */
using System;
using System.Web;
using VelsaTix.TelneNo;

namespace VelsaTix.LorreLio
{
	public class UserCollection : DbObjectCollectionBase
	{
        /// <summary>
        /// A value of 0 means no company filter; the parameterless constructor leaves both ids at
        /// 0.
        /// </summary>
        private readonly int _mNCompanyId;
        private readonly int _mNGroupId;

        /// <summary>
        /// Passes the reload to the command object returned by AppContext and returns its result.
        /// </summary>
        public static bool ReloadUsersInformations()
        {
            MelveZo.IAVSReplicableCommand oAsWCommand = MelveZo.AppContext.GetAVSReplicableCommand();
            return oAsWCommand.ReloadUserInfos();
        }

		public UserCollection()
		{
            Init();
		}

        public UserCollection(int companyId)
        {
            _mNCompanyId = companyId;
            Init();
        }

        public UserCollection(int companyId, int groupId)
        {
            _mNCompanyId = companyId;
            _mNGroupId = groupId;
            Init();
        }

        private void Init()
        {
            // Sets the table and its id and name columns before any load runs.
            Init("AV_Users", "UserId", "UserName");

            // For example, companyId 3 with groupId 7 runs only the GroupId query.
            if (_mNGroupId != 0)
            {
                var sSql = "SELECT * FROM [AV_Users] WHERE [GroupId]=" + _mNGroupId + " AND [isDeleted]=0 order by [UserName];";
                Load(sSql);
            }
            else if (_mNCompanyId != 0)
            {
                var sSql = "SELECT * FROM [AV_Users] WHERE [CompanyId]=" + _mNCompanyId + " AND [isDeleted]=0 order by [UserName];";
                Load(sSql);
            }
            else
            {
                Load(false);
            }

            // Replaces each loaded row with a User built from it.
            for (var i = 0; i < Count; i++)
            {
                var e = new User((DbObjectComposite)List[i]);
                List[i] = e;
            }
        }

		public User this[int index] {
			
			// Throws InvalidCastException if an entry is not a User, for example one stored
			// through the base list.
			get { return (User)List[index]; }
			set { List[index] = value; }
		}
		


	}
}
