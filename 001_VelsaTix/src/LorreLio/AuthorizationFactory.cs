/*
 * Builds authorization objects from a stored JSON definition and answers permission and access
 * queries against it. Both factory methods construct the private Authorization class. Its
 * constructors load the database record, fill an empty definition from a Right object, and then
 * parse the JSON into a Hashtable. Every query reads only that parsed Hashtable, so when parsing
 * fails the object still answers: GetPermission returns CannotAccess, and the IsAccessible
 * overloads return false except where the two-key overload grants a missing defaultTemplate. Parse
 * failures are recorded in MyLastException and logged instead of thrown.
 */
using System;
using System.Collections;
using TelneNo;
using LorreLio;
using MelveZo;
using TelvoVik;

namespace LorreLio
{
	/// <summary>
	/// Provide a class to manage user authorization
    /// 
    /// Authorization definition
    ///   {  
    ///     permissions: {
    ///       subPopulations: 2,
    ///       calculatedQuestions: 2,
    ///       profiles: 2,
    ///       portfolios: 2,
    ///       xTabSettings: 2
    ///     },
    ///     crosstab: {
    ///       rawdata: {
    ///         rows: true,
    ///         columns: true,
    ///         edges: true,
    ///         properties: true
    ///       }
    ///     },
    ///     defaultTemplate: {
    ///       tabStyles: true,
    ///       chartTemplates: true
    ///     },
    ///     levels: true,
    ///     weightings: true,
    ///     universes: true,
    ///     waves: true,
    ///     calculations: true
    ///   }	
	/// </summary>
	public sealed class AuthorizationFactory
	{
        /// <summary>
        /// Permission levels returned by GetPermission; a stored number outside 0 to 2 is reported
        /// as CannotAccess rather than clamped to the nearest level.
        /// </summary>
        public const int CannotAccess = 0;
        public const int CanDisplay = 1;
        public const int CanCreate = 2;
        /// <summary>
        /// Top-level key that ReadDefinition requires; it must hold a nested object mapping the
        /// permission keys below to numbers.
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

		/// <summary>
		/// Gets the authorization
		/// @param: id as integer, the Id of the authorization
		/// </summary>
		public static IAuthorization GetAuthorization(int id)
		{
			return new Authorization(id);
		}

		/// <summary>
		/// Gets the authorization
		/// @param: composite as DbObjectComposite, composite object
		/// </summary>
		public static IAuthorization GetAuthorization(DbObjectComposite composite)
		{
			return new Authorization(composite);
		}

        /// <summary>
        /// Wraps a database row whose Authorizations column holds the JSON definition. Init must
        /// run before UpdateFromV5 and ReadDefinition, because both go through Definition, which
        /// reads that row.
        /// </summary>
        private class Authorization : DbObjectBase, IAuthorization
		{
            /// <summary>
            /// Starts empty and stays empty unless ReadDefinition accepts the decoded object, so it
            /// is either empty or has a Hashtable under permissions; every query relies on this.
            /// </summary>
            Hashtable _jsonDefinition = new Hashtable();

			/// <summary>
			/// Creates the authorization
			/// @param: id as integer, the Id of the authorization
			/// </summary>
			public Authorization(int id)
			{
				Init("AV_Rights", "RightId", "RightName", id);
                UpdateFromV5();
                ReadDefinition();
			}

			/// <summary>
			/// Creates the authorization
			/// @param: composite as DbObjectComposite, composite object
			/// </summary>
			public Authorization(DbObjectComposite composite)
			{
				Init(composite);
                UpdateFromV5();
                ReadDefinition();
			}

            /// <summary>
            /// When the stored definition is empty, a Right with the same Id is created and saved,
            /// and its Authorizations string becomes the definition; a non-empty definition is left
            /// as it is.
            /// </summary>
            private void UpdateFromV5() 
            {
                if (Definition != "")
                    return;

                Right oldVersion = new Right(Id);
                oldVersion.Save();
                Definition = oldVersion.Authorizations;
            }

            /// <summary>
            /// These checks compare the exact runtime type name, so a subclass of Hashtable does
            /// not count; decoded JSON numbers must arrive as Double and booleans as Boolean to be
            /// recognised.
            /// </summary>
            private static bool IsHash(object o) 
            {
                if (o == null)
                    return false;

                return (o.GetType().Name == "Hashtable");
            }

            private static bool IsNumber(object o)
            {
                if (o == null)
                    return false;

                return (o.GetType().Name == "Double");
            }

            private static bool IsBoolean(object o)
            {
                if (o == null)
                    return false;

                return (o.GetType().Name == "Boolean");
            }

            /// <summary>
            /// Each failed check sets MyLastException, logs it and returns early. The last two
            /// checks also reset _jsonDefinition to an empty Hashtable, so a decoded object without
            /// a valid permissions object is never kept.
            /// </summary>
            private void ReadDefinition() 
            {
                if (Definition == "")
                {
                    MyLastException = new Exception("The authorizations definition is empty");
                    LogEvent.AddEvent(MyLastException, LogEvent.eType.Errors, "Cannot read the Vista6 authorization id:" + this.Id + ", name:" + Name);
                    return;
                }

                // JsonDecode yields null for malformed text; the error index and snippet for the
                // message are then read back from JSON.
                object o = JSON.JsonDecode(Definition);

                if (o == null)
                {
                    MyLastException = new Exception("Cannot decode the JSON string.\r\nLast index:" + JSON.GetLastErrorIndex() + "\r\n\r\nCode:\r\n" + JSON.GetLastErrorSnippet());
                    LogEvent.AddEvent(MyLastException, LogEvent.eType.Errors, "Cannot read the Vista6 authorization id:" + this.Id + ", name:" + Name);
                    return;
                }

                if (!IsHash(o))
                {
                    MyLastException = new Exception("Invalid JSON object, a plain object is expected");
                    LogEvent.AddEvent(MyLastException, LogEvent.eType.Errors, "Cannot read the Vista6 authorization id:" + this.Id + ", name:" + Name);
                    return;
                }

                _jsonDefinition = (Hashtable) o;

                if (!_jsonDefinition.ContainsKey(KeyPermissions))
                {
                    MyLastException = new Exception("Invalid authorizations definition, the 'permissions' key is expected");
                    LogEvent.AddEvent(MyLastException, LogEvent.eType.Errors, "Cannot read the Vista6 authorization id:" + this.Id + ", name:" + Name);
                    _jsonDefinition = new Hashtable();
                    return;
                }

                if (!IsHash(_jsonDefinition[KeyPermissions]))
                {
                    MyLastException = new Exception("Invalid authorizations definition, the 'permissions' key should be a plain object");
                    LogEvent.AddEvent(MyLastException, LogEvent.eType.Errors, "Cannot read the Vista6 authorization id:" + this.Id + ", name:" + Name);
                    _jsonDefinition = new Hashtable();
                    return;
                }
            }

			/// <summary>
			/// Gets and Sets the Authorizations of the Right
			/// </summary>
			public string Definition
			{
				get 
				{
					return MyDbObject["Authorizations"].ValueAsString;
				}
				set {MyDbObject["Authorizations"].Value = value;}
			}

            /// <summary>
            /// Example: with permissions {profiles: 2}, the key "profiles" gives CanCreate. A
            /// missing key, a non-number such as "2" or true, or a number such as 3 or -1 gives
            /// CannotAccess.
            /// </summary>
            public int GetPermission(string key)
            {
                if (!_jsonDefinition.ContainsKey(KeyPermissions))
                    return CannotAccess;

                // The unchecked cast relies on ReadDefinition keeping a definition only when its
                // permissions value is a Hashtable.
                Hashtable permissions = (Hashtable)_jsonDefinition[KeyPermissions];

                if (!permissions.ContainsKey(key))
                    return CannotAccess;

                if (!IsNumber(permissions[key]))
                    return CannotAccess;

                // The Double from the decoder goes through Converter.ToInt before the range check
                // against 0 and 2.
                int result = Converter.ToInt((double)permissions[key]);

                if (result < CannotAccess)
                    return CannotAccess;

                if (result > CanCreate)
                    return CannotAccess;

                return result;
            }

            /// <summary>
            /// A nested object counts as accessible whatever it contains, so {crosstab: {}} makes
            /// crosstab accessible. A boolean gives its own value, and any other value, such as a
            /// number, gives false.
            /// </summary>
            public bool IsAccessible(string key)
            {
                if (!_jsonDefinition.ContainsKey(key))
                    return false;

                if (IsHash(_jsonDefinition[key]))
                    return true;

                if (!IsBoolean(_jsonDefinition[key]))
                    return false;

                return (bool)_jsonDefinition[key];
            }

            public bool IsAccessible(string parentKey, string key)
            {
                if (!_jsonDefinition.ContainsKey(parentKey))
                    return false;

                if (!IsHash(_jsonDefinition[parentKey]))
                    return false;

                Hashtable parent = (Hashtable)_jsonDefinition[parentKey];

                if (!parent.ContainsKey(key))
                {
                    // A parent that exists but lacks defaultTemplate grants it by default; every
                    // other missing key is denied, as is a parent that is missing or not an
                    // object.
                    if (key == KeyDefaultTemplate)
                        return true;

                    return false;
                }

                if (IsHash(parent[key]))
                    return true;

                if (!IsBoolean(parent[key]))
                    return false;

                return (bool)parent[key];
            }

            public bool IsAccessible(string parentKey, string subKey, string key)
            {
                if (!_jsonDefinition.ContainsKey(parentKey))
                    return false;

                if (!IsHash(_jsonDefinition[parentKey]))
                    return false;

                Hashtable parent = (Hashtable)_jsonDefinition[parentKey];

                if (!parent.ContainsKey(subKey))
                    return false;

                // A boolean at the middle level answers for every key beneath it, so {crosstab:
                // {rawdata: false}} denies rows, columns, edges and properties alike, and true
                // grants them all.
                if (IsBoolean(parent[subKey]))
                    return (bool)parent[subKey];

                if (!IsHash(parent[subKey]))
                    return false;

                Hashtable sub = (Hashtable)parent[subKey];

                if (!sub.ContainsKey(key))
                    return false;

                // Inside the middle object, the same rule applies as in the shorter overloads: a
                // nested object grants access and a boolean gives its value.
                if (IsHash(sub[key]))
                    return true;

                if (!IsBoolean(sub[key]))
                    return false;

                return (bool)sub[key];
            }
        }
	}
}
