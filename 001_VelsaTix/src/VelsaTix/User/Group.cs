/*
 * Creates groups and group lists, hiding the concrete types behind IGroup and IGroupCollection.
 * Group maps the columns of one groups row to properties and fills its Users on demand from the
 * company and group ids. On first Save it assigns a GUID not yet used in the table, and its Remove
 * cascades to its users and contact rows. GroupCollection runs a single query for non-deleted
 * groups, optionally limited to one company and sorted by name, and wraps each row in a Group.
 */
using System;
using System.Collections;
using System.Data;

using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;

namespace VelsaTix.User
{
    public static class GroupFactory
    {
        /// <summary>
        /// Id that CanDelete refuses to remove; public so other code can recognise the default
        /// group.
        /// </summary>
        public const int DefaultGroupId = 1;
        public static IGroup GetGroup(IContext context)
        {
            return new Group(context);
        }
        public static IGroup GetGroup(IContext context, int groupId)
        {
            return new Group(context, groupId);
        }
        public static IGroup GetGroup(IContext context, DbObjectComposite composite)
        {
            return new Group(context, composite);
        }
        public static IGroupCollection GetGroupCollection(IContext context)
        {
            return new GroupCollection(context);
        }

        /// <summary>
        /// A companyId of 0 selects groups of all companies, the same as the overload without it.
        /// </summary>
        public static IGroupCollection GetGroupCollection(IContext context, int companyId)
        {
            return new GroupCollection(context, companyId);
        }

        private class Group : DbObjectBase, IGroup
        {
            #region Constructor

            public Group(IContext context)
                : base(context, Table.Groups)
            {
                Init();
            }

            public Group(IContext context, int groupId)
                : base(context, Table.Groups)
            {
                Init(groupId);
            }


            public Group(IContext context, DbObjectComposite dbObject)
                : base(context, Table.Groups)
            {
                Init(dbObject);
            }

            #endregion

            #region Properties
            public string GUID
            {
                get
                {
                    return MyDbObject[Table.Groups.Guid].ValueAsString;
                }
                set
                {
                    MyDbObject[Table.Groups.Guid].Value = value;
                }
            }

            /// <summary>
            /// Read by LoadUsers together with Id to choose which users to load.
            /// </summary>
            public int CompanyId
            {
                get { return MyDbObject[Table.Groups.CompanyId].ValueAsInt; }
                set { MyDbObject[Table.Groups.CompanyId].Value = value; }
            }

            public string Description
            {
                get
                {
                    return MyDbObject[Table.Groups.Description].ValueAsString;
                }
                set
                {
                    MyDbObject[Table.Groups.Description].Value = value;
                }
            }

            public int DefaultTabStyle
            {
                get { return MyDbObject[Table.Groups.DefaultTabStyle].ValueAsInt; }
                set { MyDbObject[Table.Groups.DefaultTabStyle].Value = value; }
            }

            public int DefaultSurvey
            {
                get { return MyDbObject[Table.Groups.DefaultSurvey].ValueAsInt; }
                set { MyDbObject[Table.Groups.DefaultSurvey].Value = value; }
            }

            public int DefaultPlugIn
            {
                get { return MyDbObject[Table.Groups.DefaultPlugin].ValueAsInt; }
                set { MyDbObject[Table.Groups.DefaultPlugin].Value = value; }
            }

            public double LicenceExpiration
            {
                get { return MyDbObject[Table.Groups.LicenceExpiration].ValueAsDouble; }
                set { MyDbObject[Table.Groups.LicenceExpiration].Value = value; }
            }
            public int LicenceEmail
            {
                get { return MyDbObject[Table.Groups.LicenceEmail].ValueAsInt; }
                set { MyDbObject[Table.Groups.LicenceEmail].Value = value; }
            }

            public string LicenceSendAlertTo
            {
                get { return MyDbObject[Table.Groups.LicenceSendto].ValueAsString; }
                set { MyDbObject[Table.Groups.LicenceSendto].Value = value; }
            }

            public int DisableConcurrentUsers
            {
                get { return MyDbObject[Table.Groups.DisableConcurrentUsers].ValueAsInt; }
                set { MyDbObject[Table.Groups.DisableConcurrentUsers].Value = value; }
            }


            /// <summary>
            /// Null until LoadUsers runs or a caller assigns it.
            /// </summary>
            public IUserCollection Users
            {
                get;
                set;
            }

            #endregion

            #region Public
            public void LoadUsers()
            {
                // Reads CompanyId from the loaded row, so the group must already be initialised
                // from the database for the call to pick the right users.
                Users = UserFactory.GetUserCollection(Context, CompanyId, Id);
            }
            /// <summary>
            /// Same scheme as for companies: gathers every groups GUID, skipping repeated ones, and
            /// retries Guid.NewGuid until the result is unused. A missing reader records
            /// OutdatedDatabaseException and yields an empty string, which Save stores as it is.
            /// </summary>
            private string GetNewGUID()
            {
                string sql = "SELECT " + Table.Groups.Guid + " FROM " + Table.Groups.TableName;
                Query query = QueryFactory.GetQuery();

                IDataReader reader = query.GetReader(sql);
                if (reader == null)
                {
                    SetException(new OutdatedDatabaseException("Could not find the groups GUID"));
                    return string.Empty;
                }

                Hashtable guids = new Hashtable();
                while (reader.Read())
                {
                    if (guids.ContainsKey(reader[Table.Groups.Guid].ToString())) continue;
                    guids.Add(reader[Table.Groups.Guid].ToString(), true);
                }
                reader.Close();

                string guid = Guid.NewGuid().ToString().Replace("|", string.Empty);
                while (guids.ContainsKey(guid))
                {
                    guid = Guid.NewGuid().ToString().Replace("|", string.Empty);
                }

                return guid;
            }
            protected override bool CanDelete()
            {
                if (Id == DefaultGroupId)
                {
                    SetException(new CouldNotDeleteDefaultItemException(this));
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Users are collected and the reader closed before any user Remove runs, since those
            /// calls issue their own queries; the query selects every user of the group with no
            /// deleted filter.
            /// </summary>
            public override bool Remove()
            {
                ArrayList users = new ArrayList();
                Query query = QueryFactory.GetQuery();

                string sql = "SELECT * FROM " + Table.Users.TableName + " WHERE " + Table.Users.GroupId + "=" + MyDbObject.Id;
                IDataReader reader = query.GetReader(sql);
                while (reader.Read())
                {
                    DbObjectComposite composite = new DbObjectComposite(Context, Table.Users, reader);
                    users.Add(UserFactory.GetUser(Context, composite));
                }
                reader.Close();

                foreach (object u in users)
                {
                    ((IDbObject)u).Remove();
                }

                // Contact rows are cleared in two passes: rows filed under this group, and rows
                // whose contact type is 2 with this group as the contact; the group record itself
                // goes last through base.Remove.
                query.Execute("DELETE FROM " + Table.UsersContacts.TableName + " WHERE " + Table.UsersContacts.GroupId + "=" + MyDbObject.Id);
                query.Execute("DELETE FROM " + Table.UsersContacts.TableName + " WHERE " + Table.UsersContacts.ContactType + "=2 AND " + Table.UsersContacts.ContactId + "=" + MyDbObject.Id);
                
                return base.Remove();
            }

            public override bool Save()
            {
                // Assigned once; later saves keep the stored GUID.
                if (GUID == string.Empty)
                {
                    MyDbObject[Table.Groups.Guid].Value = GetNewGUID();
                }
                return base.Save();
            }

            #endregion
        }
        /// <summary>
        /// Fills itself in the constructor, so a collection holds the rows as they were at creation
        /// and does not reload.
        /// </summary>
        private class GroupCollection : BasicListBase<IGroup>, IGroupCollection
        {
            private readonly IContext _context;

            public GroupCollection(IContext context)
            {
                _context = context;
                Init();
            }

            public GroupCollection(IContext context, int companyId)
            {
                _context = context;
                Init(companyId);
            }


            #region Functions

            /// <summary>
            /// With companyId 5 the filter is company id equal to 5 and not deleted; with 0 only
            /// the not-deleted condition remains; both orders by name.
            /// </summary>
            private void Init(int companyId = 0)
            {
            
                string sql = "SELECT * FROM [" + Table.Groups.TableName + "]";
                if (companyId != 0)
                {
                    sql += " WHERE [" + Table.Groups.CompanyId + "]=" + companyId + " AND [" + Table.Groups.IsDeleted + "]=0";
                }
                else
                {
                    sql += " WHERE [" + Table.Groups.IsDeleted + "]=0";
                }
                sql += " ORDER BY [" + Table.Groups.Name + "]";
                Query query = QueryFactory.GetQuery();

                IDataReader reader = query.GetReader(sql);
                // When the query yields no reader, the collection is left empty instead of
                // failing.
                if (reader == null) return;
                
                while (reader.Read())
                {
                    // Each Group is built from the reader's current row before the next Read
                    // advances it.
                    Add(new Group(_context, new DbObjectComposite(_context, Table.Groups, reader)));
                }
                reader.Close();
            }
            #endregion
        }
    }
}
