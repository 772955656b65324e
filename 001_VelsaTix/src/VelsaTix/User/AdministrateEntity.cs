/*
 * Loads, edits and writes back the set of companies, groups and users that one user may
 * administrate, kept as three in-memory key sets. The constructor runs Init at once, which reads
 * that user's UsersAdmin allocation rows through four SQL queries and widens each allocation to
 * the related company, group and user ids. When nothing is found, it falls back to the user's own
 * company, group and group members. Callers read the sets with Contains, Count and the indexer,
 * change them with Add and Clear, and persist them with Save; nothing reaches the database until
 * Save runs.
 */
#region Imports

using System;
using System.Globalization;
using HashList = MelveZo.HashList;
using static MelveZo.ConverterExtensions;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;

#endregion

namespace VelsaTix.User
{
    /// <summary>
    /// Cette classe décrit l'entité Administrate (les Allocations dans le menu Suppression/restauration)
    /// </summary>
    public class AdministrateEntity
    {
        #region EntityType

        /// <summary>
        /// Enumeration of the Users Administration Entity types
        /// </summary>
        public enum eEntityType
        {
            /// <summary>
            /// These numbers are written to and matched against the UsersAdmin type column, both in
            /// the HAVING and WHERE clauses of Init and in the DELETE and INSERT of SaveEntity, so
            /// changing one changes which stored rows are read and overwritten.
            /// </summary>
            Company = 3,
            Group = 2,
            User = 1,
        }
         

        /// <summary>
        /// Id of the user whose rights are loaded and saved; it is concatenated into every query as
        /// the owner filter and written as the UserId column on insert.
        /// </summary>
        private readonly int _userId;
        /// <summary>
        /// Each set is keyed by the entity id formatted with the invariant culture, such as "42",
        /// with a value of true; only the keys matter, and they let Add ignore duplicates.
        /// </summary>
        private HashList _companies;
        private HashList _groups;
        private HashList _users;
        /// <summary>
        /// Used only by the fallback in Init, to load the user and the members of the user's group
        /// through UserFactory.
        /// </summary>
        private readonly IContext _context;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructeur
        /// </summary>
        /// <param name="context"></param>
        /// <param name="userId">Id de l'utilisateur gérant le menu SUP_RES</param>
        public AdministrateEntity(IContext context,int userId)
        {
            _context = context;
            _userId = userId;
            // Init runs from the constructor, so each new instance costs at least four database
            // queries and reflects the allocation table as it was at construction time.
            Init();
        }

        #endregion

        #region Private methode
        /// <summary>
        /// Initialisation des différentes listes en fonction d'un utilisateur (_userId)
        /// </summary>
        private void Init()
        {
            string userTable = Table.Users.TableName;
            string groupTable = Table.Groups.TableName;
            string companyTable = Table.Companies.TableName;
            string allocationTable = Table.UsersAdmin.TableName;
            //to shorthen the SQL query below
            string userId = Table.Users.Id;
            string allocationUserId = Table.UsersAdmin.Id;
            string allocationType = Table.UsersAdmin.Type;
            string userCompanyId = Table.Users.CompanyId;
            string userGroupId = Table.Users.GroupId;

            // Fresh empty sets; every query below only adds to them through Add, which skips ids
            // already present, so an id returned by several queries is stored once.
            _companies = new HashList();
            _groups = new HashList();
            _users = new HashList();

            // One Query object serves all four readers below; each reader is disposed by its using
            // block before the next query is issued.
            Query query = QueryFactory.GetQuery();

            //Extraction des utilisateurs sur lesquel _userId a des droits sur l'élément "Société" 
            string strSql = "SELECT " + userTable + "." + userGroupId + ","
                            + userTable + "." + userId + ","
                            + allocationTable + "." + allocationUserId
                            + " FROM " + allocationTable
                            + " INNER JOIN (" + companyTable
                            + " INNER JOIN " + userTable
                            + " ON " + companyTable + "." + userCompanyId + " = " + userTable + "." + userCompanyId + ") ON " + allocationTable + "." + allocationUserId + " = " + companyTable + "." + userCompanyId
                            + " GROUP BY " + allocationTable + "." + allocationType + ", " + allocationTable + "." + userId + ", " + userTable + "." + userGroupId + ", " + userTable + "." + userId + "," + allocationTable + "." + allocationUserId
                            + " HAVING (" + allocationTable + "." + allocationType + "=" + (int)eEntityType.Company + " AND " + allocationTable + "." + userId + "=" + _userId + ")";

            // First query: company-type allocations, joined to the companies and to the users of
            // each company on the company id. The GROUP BY over every selected and filtered column
            // removes duplicate rows, and HAVING keeps rows of type Company whose allocation-table
            // column named by Table.Users.Id equals _userId. Because both joins are inner joins, a
            // company with no users yields no row here and is not added by this query.
            using (System.Data.IDataReader reader = query.GetReader(strSql))
            {

                // Example: an allocation to company 3 whose users are 10 in group 4 and 11 in
                // group 5 gives two rows, adding company 3 once, groups 4 and 5, and users 10 and
                // 11.
                while (reader.Read())
                {
                    //Remplissage de la liste _companies
                    var userIdValue = (int)reader[allocationUserId];
                    // In this query the allocation's target id column holds the company id. The
                    // (int) casts need non-null integer columns; a DBNull or another type throws
                    // InvalidCastException, which escapes the constructor.
                    Add(userIdValue, eEntityType.Company);


                    //Remplissage de la liste _groups     
                    var groupIdValue = (int)reader[userGroupId];
                    Add(groupIdValue, eEntityType.Group);

                    //Remplissage de la liste _users        
                    var userIdValueTemp = (int)reader[userId];
                    Add(userIdValueTemp, eEntityType.User);

                }
                reader.Close();
            }

            //Extraction des utilisateurs sur lesquel _userId a des droits sur l'élément "Groupe" 
            strSql = "SELECT " + groupTable + "." + userCompanyId + ","
                    + userTable + "." + userId + ","
                    + allocationTable + "." + allocationUserId
                    + " FROM (" + groupTable
                    + " INNER JOIN " + allocationTable
                    + " ON " + groupTable + "." + userGroupId + "=" + allocationTable + "." + allocationUserId + ") INNER JOIN " + userTable
                    + " ON " + groupTable + "." + userGroupId + "=" + userTable + "." + userGroupId + " GROUP BY " + allocationTable + "." + allocationType + "," + allocationTable + "." + userId + "," + groupTable + "." + userCompanyId + "," + userTable + "." + userId + "," + allocationTable + "." + allocationUserId
                    + " HAVING (" + allocationTable + "." + allocationType + "=" + (int)eEntityType.Group + " AND " + allocationTable + "." + userId + "=" + _userId + ")";

            // Second query: group-type allocations, joined from groups to the allocation on the
            // group id and to the users of that group. Here the allocation target is the group,
            // the company comes from the group row and each user from the users table; a group
            // with no users gives no row.
            using (System.Data.IDataReader reader = query.GetReader(strSql))
            {
                while (reader.Read())
                {
                    //Remplissage de la liste _companies
                    var companyIdValue = (int)reader[userCompanyId];
                    // The company is taken from the group's own company column, so administrating
                    // a group also lists the company that group belongs to.
                    Add(companyIdValue, eEntityType.Company);

                    //Remplissage de la liste _groups       
                    var groupIdValue = (int)reader[allocationUserId];
                    Add(groupIdValue, eEntityType.Group);

                    //Remplissage de la liste _users        
                    var userIdValue = (int)reader[userId];
                    Add(userIdValue, eEntityType.User);

                }
                reader.Close();
            }

            //Extraction des utilisateurs sur lesquel _userId a des droits sur l'élément "Utilisateur" 
            strSql = "SELECT " + userTable + "." + userCompanyId + ","
                    + userTable + "." + userGroupId + ","
                    + allocationTable + "." + allocationUserId
                    + " FROM " + userTable
                    + " INNER JOIN " + allocationTable
                    + " ON " + userTable + "." + userId + "=" + allocationTable + "." + allocationUserId
                    + " GROUP BY " + allocationTable + "." + allocationType + "," + allocationTable + "." + userId + "," + userTable + "." + userCompanyId + "," + userTable + "." + userGroupId + "," + allocationTable + "." + allocationUserId
                    + " HAVING (" + allocationTable + "." + allocationType + "=" + (int)eEntityType.User + " AND " + allocationTable + "." + userId + "=" + _userId + ")";

            // Third query: user-type allocations joined to the users table on the user id, giving
            // the target user plus the company and group that user belongs to.
            using (System.Data.IDataReader reader = query.GetReader(strSql))
            {
                while (reader.Read())
                {
                    //Remplissage de la liste _companies
                    var companyIdValue = (int)reader[userCompanyId];
                    Add(companyIdValue, eEntityType.Company);

                    //Remplissage de la liste _groups     
                    var groupIdValue = (int)reader[userGroupId];
                    Add(groupIdValue, eEntityType.Group);

                    //Remplissage de la liste _users        
                    var userIdValue = (int)reader[allocationUserId];
                    // Here the allocation target is the user id itself, whereas in the first two
                    // queries it was a company or a group.
                    Add(userIdValue, eEntityType.User);

                }
                reader.Close();
            }

            //Extraction des Groupes sur lesquel _userId a des droits sur l'élément "Société" 
            strSql = "SELECT " + groupTable + "." + userGroupId
                    + " FROM (" + companyTable
                    + " INNER JOIN " + allocationTable
                    + " ON " + companyTable + "." + userCompanyId + "=" + allocationTable + "." + allocationUserId + ") INNER JOIN " + groupTable
                    + " ON " + companyTable + "." + userCompanyId + " = " + groupTable + "." + userCompanyId
                    + " WHERE (" + allocationTable + "." + userId + "=" + _userId + ") AND " + "(" + allocationTable + "." + allocationType + "=" + (int)eEntityType.Company + ");";

            // Fourth query: all groups of every company allocated to _userId, filtered with a
            // plain WHERE. Groups without any users, which the first query cannot return, are
            // added here; groups already found are skipped by Add.
            using (System.Data.IDataReader reader = query.GetReader(strSql))
            {
                while (reader.Read())
                {
                    //Remplissage de la liste _groups       
                    int groupIdValue = (int)reader[userGroupId];
                    Add(groupIdValue, eEntityType.Group);
                }
                reader.Close();
            }


            // Without any right, the user administrates his own company, group and the users of this group
            if (Count(eEntityType.User) == 0 && Count(eEntityType.Group) == 0 && Count(eEntityType.Company) == 0)
            {
                // This fallback runs only when all three sets are still empty after the queries.
                // It adds the user's own company and group and every user that GetUserCollection
                // returns for that company and group, so a user with no allocation rows still
                // administrates their own surroundings.
                IUser user = UserFactory.GetUser(_context, _userId);

                this.Add(user.CompanyId, eEntityType.Company);
                this.Add(user.GroupId, eEntityType.Group);
                IUserCollection allUser = UserFactory.GetUserCollection(_context, user.CompanyId, user.GroupId);
                foreach (IUser currentUser in allUser)
                {
                    Add(currentUser.Id, eEntityType.User);
                }
            }
        }

        #endregion

        #region Public


        /// <summary>
        /// Ajouter un droit à l'utilisateur courant (_userId) sur l'élément itemType ayant l'identifiant itemId
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="itemType"></param>
        public void Add(int itemId, eEntityType itemType)
        {
            // The id is stored as its invariant-culture string. An id already present is left
            // alone, so Add(12, Group) twice leaves Count(Group) at 1. A null set is created
            // first, and a value outside the three cases does nothing.
            switch (itemType)
            {
                case eEntityType.Company:
                    // Instanciate list if it is not yet done
                    if (_companies == null)
                    {
                        _companies = new HashList();
                    }
                    if (!_companies.ContainsKey(itemId.ToString(CultureInfo.InvariantCulture)))
                    {
                        _companies.Add(itemId.ToString(CultureInfo.InvariantCulture), true);
                    }
                    break;
                case eEntityType.Group:
                    // Instanciate list if it is not yet done
                    if (_groups == null)
                    {
                        _groups = new HashList();
                    }
                    if (!_groups.ContainsKey(itemId.ToString(CultureInfo.InvariantCulture)))
                    {
                        _groups.Add(itemId.ToString(CultureInfo.InvariantCulture), true);
                    }
                    break;
                case eEntityType.User:
                    // Instanciate list if it is not yet done
                    if (_users == null)
                    {
                        _users = new HashList();
                    }
                    if (!_users.ContainsKey(itemId.ToString(CultureInfo.InvariantCulture)))
                    {
                        _users.Add(itemId.ToString(CultureInfo.InvariantCulture), true);
                    }
                    break;
            }
        }

        /// <summary>
        /// Supprimer tous les droits pour l'utilisateur courant _userId
        /// </summary>
        public void Clear()
        {
            // Empties the in-memory sets only; the stored allocation rows stay until Save runs,
            // which then deletes them and inserts nothing.
            ClearEntity(eEntityType.Company);
            ClearEntity(eEntityType.Group);
            ClearEntity(eEntityType.User);
        }

        /// <summary>
        /// Supprimer tous les droits pour l'itemType de l'utilisateur courant _userId
        /// </summary>
        /// <param name="itemType">Type d'entité Min:Company - groupe - user:Max</param>
        private void ClearEntity(eEntityType itemType)
        {
            // A null set is skipped, and a type outside the three cases falls through the switch
            // with no effect.
            switch (itemType)
            {
                case eEntityType.Company:
                    if (_companies == null)
                    {
                        return;
                    }
                    _companies.Clear();
                    break;
                case eEntityType.Group:
                    if (_groups == null)
                    {
                        return;
                    }
                    _groups.Clear();
                    break;
                case eEntityType.User:
                    if (_users == null)
                    {
                        return;
                    }
                    _users.Clear();
                    break;
            }
        }

        /// <summary>
        /// Save all entities for this user. First clear all ones and then
        /// rewrite all.
        /// </summary>
        public void Save()
        {
            // Each type is processed as its own delete-then-insert pass, in the order Company,
            // Group, User.
            SaveEntity(eEntityType.Company);
            SaveEntity(eEntityType.Group);
            SaveEntity(eEntityType.User);
        }

        /// <summary>
        /// Store all entities of itemType for this user
        /// </summary>
        /// <param name="itemType"></param>
        private void SaveEntity(eEntityType itemType)
        {
            // All stored rows of this type for _userId are deleted before the set is even looked
            // at, so a null set ends with no rows of that type.
            string strQuery = "DELETE FROM " + Table.UsersAdmin.TableName + " WHERE " + Table.UsersAdmin.UserId + "=" + _userId + " AND " + Table.UsersAdmin.Type + "=" + (int)itemType;
            Query query = QueryFactory.GetQuery();
            query.Execute(strQuery);
            HashList hashTable = null;
            switch (itemType)
            {
                case eEntityType.Company:
                    hashTable = _companies;
                    break;
                case eEntityType.Group:
                    hashTable = _groups;
                    break;
                case eEntityType.User:
                    hashTable = _users;
                    break;
            }
            if (hashTable == null)
            {
                return;
            }
            IDbFieldCollection fieldCollection = DbObjectFactory.GetDbFieldCollection();
            fieldCollection.Add(DbObjectFactory.GetDbField(Table.UsersAdmin.UserId, DbObjectFactory.eFieldType.Number, _userId));
            fieldCollection.Add(DbObjectFactory.GetDbField(Table.UsersAdmin.Type, DbObjectFactory.eFieldType.Number, (int)itemType));
            // Id is set to -1 so that the generated INSERT contains the text -1, which Replace
            // turns into {0}, giving one format string that is reused for every key.
            fieldCollection.Add(DbObjectFactory.GetDbField(Table.UsersAdmin.Id, DbObjectFactory.eFieldType.Number, -1));
            string sql = Query.GetInsertQuery(Table.UsersAdmin.TableName, fieldCollection).Replace("-1", "{0}");
            for (int i = 0; i < hashTable.Count; i++)
            {
                // Each key is the stored id string; for example, keys "5" and "12" produce two
                // INSERTs with Id 5 and Id 12, both with this UserId and this type.
                strQuery = String.Format(sql, hashTable.GetKey(i));
                query.Execute(strQuery);
            }
        }

        /// <summary>
        /// Is there an administrate right for the user itemId on the itemType ?
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public bool Contains(int itemId, eEntityType itemType)
        {
            // The id is looked up as its invariant-culture string, the same form Add stores; a
            // null set or an unknown type answers false.
            switch (itemType)
            {
                case eEntityType.Company:
                    return _companies != null && _companies.ContainsKey(itemId.ToString(CultureInfo.InvariantCulture));
                case eEntityType.Group:
                    return _groups != null && _groups.ContainsKey(itemId.ToString(CultureInfo.InvariantCulture));
                case eEntityType.User:
                    return _users != null && _users.ContainsKey(itemId.ToString(CultureInfo.InvariantCulture));
                default:
                    return false;
            }
        }

        /// <summary>
        /// Retourne l'identifiant de l'élément de type itemType d'indice index
        /// </summary>
        /// <param name="index">Indice de l'élément dans la collection</param>
        /// <param name="itemType"></param>
        /// <returns>Id de l'élément</returns>
        public int this[int index, eEntityType itemType]
        {
            get
            {
                // The index runs over the set's stored keys from 0 to Count(itemType) - 1, and the
                // key string is converted back with ToInt; a null set or an unknown type returns
                // 0.
                switch (itemType)
                {
                    case eEntityType.Company:
                        if (_companies != null)
                        {
                            return _companies.GetKey(index).ToInt();
                        }
                        break;
                    case eEntityType.Group:
                        if (_groups != null)
                        {
                            return _groups.GetKey(index).ToInt();
                        }
                        break;
                    case eEntityType.User:
                        if (_users != null)
                        {
                            return _users.GetKey(index).ToInt();
                        }
                        break;
                }
                return 0;
            }
        }

        /// <summary>
        /// Nb d'élémenent de type itemType pour _userId
        /// </summary>
        /// <param name="itemType"></param>
        /// <returns></returns>
        public int Count(eEntityType itemType)
        {
            // A null set counts as 0, which Init's fallback test relies on.
            switch (itemType)
            {
                case eEntityType.Company:
                    if (_companies != null)
                    {
                        return _companies.Count;
                    }
                    break;
                case eEntityType.Group:
                    if (_groups != null)
                    {
                        return _groups.Count;
                    }
                    break;
                case eEntityType.User:
                    if (_users != null)
                    {
                        return _users.Count;
                    }
                    break;
            }
            return 0;
        }

        #endregion
    }
}
