/*
 * Wraps one Rights record whose Authorizations column holds a JSON document, and answers
 * permission and access questions from it. Either factory method builds the private Authorization.
 * Its constructor loads the record and rebuilds the JSON from a Right unless the definition is
 * non-empty and the Version column is 103. It then decodes the text into a Hashtable. Any decoding
 * failure is recorded through SetException and leaves the table empty, so later queries answer
 * CannotAccess or false instead of throwing. GetPermission reads numeric levels under the
 * permissions object, while the IsAccessible overloads walk one, two or three levels of nested
 * objects and booleans.
 */
using System;
using System.Collections;
using Converter = MelveZo.Converter;

using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;

namespace VelsaTix.User
{
	public sealed class AuthorizationFactory
	{
		#region Constants
		 

		/// <summary>
		/// Levels returned by GetPermission for every key except activity; a stored value outside 0
		/// to 2 is reported as CannotAccess.
		/// </summary>
		public const int CannotAccess = 0;
		public const int CanDisplay = 1;
		public const int CanCreate = 2;

		/// <summary>
		/// These share integer values with CanDisplay and CanCreate, so whether 1 or 2 means one or
		/// the other depends on the key it was read under.
		/// </summary>
		public const int CanDisplayHimself = 1;
		public const int CanDisplayManageableUsers = 2;

		/// <summary>
		/// Scale for the activity key, which GetPermission accepts from 0 to 4; for example a
		/// stored 3 comes back as CanSeeCompany and a stored 5 as CannotAccess.
		/// </summary>
		public const int CanSeeUser = 1;
		public const int CanSeeGroup = 2;
		public const int CanSeeCompany = 3;
		public const int CanSeeEverybody = 4;

		/// <summary>
		/// Name of the root object that ReadDefinition requires and GetPermission reads levels
		/// from.
		/// </summary>
		private const string KeyPermissions = "permissions";

		public const string KeySubPopulations = "subPopulations";
		public const string KeyCalculatedQuestions = "calculatedQuestions";
		public const string KeyProfiles = "profiles";
		public const string KeyPortfolios = "portfolios";
		public const string KeyXTabSettings = "xTabSettings";
        public const string KeyCrossTab = "crosstab";
        public const string KeyRawData = "rawdata";
	    public const string KeyRows = "rows";
		public const string KeyColumns = "columns";
		public const string KeyEdges = "edges";
		public const string KeyProperties = "properties";
		public const string KeyDefaultTemplate = "defaultTemplate";
		public const string KeyLevels = "levels";
		public const string KeyWeightings = "weightings";
		public const string KeyUniverses = "universes";
		public const string KeyWaves = "waves";
		public const string KeyTabStyles = "tabStyles";
		public const string KeyChartTemplates = "chartTemplates";
		public const string KeyCalculations = "calculations";
		public const string KeyResources = "resources";
	    public const string KeyPortfolioLinks = "portfolioLinks";
		public const string KeyActivity = "activity";

	    #endregion

		public static IAuthorization GetAuthorization(int id)
		{
			return new Authorization(id);
		}
        public static IAuthorization GetAuthorization(DbObjectComposite composite)
        {
            return new Authorization(composite);
        }

		/// <summary>
		/// Only reachable through the factory, so callers see IAuthorization alone; the base is
		/// given a null context and the Rights table.
		/// </summary>
		class Authorization : DbObjectBase, IAuthorization
		{
			#region Variables

			/// <summary>
			/// Decoded JSON root; starts empty and is reset to empty whenever the permissions
			/// object is missing or not an object.
			/// </summary>
			private Hashtable _jsonDefinition;

			#endregion

			#region Constructor

			public Authorization(int id)
				: base(null, Table.Rights)
			{
                _jsonDefinition = new Hashtable();

				// Order matters: the record must be loaded before UpdateFromV5 inspects its
				// definition and version, and the definition must be rebuilt before ReadDefinition
				// decodes it.
				Init(id);
                UpdateFromV5();
				ReadDefinition();
			}
            public Authorization(DbObjectComposite composite)
                : base(null, Table.Rights)
            {
                _jsonDefinition = new Hashtable();

                Init(composite);
                UpdateFromV5();
                ReadDefinition();

            }

			#endregion

			#region Private

            private void UpdateFromV5()
            {
                // Keeps the stored JSON only when it is non-empty and the Version column equals
                // 103; in every other case, including an empty definition at version 103, the JSON
                // is regenerated.
                if (Definition != "" && MyDbObject[Table.Rights.Version].ValueAsInt == 103) return;

                // The Right built for the same id is saved, and its Authorizations text becomes
                // this record's definition.
                Right right = new Right(Context, Id);

                right.Save();
                Definition = right.Authorizations;
            }
            private static bool IsHash(object o)
            {
                if (o == null) return false;
                // Matches on the exact runtime type name, so an instance of a type derived from
                // Hashtable does not count as an object.
                return o.GetType().Name == "Hashtable";
            }
            private static bool IsNumber(object o)
            {
                if (o == null) return false;
                // Only a value whose runtime type is exactly Double counts as a number, which
                // GetPermission relies on before casting to double.
                return o.GetType().Name == "Double";
            }
            private static bool IsBoolean(object o)
            {
                if (o == null) return false;
                return o.GetType().Name == "Boolean";
            }

			private void ReadDefinition()
			{
                // Each failure below records an exception and returns, leaving _jsonDefinition
                // empty so later lookups deny access.
                if (Definition == "")
                {
                    SetException(new EmptyDefinitionException(this));
                    return;
                }

                object decode = Core.JSON.JsonDecode(Definition);
                if (decode == null)
                {
                    // The decoder's last error position and snippet are passed along to locate the
                    // bad JSON.
                    SetException(new InvalidJSONFormatException(string.Format("Cannot read the `{0}` authorization", Name), Core.JSON.GetLastErrorIndex(), Core.JSON.GetLastErrorSnippet()));
                    return;
                }
                if (!IsHash(decode))
                {
                    SetException(new JSONObjectExpectedException("root"));
                    return;
                }
                _jsonDefinition = (Hashtable)decode;
                // A root without a usable permissions object is discarded whole, so the
                // IsAccessible keys in it also become unreadable.
                if (!_jsonDefinition.ContainsKey(KeyPermissions))
                {
                    SetException(new JSONObjectExpectedException(KeyPermissions));
                    _jsonDefinition = new Hashtable();
                    return;
                }
                if (!IsHash(_jsonDefinition[KeyPermissions]))
                {
                    SetException(new JSONObjectExpectedException(KeyPermissions));
                    _jsonDefinition = new Hashtable();
                    return;
                }
			}

			#endregion

			#region Properties

			public string Definition
			{
				get
				{
					return MyDbObject[Table.Rights.Authorizations].ValueAsString;
				}
				set
				{
					MyDbObject[Table.Rights.Authorizations].Value = value;
				}
			}

			#endregion

			#region Public

            /// <summary>
            /// Returns CannotAccess unless permissions[key] is a number within the key's range; for
            /// example "crosstab": 2 gives CanCreate, "crosstab": 3 gives CannotAccess, and the
            /// string "2" also gives CannotAccess.
            /// </summary>
            public int GetPermission(string key)
            {
                if (!_jsonDefinition.ContainsKey(KeyPermissions)) return CannotAccess;
                Hashtable permissions = (Hashtable) _jsonDefinition[KeyPermissions];
                if (!permissions.ContainsKey(key)) return CannotAccess;

                if (!IsNumber(permissions[key])) return CannotAccess;

                int permission = Converter.ToInt((double)permissions[key]);
                // Only the activity key uses the wider 0 to 4 scale; all other keys are limited to
                // 0 to 2.
                if (key != KeyActivity)
                {
                    if (permission < CannotAccess) return CannotAccess;
                    if (permission > CanCreate) return CannotAccess;
                }
                else
                {
                    if (permission < CannotAccess) return CannotAccess;
                    if (permission > CanSeeEverybody) return CannotAccess;
                }
                return permission;
            }

            /// <summary>
            /// A top-level key is accessible when its value is an object, whatever that object
            /// holds, or the boolean true; missing keys and other values such as numbers count as
            /// inaccessible.
            /// </summary>
            public bool IsAccessible(string key)
            {
                if (!_jsonDefinition.ContainsKey(key)) return false;
                if (IsHash(_jsonDefinition[key])) return true;
                if (!IsBoolean(_jsonDefinition[key])) return false;

                return (bool)_jsonDefinition[key];
            }
            public bool IsAccessible(string parentKey, string key)
            {
                if (!_jsonDefinition.ContainsKey(parentKey)) return false;
                if (!IsHash(_jsonDefinition[parentKey])) return false;
                Hashtable parent = (Hashtable)_jsonDefinition[parentKey];
                // A missing child key denies access except for defaultTemplate, which is allowed
                // when absent as long as the parent object exists.
                if (!parent.ContainsKey(key)) return (key == KeyDefaultTemplate);
                if (IsHash(parent[key])) return true;
                if (!IsBoolean(parent[key])) return false;
                
                return (bool)parent[key];
            }
            public bool IsAccessible(string parentKey, string subKey, string key)
            {
                if (!_jsonDefinition.ContainsKey(parentKey)) return false;
                if (!IsHash(_jsonDefinition[parentKey])) return false;
                Hashtable parent = (Hashtable)_jsonDefinition[parentKey];

                if (!parent.ContainsKey(subKey)) return false;

                // A boolean at the middle level decides for every key beneath it; for example
                // "tabStyles": {"x": true} makes IsAccessible("tabStyles", "x", anything) true.
                if (IsBoolean(parent[subKey])) return (bool) parent[subKey];
                if (!IsHash(parent[subKey])) return false;
                Hashtable sub = (Hashtable) parent[subKey];
                if (!sub.ContainsKey(key)) return false;
                if (IsHash(sub[key])) return true;
                if (!IsBoolean(sub[key])) return false;

                return (bool)sub[key];
            }

			#endregion
		}
	}
}
