/*
 * Builds, for one user, the list of contacts they may see (users, groups, companies and an
 * optional "all" marker) by reading grant rows in AV_Users_Contacts that belong to the user or to
 * the user's group. The grants are then expanded through a SQL union over companies, groups and
 * users. The collection is filled once in its constructor. SeeAll is set before anything else
 * because it decides whether an "all" entry is added and whether each sub-query filters at all.
 * Visibility checks and lookups later scan this cached list, and lookups can fall back to a direct
 * table query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MelveZo;
using TelneNo;

namespace LorreLio
{
	public sealed class UserContactFactory
	{
		/// <summary>
		/// Contact types are used as numbers throughout: 1 user, 2 group, 3 company, 4 all,
		/// matching the words produced by UserContact.ToJSON and accepted by the string overloads.
		/// </summary>
		private sealed class UserContactCollection : BasicListBase<IUserContact>, IUserContactCollection, IBasicList<IUserContact>, ICollectionBase, IJSONTransformable
		{
			public int UserId
			{
				get;
				set;
			}
			public int GroupId
			{
				get;
				set;
			}
			public bool SeeAll
			{
				get;
				set;
			}
			/// <summary>
			/// Runs two queries on one Query object. The first only tests whether any type-4 grant
			/// exists for the user or their group, and its row values are ignored. If one exists,
			/// an "all" contact with id 0 and an empty GUID is placed first in the list.
			/// </summary>
			public UserContactCollection(User user)
			{
				this.UserId = user.Id;
				this.GroupId = user.GroupId;
				Query query = QueryFactory.GetQuery();
				string q = string.Concat(new object[]
				{
					"SELECT * FROM AV_Users_Contacts WHERE (GroupId = ",
					this.GroupId,
					" OR UserId =",
					this.UserId,
					") AND ContactType = ",
					4,
					";"
				});
				IDataReader reader;
				if ((reader = query.GetReader(q)) != null)
				{
					// Read() returning true means at least one grant row matched; a null reader
					// leaves SeeAll false.
					this.SeeAll = reader.Read();
					reader.Close();
				}
				if (this.SeeAll)
				{
					this.Add(new UserContactFactory.UserContact(4, 0, "", "all"));
				}
				// Ordering by ContactType descending puts companies first, then groups, then
				// users, each sorted by name; if this reader is null the list holds at most the
				// "all" entry.
				q = this.GetCompanySubQuery() + " UNION " + this.GetGroupSubQuery() + " UNION " + this.GetUserSubQuery() + " ORDER By ContactType desc, Name";
				IDataReader reader2;
				if ((reader2 = query.GetReader(q)) == null)
				{
					return;
				}
				while (reader2.Read())
				{
					this.Add(new UserContactFactory.UserContact(reader2));
				}
				reader2.Close();
			}
			private string GetCompanySubQuery()
			{
				if (this.SeeAll)
				{
					return "SELECT 3 as ContactType, CompanyId as Id, GUID, CompanyName as Name FROM AV_Companies WHERE isDeleted= 0";
				}
				// With SeeAll set, every non-deleted company is returned; otherwise only companies
				// granted directly.
				return "SELECT 3 as ContactType, CompanyId as Id, GUID, CompanyName as Name FROM AV_Companies WHERE CompanyId IN (" + this.GetContactSubQuery(3) + ") AND isDeleted= 0";
			}
			private string GetGroupSubQuery()
			{
				if (this.SeeAll)
				{
					return "SELECT 2 as ContactType,GroupId as Id, GUID, GroupName as Name FROM AV_Groups WHERE isDeleted = 0";
				}
				return "SELECT 2 as ContactType,GroupId as Id, GUID, GroupName as Name FROM AV_Groups WHERE (GroupId IN ( " + this.GetContactSubQuery(2) + ") OR CompanyId IN (" + this.GetContactSubQuery(3) + ")) AND isDeleted = 0";
			}
			private string GetUserSubQuery()
			{
				if (this.SeeAll)
				{
					return "SELECT 1 as ContactType, UserId as Id, GUID, UserName as Name FROM AV_Users WHERE isDeleted= 0";
				}
				// Grants widen downward. Example: a grant row with ContactType 3 and ContactId 5
				// admits company 5, every non-deleted group with CompanyId 5 and every non-deleted
				// user with CompanyId 5.
				return "SELECT 1 as ContactType, UserId as Id, GUID, UserName as Name FROM AV_Users WHERE (UserId IN (" + this.GetContactSubQuery(1) + ") OR GroupId IN (" + this.GetContactSubQuery(2) + ") OR CompanyId IN (" + this.GetContactSubQuery(3) + ")) AND isDeleted = 0";
			}
			/// <summary>
			/// Returns the ContactId values of grants of one type attached to either this user or
			/// this user's group, used as an IN list by the three sub-queries above.
			/// </summary>
			private string GetContactSubQuery(int contactType)
			{
				object[] array = new object[5];
				array[0] = "SELECT ContactId FROM AV_Users_Contacts WHERE (GroupId = ";
				array[1] = this.GroupId;
				array[2] = " OR UserId = ";
				array[3] = this.UserId;
				array[4] = ") AND ContactType = " + contactType;
				return string.Concat(array);
			}
			public bool CanSeeCompany(int companyId)
			{
				return this.CanSee(3, companyId);
			}
			public bool CanSeeGroup(int groupId)
			{
				return this.CanSee(2, groupId);
			}
			public bool CanSeeUser(int userId)
			{
				return this.CanSee(1, userId);
			}
			/// <summary>
			/// Maps a case-insensitive type word to its number; an unrecognised word returns false,
			/// and "all" simply reports SeeAll.
			/// </summary>
			public bool CanSee(string contactType, int contactId)
			{
				string a;
				if ((a = contactType.ToLowerInvariant()) != null)
				{
					if (a == "all")
					{
						return this.SeeAll;
					}
					if (a == "company")
					{
						return this.CanSee(3, contactId);
					}
					if (a == "group")
					{
						return this.CanSee(2, contactId);
					}
					if (a == "user")
					{
						return this.CanSee(1, contactId);
					}
				}
				return false;
			}
			/// <summary>
			/// With SeeAll every type and id pair counts as visible, even ids that do not exist.
			/// Otherwise the method does a linear search of the loaded list.
			/// </summary>
			public bool CanSee(int contactType, int contactId)
			{
				if (this.SeeAll)
				{
					return true;
				}
				using (IEnumerator<IUserContact> enumerator = this.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IUserContact current = enumerator.Current;
						if (current.Type == contactType && current.Id == contactId)
						{
							return true;
						}
					}
				}
				return false;
			}
			public bool CanSee(string contactType, string contactGUID)
			{
				string a;
				if ((a = contactType.ToLowerInvariant()) != null)
				{
					if (a == "all")
					{
						return this.SeeAll;
					}
					if (a == "company")
					{
						return this.CanSee(3, contactGUID);
					}
					if (a == "group")
					{
						return this.CanSee(2, contactGUID);
					}
					if (a == "user")
					{
						return this.CanSee(1, contactGUID);
					}
				}
				return false;
			}
			/// <summary>
			/// Same search as the id overload, but it compares GUID strings with an ordinal,
			/// case-sensitive equality.
			/// </summary>
			public bool CanSee(int contactType, string contactGUID)
			{
				if (this.SeeAll)
				{
					return true;
				}
				using (IEnumerator<IUserContact> enumerator = this.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IUserContact current = enumerator.Current;
						if (current.Type == contactType && current.GUID == contactGUID)
						{
							return true;
						}
					}
				}
				return false;
			}
			/// <summary>
			/// Searches the loaded list first. Only when nothing is found and
			/// enforceSearchOutOfUserScope is true does it query the matching table directly,
			/// ignoring the user's grants but still skipping deleted rows. Example: GetContact(4,
			/// 0) returns the "all" entry only when the constructor added it, and never queries.
			/// </summary>
			public IUserContact GetContact(int contactType, int contactId, bool enforceSearchOutOfUserScope = false)
			{
				using (IEnumerator<IUserContact> enumerator = this.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IUserContact current = enumerator.Current;
						if (current.Type == contactType && current.Id == contactId)
						{
							return current;
						}
					}
				}
				if (enforceSearchOutOfUserScope && contactType != 4)
				{
					string q = "";
					int num = contactType;
					switch (num)
					{
					case 3:
						q = "SELECT 3 as ContactType, CompanyId as Id, GUID, CompanyName as Name FROM AV_Companies WHERE CompanyId=" + contactId + " AND isDeleted= 0";
						break;
					case 2:
						q = "SELECT 2 as ContactType,GroupId as Id, GUID, GroupName as Name FROM AV_Groups WHERE GroupId=" + contactId + " AND isDeleted = 0";
						break;
					case 1:
						q = "SELECT 1 as ContactType, UserId as Id, GUID, UserName as Name FROM AV_Users WHERE UserId=" + contactId + " AND isDeleted= 0";
						break;
					}
					// A type outside 1–3 leaves q empty, so no query is run.
					if (q == "")
					{
						return null;
					}
					Query query = QueryFactory.GetQuery();
					IDataReader dataReader = query.GetReader(q);
					if (dataReader == null)
					{
						return null;
					}
					UserContactFactory.UserContact result = null;
					// Only the first row is used; with no row the result stays null.
					if (dataReader.Read())
					{
						result = new UserContactFactory.UserContact(dataReader);
					}
					dataReader.Close();
					return result;
				}
				return null;
			}
			/// <summary>
			/// GUID counterpart of the id lookup. The list match is an exact string comparison, and
			/// the fallback passes the GUID through Query.FormatString before placing it in quotes.
			/// </summary>
			public IUserContact GetContact(int contactType, string contactGUID, bool enforceSearchOutOfUserScope = false)
			{
				using (IEnumerator<IUserContact> enumerator = this.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IUserContact current = enumerator.Current;
						if (current.Type == contactType && current.GUID == contactGUID)
						{
							return current;
						}
					}
				}
				if (enforceSearchOutOfUserScope && contactType != 4)
				{
					string q = "";
					int num = contactType;
					switch (num)
					{
					case 3:
						q = "SELECT 3 as ContactType, CompanyId as Id, GUID, CompanyName as Name FROM AV_Companies WHERE GUID='" + Query.FormatString(contactGUID) + "' AND isDeleted= 0";
						break;
					case 2:
						q = "SELECT 2 as ContactType,GroupId as Id, GUID, GroupName as Name FROM AV_Groups WHERE GUID='" + Query.FormatString(contactGUID) + "' AND isDeleted = 0";
						break;
					case 1:
						q = "SELECT 1 as ContactType, UserId as Id, GUID, UserName as Name FROM AV_Users WHERE GUID='" + Query.FormatString(contactGUID) + "' AND isDeleted= 0";
						break;
					}
					if (q == "")
					{
						return null;
					}
					Query query = QueryFactory.GetQuery();
					IDataReader dataReader = query.GetReader(q);
					if (dataReader == null)
					{
						return null;
					}
					UserContactFactory.UserContact result = null;
					if (dataReader.Read())
					{
						result = new UserContactFactory.UserContact(dataReader);
					}
					dataReader.Close();
					return result;
				}
				return null;
			}
			public IUserContact GetContact(string contactType, int contactId, bool enforceSearchOutOfUserScope = false)
			{
				string a;
				if ((a = contactType.ToLowerInvariant()) != null)
				{
					if (a == "all")
					{
						return this.GetContact(4, 0, enforceSearchOutOfUserScope);
					}
					if (a == "company")
					{
						return this.GetContact(3, contactId, enforceSearchOutOfUserScope);
					}
					if (a == "group")
					{
						return this.GetContact(2, contactId, enforceSearchOutOfUserScope);
					}
					if (a == "user")
					{
						return this.GetContact(1, contactId, enforceSearchOutOfUserScope);
					}
				}
				return null;
			}
			/// <summary>
			/// "all" looks up type 4 with an empty GUID, which matches the "all" entry the
			/// constructor created with an empty GUID.
			/// </summary>
			public IUserContact GetContact(string contactType, string contactGUID, bool enforceSearchOutOfUserScope = false)
			{
				string a;
				if ((a = contactType.ToLowerInvariant()) != null)
				{
					if (a == "all")
					{
						return this.GetContact(4, "", enforceSearchOutOfUserScope);
					}
					if (a == "company")
					{
						return this.GetContact(3, contactGUID, enforceSearchOutOfUserScope);
					}
					if (a == "group")
					{
						return this.GetContact(2, contactGUID, enforceSearchOutOfUserScope);
					}
					if (a == "user")
					{
						return this.GetContact(1, contactGUID, enforceSearchOutOfUserScope);
					}
				}
				return null;
			}
			/// <summary>
			/// Appends each contact's own JSON object to one builder in list order.
			/// </summary>
			public string ToJSON()
			{
				JSONBuilder jSONBuilder = new JSONBuilder();
				using (IEnumerator<IUserContact> enumerator = this.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						IUserContact current = enumerator.Current;
						jSONBuilder.Append(current.ToJSON());
					}
				}
				return jSONBuilder.ToString();
			}
		}
		/// <summary>
		/// Contact values set once, either from a row of the union query (columns ContactType, Id,
		/// Name, GUID) or directly for the "all" entry.
		/// </summary>
		private class UserContact : IUserContact, IJSONTransformable
		{
			public int Type
			{
				get;
				private set;
			}
			public int Id
			{
				get;
				private set;
			}
			public string GUID
			{
				get;
				private set;
			}
			public string Name
			{
				get;
				private set;
			}
			public UserContact(IDataReader reader)
			{
				// The casts expect integer columns; Name and GUID go through ToString.
				this.Type = (int)reader["ContactType"];
				this.Id = (int)reader["Id"];
				this.Name = reader["Name"].ToString();
				this.GUID = reader["GUID"].ToString();
			}
			public UserContact(int type, int id, string guid, string name)
			{
				this.Type = type;
				this.Id = id;
				this.Name = name;
				this.GUID = guid;
			}
			/// <summary>
			/// Turns the numeric type back into its word, leaving the text empty for an unknown
			/// type. The "all" entry omits guid because it was created without one.
			/// </summary>
			public string ToJSON()
			{
				string text = "";
				switch (this.Type)
				{
				case 1:
					text = "user";
					break;
				case 2:
					text = "group";
					break;
				case 3:
					text = "company";
					break;
				case 4:
					text = "all";
					break;
				}
				JSONBuilder jSONBuilder = new JSONBuilder();
				jSONBuilder.OpenObject();
				if (this.Type != 4)
				{
					jSONBuilder.Append("guid", this.GUID);
				}
				jSONBuilder.Append("name", this.Name);
				jSONBuilder.Append("type", text);
				jSONBuilder.CloseObject();
				return jSONBuilder.ToString();
			}
		}
		public UserContactFactory()
		{
		}
		/// <summary>
		/// Each call builds a new collection and runs its queries again; nothing is kept between
		/// calls.
		/// </summary>
		public static IUserContactCollection GetUserContactCollection(User user)
		{
			return new UserContactFactory.UserContactCollection(user);
		}
	}
}
