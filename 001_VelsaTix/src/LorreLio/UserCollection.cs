using System;
using System.Collections.Generic;
using TelneNo;
using MelveZo;

namespace LorreLio
{
    /// <summary>
    /// Users of AV_Users, filtered by group, else by company, else all; each item is replaced by a
    /// User object after loading.
    /// </summary>
    public class UserCollection : DbObjectCollectionBase
    {
        private int m_nCompanyId;
        private int m_nGroupId;

        /// <summary>
        /// Recharge les informations de tous les utilisateurs sur les serveurs
        /// </summary>
        /// <returns></returns>
        public static bool ReloadUsersInformations()
        {
            IAVSReplicableCommand MyAvsCmd = AppContext.GetAVSReplicableCommand();
            return MyAvsCmd.ReloadUserInfos();
        }

        /// <summary>
        /// Load all users
        /// </summary>
        public UserCollection()
        {
            Init();
        }

        /// <summary>
        /// Load all users included in the company
        /// </summary>
        /// <param name="CompanyId"></param>
        public UserCollection(int CompanyId)
        {
            m_nCompanyId = CompanyId;
            Init();
        }

        /// <summary>
        /// Load all users included in the Group
        /// </summary>
        /// <param name="CompanyId"></param>
        /// <param name="GroupId"></param>
        public UserCollection(int CompanyId, int GroupId)
        {
            m_nCompanyId = CompanyId;
            m_nGroupId = GroupId;
            Init();
        }

        private void Init()
        {
            Init("AV_Users", "UserId", "UserName");
            // A group id takes precedence over the company id; ids of 0 mean no filter, so
            // UserCollection(0, 0) loads every user.
            if (m_nGroupId != 0)
            {
                string strQuery = "SELECT * FROM [AV_Users] WHERE [GroupId]=" + m_nGroupId + " AND [isDeleted]=0 order by [UserName];";
                Load(strQuery);
            }
            else if (m_nCompanyId != 0)
            {
                string strQuery = "SELECT * FROM [AV_Users] WHERE [CompanyId]=" + m_nCompanyId + " AND [isDeleted]=0 order by [UserName];";
                Load(strQuery);
            }
            else Load(false);

            //Rechargement des utilisateurs en utilsiant la classe User
            for (int i = 0; i < this.Count; i++)
            {
                User MyUser = new User((DbObjectComposite)List[i]);
                List[i] = MyUser;
            }
        }

        public new User this[int Index]
        {
            get { return (User)this.List[Index]; }
            set { List[Index] = value; }
        }
    }
}
