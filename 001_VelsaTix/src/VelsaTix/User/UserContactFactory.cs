/*
 * Builds, for one user, the list of companies, groups and users that user may see as contacts, and
 * answers visibility and lookup questions against it. The constructor first checks UsersContacts
 * for an All grant to the user or the user's group. It then runs one UNION query whose three parts
 * select companies, groups and users, either without restriction or through the granted contact
 * ids, and loads every row. CanSee and GetContact scan this loaded list, with string overloads
 * mapping type names to numeric types, and GetContact can optionally query the database for a
 * contact outside it.
 */
using System;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using eUserContactType = VelsaTix.User.UserEntityType;

namespace VelsaTix.User
{
    /// <summary>
    /// User Contact class factory creating instances of a collection of Contact 
    /// </summary>
    public sealed class UserContactFactory
    {
        /// <summary>
        /// Returns a new collection on each call; its constructor runs its queries immediately, so
        /// the result reflects the database at the moment of the call.
        /// </summary>
        public static IUserContactCollection GetUserContactCollection(IUser user)
        {
            return new UserContactCollection(user);
        }

        /// <summary>
        /// User Contact Collection class
        /// </summary>
        private sealed class UserContactCollection : BasicListBase<IUserEntity>, IUserContactCollection
        {
            /// <summary>
            /// Create a user contact collection given a user
            /// </summary>
            /// <param name="user"></param>
            public UserContactCollection(IUser user)
            {
                // UserId and GroupId are captured once and concatenated into every grant filter
                // below, so a grant counts whether it is stored for this user or for the user's
                // whole group.
                UserId = user.Id;
                GroupId = user.GroupId;
                // First find out about the right on all Company, Group and User
                var query = QueryFactory.GetQuery();

                // Any single row of type All for the user or the group is enough; only whether
                // Read succeeds is kept, not the row's contents.
                string strSql = "SELECT * FROM " + Table.UsersContacts.TableName
                                + " WHERE (" + Table.UsersContacts.GroupId + " = " + GroupId + " OR " + Table.UsersContacts.UserId + " =" + UserId + ")"
                                + " AND " + Table.UsersContacts.ContactType + " = " + (int)eUserContactType.All + ";"; //ContactType = All

                using (System.Data.IDataReader reader = query.GetReader(strSql))
                {
                    // If GetReader returns null, SeeAll stays false and visibility comes only from
                    // the explicit grants.
                    if (reader != null)
                    {
                        this.SeeAll = reader.Read();
                        reader.Close();
                    }
                }

                // The All contact has id 0 and an empty GUID and is added before the query
                // results, so it is the first item; GetContact with the type name "all" finds it
                // by those same values.
                if (SeeAll)
                {
                    Add(new UserContact((int)eUserContactType.All, 0, "", "all"));
                }

                // UNION merges the three SELECTs, which share the columns ContactType, Id, GUID
                // and Name, and drops identical rows. Ordering by ContactType descending puts the
                // rows with literal 3 (companies) first, then 2 (groups), then 1 (users), each
                // sorted by Name.
                strSql = GetCompanySubQuery() + " UNION "
                                     + GetGroupSubQuery() + " UNION "
                                     + GetUserSubQuery() + " ORDER By ContactType desc, Name";

                using (System.Data.IDataReader reader = query.GetReader(strSql))
                {
                    // A null reader leaves the list holding at most the All contact.
                    if (reader == null)
                    {
                        return;
                    }
                    while (reader.Read())
                    {
                        // Each row becomes a UserContact read through the column aliases set in
                        // the subqueries.
                        Add(new UserContact(reader));
                    }
                    reader.Close();
                }
            }

            #region properties

            /// <summary>
            /// Id of the user
            /// </summary>
            public int UserId { get; set; }

            /// <summary>
            /// Id of the group of the user
            /// </summary>
            public int GroupId { get; set; }

            /// <summary>
            /// Indicates if the user can see all contacts
            /// </summary>
            public bool SeeAll { get; set; }

            #endregion

            #region public

            /// <summary>
            /// Indicates if the user can see the company
            /// </summary>
            /// <param name="companyId"></param>
            /// <returns></returns>
            public bool CanSeeCompany(int companyId)
            {
                // These wrappers pass the enum value as an int, so a match depends on the
                // ContactType literals 3, 2 and 1 in the SQL equalling the UserEntityType values
                // for Company, Group and User.
                return CanSee((int)eUserContactType.Company, companyId);
            }

            /// <summary>
            /// Indicates if the user can see the group
            /// </summary>
            /// <param name="groupId"></param>
            /// <returns></returns>
            public bool CanSeeGroup(int groupId)
            {
                return CanSee((int)eUserContactType.Group, groupId);
            }

            /// <summary>
            /// Indicates if the user can see the other user
            /// </summary>
            /// <param name="userId"></param>
            /// <returns></returns>
            public bool CanSeeUser(int userId)
            {
                return CanSee((int)eUserContactType.User, userId);
            }

            /// <summary>
            /// Overloads for callers that hold a UserEntityType; they forward unchanged to the int
            /// overloads.
            /// </summary>
            public bool CanSee(UserEntityType entityType, int contactId)
            {
                return CanSee((int)entityType, contactId);
            }

            public bool CanSee(UserEntityType entityType, string contactGUID)
            {
                return CanSee((int)entityType, contactGUID);
            }

            /// <summary>
            /// The int overload returns IUserContact. The cast succeeds because every contact it
            /// returns is a UserContact, which implements both interfaces, and a null result stays
            /// null.
            /// </summary>
            public IUserEntity GetContact(UserEntityType entityType, int contactId, bool enforceSearchOutOfUserScope = false)
            {
                return (IUserEntity)GetContact((int)entityType, contactId, enforceSearchOutOfUserScope);
            }

            public IUserEntity GetContact(UserEntityType entityType, string contactGUID, bool enforceSearchOutOfUserScope = false)
            {
                return (IUserEntity)GetContact((int)entityType, contactGUID, enforceSearchOutOfUserScope);
            }

            /// <summary>
            /// Indicates if the user can see the contact given its type name and its id
            /// </summary>
            /// <param name="contactType"></param>
            /// <param name="contactId"></param>
            /// <returns></returns>
            public bool CanSee(string contactType, int contactId)
            {
                // Type names are matched case-insensitively; "all" answers SeeAll directly and any
                // other unknown name gives false. A null contactType throws NullReferenceException
                // from ToLowerInvariant.
                switch (contactType.ToLowerInvariant())
                {
                    case "all":
                        return SeeAll;
                    case "company":
                        return CanSee((int)eUserContactType.Company, contactId);
                    case "group":
                        return CanSee((int)eUserContactType.Group, contactId);
                    case "user":
                        return CanSee((int)eUserContactType.User, contactId);
                }
                return false;
            }

            /// <summary>
            /// Indicates if the user can see the contact given its type and its id
            /// </summary>
            /// <param name="contactType"></param>
            /// <param name="contactId"></param>
            /// <returns></returns>
            public bool CanSee(int contactType, int contactId)
            {
                // With an All grant, every type and id counts as visible, even one that matches no
                // loaded contact. Otherwise a linear scan needs both type and id to match; for
                // example, CanSee(Group, 4) is true only if a loaded contact has the group type
                // and Id 4.
                if (SeeAll)
                {
                    return true;
                }
                foreach (IUserContact contact in this)
                {
                    if (contact.Type == contactType && contact.Id == contactId)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Indicates if the user can see the contact given its type name and its GUID
            /// </summary>
            /// <param name="contactType"></param>
            /// <param name="contactGUID"></param>
            /// <returns></returns>
            public bool CanSee(string contactType, string contactGUID)
            {
                // Same name mapping as the id overload, ending in the GUID comparison below.
                switch (contactType.ToLowerInvariant())
                {
                    case "all":
                        return SeeAll;
                    case "company":
                        return CanSee((int)eUserContactType.Company, contactGUID);
                    case "group":
                        return CanSee((int)eUserContactType.Group, contactGUID);
                    case "user":
                        return CanSee((int)eUserContactType.User, contactGUID);
                }
                return false;
            }

            /// <summary>
            /// Indicates if the user can see the contact given its type and its GUID
            /// </summary>
            /// <param name="contactType"></param>
            /// <param name="contactGUID"></param>
            /// <returns></returns>
            public bool CanSee(int contactType, string contactGUID)
            {
                // GUID comparison is ordinal string equality and therefore case-sensitive; SeeAll
                // again returns true before any scan.
                if (SeeAll)
                {
                    return true;
                }
                foreach (IUserContact contact in this)
                {
                    if (contact.Type == contactType && contact.GUID == contactGUID)
                    {
                        return true;
                    }
                }
                return false;
            }

            /// <summary>
            /// Return the contact given its type and its id.
            /// When not found in the user scope, it could be searched in the DB
            /// </summary>
            /// <param name="contactType"></param>
            /// <param name="contactId"></param>
            /// <param name="enforceSearchOutOfUserScope"></param>
            /// <returns></returns>
            public IUserContact GetContact(int contactType, int contactId, bool enforceSearchOutOfUserScope = false)
            {
                // The loaded list is searched first, so a contact in the user's scope comes back
                // without a query. This lookup does not check SeeAll, but when SeeAll is set the
                // list already holds every non-deleted company, group and user as of construction.
                foreach (IUserContact contact in this)
                {
                    if (contact.Type == contactType && contact.Id == contactId)
                    {
                        return contact;
                    }
                }
                // Outside the list, null is returned unless the caller opts in; type All has no
                // table of its own, so it also stops here.
                if (!enforceSearchOutOfUserScope || contactType == (int)eUserContactType.All)
                {
                    return null;
                }

                string strSql = "";
                // Each branch selects one non-deleted row by id, with the same column aliases the
                // constructor uses so the reader constructor of UserContact can load it; an
                // unrecognised type leaves strSql empty and returns null.
                switch (contactType)
                {
                    case (int)eUserContactType.Company:
                        strSql = "SELECT 3 as ContactType, " + Table.Companies.Id + " as Id, GUID, " + Table.Companies.Name + " as Name"
                                 + " FROM " + Table.Companies.TableName
                                 + " WHERE " + Table.Companies.Id + "=" + contactId
                                 + " AND " + Table.Companies.IsDeleted + "= 0";
                        break;
                    case (int)eUserContactType.Group:
                        strSql = "SELECT 2 as ContactType," + Table.Groups.Id + " as Id, GUID, " + Table.Groups.Name + " as Name"
                                 + " FROM " + Table.Groups.TableName
                                 + " WHERE " + Table.Groups.Id + "=" + contactId
                                 + " AND " + Table.Groups.IsDeleted + " = 0";
                        break;
                    case (int)eUserContactType.User:
                        strSql = "SELECT 1 as ContactType, " + Table.Users.Id + " as Id, GUID, " + Table.Users.Name + " as Name"
                                 + " FROM " + Table.Users.TableName
                                 + " WHERE " + Table.Users.Id + "=" + contactId
                                 + " AND " + Table.Users.IsDeleted + "= 0";
                        break;
                }
                if (strSql == "")
                {
                    return null;
                }

                var query = QueryFactory.GetQuery();
                // At most the first row is read, and the reader is closed explicitly before the
                // result is returned.
                System.Data.IDataReader reader = query.GetReader(strSql);
                if (reader == null)
                {
                    return null;
                }
                IUserContact result = null;
                if (reader.Read())
                {
                    result = new UserContact(reader);
                }
                reader.Close();
                return result;
            }

            /// <summary>
            /// Return the contact given its type and its GUID.
            /// When not found in the user scope, it could be searched in the DB
            /// </summary>
            /// <param name="contactType"></param>
            /// <param name="contactGUID"></param>
            /// <param name="enforceSearchOutOfUserScope"></param>
            /// <returns></returns>
            public IUserContact GetContact(int contactType, string contactGUID, bool enforceSearchOutOfUserScope = false)
            {
                // Same flow as the id version, matching on GUID instead of Id.
                foreach (IUserContact contact in this)
                {
                    if (contact.Type == contactType && contact.GUID == contactGUID)
                    {
                        return contact;
                    }
                }
                if (!enforceSearchOutOfUserScope || contactType == (int)eUserContactType.All)
                {
                    return null;
                }

                string strSql = "";
                switch (contactType)
                {
                    case (int)eUserContactType.Company:
                        // The GUID goes through Query.FormatString before it is placed between
                        // quotes in the WHERE clause.
                        strSql = "SELECT 3 as ContactType, " + Table.Companies.Id + " as Id, GUID, " + Table.Companies.Name + " as Name"
                                 + " FROM " + Table.Companies.TableName
                                 + " WHERE " + Table.Companies.Guid + "='" + Query.FormatString(contactGUID) + "'"
                                 + " AND " + Table.Companies.IsDeleted + "= 0";
                        break;
                    case (int)eUserContactType.Group:
                        strSql = "SELECT 2 as ContactType," + Table.Groups.Id + " as Id, GUID, " + Table.Groups.Name + " as Name"
                                 + " FROM " + Table.Groups.TableName
                                 + " WHERE " + Table.Groups.Guid + "='" + Query.FormatString(contactGUID) + "'"
                                 + " AND " + Table.Groups.IsDeleted + " = 0";
                        break;
                    case (int)eUserContactType.User:
                        strSql = "SELECT 1 as ContactType, " + Table.Users.Id + " as Id, GUID, " + Table.Users.Name + " as Name"
                                 + " FROM " + Table.Users.TableName
                                 + " WHERE " + Table.Users.Guid + "='" + Query.FormatString(contactGUID) + "'"
                                 + " AND " + Table.Users.IsDeleted + "= 0";
                        break;
                }
                if (strSql == "")
                {
                    return null;
                }

                var query = QueryFactory.GetQuery();
                System.Data.IDataReader reader = query.GetReader(strSql);
                if (reader == null)
                {
                    return null;
                }
                IUserContact result = null;
                if (reader.Read())
                {
                    result = new UserContact(reader);
                }
                reader.Close();
                return result;
            }

            /// <summary>
            /// Return the contact given its type name and its id
            /// </summary>
            /// <param name="contactType"></param>
            /// <param name="contactId"></param>
            /// <param name="enforceSearchOutOfUserScope"></param>
            /// <returns></returns>
            public IUserContact GetContact(string contactType, int contactId, bool enforceSearchOutOfUserScope = false)
            {
                // Name-to-type mapping for lookups. "all" ignores contactId and asks for id 0,
                // which matches only the All contact added when SeeAll is true; otherwise the
                // result is null, because type All never reaches the database.
                switch (contactType.ToLowerInvariant())
                {
                    case "all":
                        return GetContact((int)eUserContactType.All, 0, enforceSearchOutOfUserScope);
                    case "company":
                        return GetContact((int)eUserContactType.Company, contactId, enforceSearchOutOfUserScope);
                    case "group":
                        return GetContact((int)eUserContactType.Group, contactId, enforceSearchOutOfUserScope);
                    case "user":
                        return GetContact((int)eUserContactType.User, contactId, enforceSearchOutOfUserScope);
                }
                return null;
            }

            /// <summary>
            /// Return the contact given its type name and its GUID
            /// </summary>
            /// <param name="contactType"></param>
            /// <param name="contactGUID"></param>
            /// <param name="enforceSearchOutOfUserScope"></param>
            /// <returns></returns>
            public IUserContact GetContact(string contactType, string contactGUID, bool enforceSearchOutOfUserScope = false)
            {
                // Likewise, "all" asks for the empty GUID given to the All contact, and an unknown
                // name returns null.
                switch (contactType.ToLowerInvariant())
                {
                    case "all":
                        return GetContact((int)eUserContactType.All, "", enforceSearchOutOfUserScope);
                    case "company":
                        return GetContact((int)eUserContactType.Company, contactGUID, enforceSearchOutOfUserScope);
                    case "group":
                        return GetContact((int)eUserContactType.Group, contactGUID, enforceSearchOutOfUserScope);
                    case "user":
                        return GetContact((int)eUserContactType.User, contactGUID, enforceSearchOutOfUserScope);
                }
                return null;
            }

            /// <summary>
            /// Return a JSON description of all the contacts
            /// </summary>
            /// <returns></returns>
            public string ToJSON()
            {
                // Each contact contributes its own JSON object through Append; how the pieces are
                // joined is up to JSONBuilder.
                var json = new JSONBuilder();
                foreach (IUserContact contact in this)
                {
                    json.Append(contact.ToJSON());
                }
                return json.ToString();
            }

            #endregion

            #region private

            /// <summary>
            /// Build the SQL subquery to get the Companies a user can see
            /// </summary>
            /// <returns></returns>
            private string GetCompanySubQuery()
            {
                // With SeeAll, every non-deleted company is selected; otherwise only companies
                // whose id appears in a Company grant for this user or this user's group.
                if (SeeAll)
                {
                    return "SELECT 3 as ContactType, " + Table.Companies.Id + " as Id, GUID, " + Table.Companies.Name + " as Name"
                           + " FROM " + Table.Companies.TableName
                           + " WHERE " + Table.Companies.IsDeleted + "= 0";
                }
                return "SELECT 3 as ContactType, " + Table.Companies.Id + " as Id, GUID, " + Table.Companies.Name + " as Name"
                       + " FROM " + Table.Companies.TableName
                       + " WHERE " + Table.Companies.Id + " IN (" + GetContactSubQuery((int)eUserContactType.Company) + ")"
                       + " AND " + Table.Companies.IsDeleted + "= 0";
            }

            /// <summary>
            /// Build the SQL subquery to get the Groups a user can see
            /// </summary>
            /// <returns></returns>
            private string GetGroupSubQuery()
            {
                if (SeeAll)
                {
                    return "SELECT 2 as ContactType," + Table.Groups.Id + " as Id, GUID, " + Table.Groups.Name + " as Name"
                           + " FROM " + Table.Groups.TableName
                           + " WHERE " + Table.Groups.IsDeleted + " = 0";
                }
                // A group is visible when it is granted directly or when its company is granted; a
                // Company grant on id 3 exposes every non-deleted group whose CompanyId is 3.
                return "SELECT 2 as ContactType," + Table.Groups.Id + " as Id, GUID, " + Table.Groups.Name + " as Name"
                       + " FROM " + Table.Groups.TableName
                       + " WHERE (" + Table.Groups.Id + " IN ( " + GetContactSubQuery((int)eUserContactType.Group) + ")"
                       + " OR " + Table.Groups.CompanyId + " IN (" + GetContactSubQuery((int)eUserContactType.Company) + "))"
                       + " AND " + Table.Groups.IsDeleted + " = 0";
            }

            /// <summary>
            /// Build the SQL subquery to get the Users a user can see
            /// </summary>
            /// <returns></returns>
            private string GetUserSubQuery()
            {
                if (SeeAll)
                {
                    return "SELECT 1 as ContactType, " + Table.Users.Id + " as Id, GUID, " + Table.Users.Name + " as Name"
                           + " FROM " + Table.Users.TableName
                           + " WHERE " + Table.Users.IsDeleted + "= 0";
                }
                // A user is visible when granted directly, or through a granted group or company;
                // a Group grant on 4 exposes every non-deleted user whose GroupId is 4.
                return "SELECT 1 as ContactType, " + Table.Users.Id + " as Id, GUID, " + Table.Users.Name + " as Name"
                       + " FROM " + Table.Users.TableName
                       + " WHERE (" + Table.Users.Id + " IN (" + GetContactSubQuery((int)eUserContactType.User) + ")"
                       + " OR " + Table.Users.GroupId + " IN (" + GetContactSubQuery((int)eUserContactType.Group) + ")"
                       + " OR " + Table.Users.CompanyId + " IN (" + GetContactSubQuery((int)eUserContactType.Company) + "))"
                       + " AND " + Table.Users.IsDeleted + " = 0";
            }

            /// <summary>
            /// Build the SQL query to retrieve all the contact Id of a certain Contact type for this user
            /// </summary>
            /// <param name="contactType"></param>
            /// <returns></returns>
            private string GetContactSubQuery(int contactType)
            {
                // Selects the ContactId of every grant of one type held by this user or by this
                // user's group; it is embedded as an IN list, so no matching grants makes that
                // condition false.
                return "SELECT " + Table.UsersContacts.ContactId + " FROM " + Table.UsersContacts.TableName
                       + " WHERE (" + Table.UsersContacts.GroupId + " = " + GroupId + " OR " + Table.UsersContacts.UserId + " = " + UserId + ")"
                       + " AND " + Table.UsersContacts.ContactType + " = " + contactType;
            }
            #endregion

            #region nested

            /// <summary>
            /// User Contact class
            /// </summary>
            private class UserContact : IUserContact, IUserEntity
            {
                /// <summary>
                /// Create a user contact from a DB reader
                /// </summary>
                /// <param name="reader"></param>
                public UserContact(System.Data.IDataReader reader)
                {
                    // The casts need ContactType and Id to come back as non-null integers; Name
                    // and GUID use ToString, so a DBNull value becomes an empty string.
                    Type = (int)reader["ContactType"];
                    Id = (int)reader["Id"];
                    Name = reader["Name"].ToString();
                    GUID = reader["GUID"].ToString();
                }

                /// <summary>
                /// Create a user contact from typed parameters
                /// </summary>
                /// <param name="type"></param>
                /// <param name="id"></param>
                /// <param name="guid"></param>
                /// <param name="name"></param>
                public UserContact(int type, int id, string guid, string name)
                {
                    // Used for the All contact, which is built in the constructor without a
                    // database row.
                    Type = type;
                    Id = id;
                    Name = name;
                    GUID = guid;
                }

                public int Type { get; private set; }

                /// <summary>
                /// The explicit implementation casts the stored int to UserEntityType, so
                /// IUserEntity callers see the enum while IUserContact exposes the raw number.
                /// </summary>
                UserEntityType IUserEntity.Type { get { return (UserEntityType)Type; } }

                /// <summary>
                /// The queries above read only rows that are not deleted.
                /// </summary>
                public bool IsDeleted { get { return false; } }

                public int Id { get; private set; }

                public string GUID { get; private set; }

                public string Name { get; private set; }

                /// <summary>
                /// Return a JSON description of this Contact
                /// </summary>
                /// <returns></returns>
                public string ToJSON()
                {
                    var type = "";
                    // A type outside the four known values leaves the type string empty.
                    switch (Type)
                    {
                        case (int)eUserContactType.All:
                            type = "all";
                            break;
                        case (int)eUserContactType.Company:
                            type = "company";
                            break;
                        case (int)eUserContactType.Group:
                            type = "group";
                            break;
                        case (int)eUserContactType.User:
                            type = "user";
                            break;
                    }
                    var json = new JSONBuilder();
                    json.OpenObject();
                    // The All contact carries no GUID of its own, so its object holds only the
                    // name "all" and the type "all".
                    if (Type != (int)eUserContactType.All)
                    {
                        // GUID
                        json.Append("guid", GUID);
                    }

                    // Name
                    json.Append("name", Name);

                    // Type
                    json.Append("type", type);
                    json.CloseObject();
                    return json.ToString();
                }
            }
            #endregion
        }
    }
}
