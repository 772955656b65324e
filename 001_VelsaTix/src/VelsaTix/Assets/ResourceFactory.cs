/*
 * Creates, loads and lists stored resources, which are text or images kept in a resources table
 * either as base64 content or as an external URL. The public methods wrap the private Resource and
 * ResourceCollection types. A Resource is filled from an id, from an existing data reader row, or
 * left empty. Before Resource.Save writes a row, it gets a random GUID from GenerateGuid, which
 * checks every GUID already in the table. After the first insert it attaches the default sharings.
 * CanSave and CanDelete enforce the content, name and default-item rules.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using Converter = MelveZo.Converter;
using VelsaTix.Core;
using VelsaTix.DataAccessLayer;
using VelsaTix.DataAccessLayer.Schemas;
using VelsaTix.Exceptions;
using VelsaTix.Security.Cryptography;
using VelsaTix.User;

namespace VelsaTix.Assets
{
    /// <summary>
    /// Resource factory
    /// </summary>
    public static class ResourceFactory
    {
        /// <summary>
        /// The maximum file size in bytes
        /// </summary>
        public const int MaxFileSize = 2097152;

        /// <summary>
        /// The resource object type
        /// </summary>
        public const string ObjectType = "resource";

        #region Factory Methods (3)
        /// <summary>
        /// Gets an resource object
        /// </summary>
        /// <param name="context">The current context</param>
        /// <returns>An IResource object</returns>
        public static IResource GetResource(IContext context)
        {
            // Returns an unsaved resource with no id; Save assigns its GUID and row.
            return new Resource(context);
        }

        /// <summary>
        /// Gets an resource object
        /// </summary>
        /// <param name="context">The current context</param>
        /// <param name="id">The id of the resource to load</param>
        /// <returns>An IResource object</returns>
        public static IResource GetResource(IContext context, int id)
        {
            // Loading by id is left to the Init(id) of the base class, so a missing row is
            // reported there and not here.
            return new Resource(context, id);
        }

        /// <summary>
        /// Gets an resource object
        /// </summary>
        /// <param name="context">The current context</param>
        /// <param name="guid">The guid of the resource to load</param>
        /// <returns>An IResource object</returns>
        public static IResource GetResource(IContext context, string guid)
        {
            // Returns null both when the query yields no reader and when no row has this GUID.
            // Only the first matching row is used, and the reader is closed before returning.
            Query query = QueryFactory.GetQuery();
            string sql = "SELECT * FROM " + Table.Resources.TableName +
                         " WHERE " + Table.Resources.Guid + "='" + Query.FormatString(guid) + "'";
            IDataReader reader = query.GetReader(sql);
            if (reader == null) return null;
            IResource resource = null;
            if (reader.Read())
            {
                resource = new Resource(context, new DbObjectComposite(context, Table.Resources, reader));
            }
            reader.Close();
            return resource;
        }

        /// <summary>
        /// Generates a new unique GUID
        /// </summary>
        /// <returns>A unique GUID</returns>
        private static string GenerateGuid()
        {
            // Reads every GUID in the table, including those of deleted rows, so a new id never
            // repeats any stored one.
            string sql = "SELECT " + Table.Resources.Guid + " FROM " + Table.Resources.TableName;
            Query query = QueryFactory.GetQuery();
            IDataReader reader = query.GetReader(sql);

            // An empty string signals failure; Save checks for it and refuses to store the
            // resource.
            if (reader == null) { return ""; }

            Hashtable guidList = new Hashtable();
            while (reader.Read())
            {
                string guid = reader[Table.Resources.Guid].ToString();
                // The table may contain the same GUID twice, so a key is added only once and
                // Hashtable.Add does not throw on a duplicate.
                if (!guidList.ContainsKey(guid)) { guidList.Add(guid, true); } else { continue; }
            }
            reader.Close();
            string newrandomId = GetNextRandomId();
            // Draws again until the candidate is not among the stored GUIDs. Collisions are
            // unlikely, because each candidate has 36^9 possible values.
            while (guidList.ContainsKey(newrandomId)) { newrandomId = GetNextRandomId(); }
            return newrandomId;
        }

        /// <summary>
        /// Shared by all calls and seeded once, so ids generated close together in time still
        /// differ.
        /// </summary>
        private static readonly Random Randomizer = new Random();

        /// <summary>
        /// Joins three groups of three characters with dashes into an 11-character id such as
        /// "A7K-3QZ-9B2".
        /// </summary>
        private static string GetNextRandomId()
        {
            string r = "";
            for (int i = 0; i < 3; i++)
            {
                if (r.Length > 0)
                {
                    r += "-";
                }
                r += GetNextRandomRange();
            }
            return r;
        }

        private static string GetNextRandomRange()
        {
            string r = "";
            for (int i = 0; i < 3; i++)
            {
                r += GetNextRandomCharacter();
            }
            return r;
        }

        private static string GetNextRandomCharacter()
        {
            // Gives 0 to 100: 51 even and 50 odd values, so a digit is chosen slightly more often
            // than a letter.
            int randomNumber = Randomizer.Next(0, 101);
            // Even picks a code from 48 to 57, which as a char is '0' to '9'. Odd picks 65 to 90,
            // which is 'A' to 'Z'.
            int oddEven = (randomNumber % 2 == 0) ? Randomizer.Next(48, 58) : Randomizer.Next(65, 91);
            return ((char)oddEven).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the collection of resources
        /// </summary>
        /// <param name="context">The current context</param>
        /// <returns>An IResourceCollection</returns>
        public static IResourceCollection GetCollection(IContext context)
        {
            return new ResourceCollection(context);
        }

        /// <summary>
        /// Gets the collection of resources
        /// </summary>
        /// <param name="context">The current context</param>
        /// <param name="type">The type of resources</param>
        /// <returns>An IResourceCollection</returns>
        public static IResourceCollection GetCollection(IContext context, eResourceType type)
        {
            return new ResourceCollection(context, type);
        }

        #endregion

        #region Nested Classes (2)

        /// <summary>
        /// Resource implementation class
        /// </summary>
        private class Resource : DbObjectBase, IResource
        {
            public Resource(IContext context) :
                base(context, Table.Resources)
            {
                // All three constructors set the permission key before calling Init, so every load
                // path uses the same permission area.
                PermissionKey = "resources";
                Init();
            }

            public Resource(IContext context, int id) :
                base(context, Table.Resources)
            {
                PermissionKey = "resources";
                Init(id);
            }

            public Resource(IContext context, DbObjectComposite composite) :
                base(context, Table.Resources)
            {
                PermissionKey = "resources";
                // Builds the resource from a row the caller has already read, without another
                // query; GetResource(guid) and ResourceCollection use this path.
                Init(composite);
            }

            protected override bool CanSave()
            {
                // Only uploaded images are checked. An image that points to a URL may have any
                // file name.
                if (Type == eResourceType.Image && Url == string.Empty)
                {
                    // Anchored at the end and case-insensitive: "Logo.PNG" passes, but
                    // "logo.png.txt" fails.
                    var ex = new System.Text.RegularExpressions.Regex(@"(\.png|\.jpg|\.jpeg|\.gif)$",
                            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    if (!ex.IsMatch(FileName))
                    {
                        SetException(new CouldNotSaveException(this, "Invalid file extension, allowed extension are png, jpg, jpeg or gif"), true);
                        return false;
                    }
                }
                // Together with the next check, this requires exactly one of Url and Content to be
                // non-empty.
                if (Url != string.Empty && Content != string.Empty)
                {
                    SetException(new CouldNotSaveException(this, "One of the `url` or `content` should be defined not both"), true);
                    return false;
                }
                if (Url == string.Empty && Content == string.Empty)
                {
                    SetException(new CouldNotSaveException(this, "One of the `url` or `content` must be specified"), true);
                    return false;
                }

                // Finds other non-deleted resources with the same name. Excluding this Id keeps a
                // resource that is saved again from counting as its own duplicate.
                string sql = "SELECT " + Table.Resources.Id + " FROM " + Table.Resources.TableName +
                             " WHERE " + Table.Resources.Name + "='" + Query.FormatString(Name) + "'" +
                             " AND " + Table.Resources.Id + "<>" + Id + " AND " + Table.Resources.IsDeleted + "=0";

                // Evaluated left to right with short-circuiting, so the sharing and base checks
                // run only when no name clash was found.
                return !IsRiskOfDuplicate(sql) && CanEditSharingItem(true) && base.CanSave();
            }

            protected override bool CanDelete()
            {
                // Id 1 is treated as the default resource and can never be deleted.
                if (Id == 1)
                {
                    SetException(new CouldNotDeleteDefaultItemException(this), true);
                    return false;
                }
                return CanDeleteSharingItem(true) && base.CanDelete();
            }

            public override bool Save()
            {
                // A GUID is assigned only when the resource has none, so it stays the same across
                // later saves.
                if (Guid == "")
                {
                    MyDbObject[Table.Resources.Guid].Value = GenerateGuid();
                }
                if (Guid == "")
                {
                    SetException(new CouldNotSaveException(this, "Could not generate a new GUID for the resource"), true);
                    return false;
                }
                // Read before base.Save because a successful insert changes Id. A resource that
                // starts at 0 and ends with a positive Id was newly inserted.
                bool newResource = Id == 0;
                bool b = base.Save();
                if (b && newResource && Id > 0)
                {
                    // Only a new resource receives the default sharing entries; updates keep their
                    // existing sharings.
                    IUserSharingBaseCollection dellist = UserSharingFactory.GetDefaultSharingCollection(Context).ToCollectionBase();
                    this.SaveSharing(dellist);
                }
                return b;
            }

            public override string GetMd5()
            {
                return Md5;
            }

            /// <summary>
            /// Returns a json representation of the object
            /// </summary>
            /// <returns>A json string</returns>
            public string ToJSON()
            {
                JSONBuilder builder = new JSONBuilder();
                // OpenObject turns off the JSONBuilder's array brackets, so the result is a single
                // {...} object.
                builder.OpenObject();
                builder.Append(eJSONShared.Id, Id);
                builder.Append(eJSONShared.Type, (int)Type);
                builder.Append(eJSONShared.Name, Name);
                builder.Append(eJSONShared.GUID, Guid);
                // Text writes its content and checksum. An image writes either its URL or its
                // upload details. Any other type writes only the common fields.
                switch (Type)
                {
                    case eResourceType.Text:
                        builder.Append("content", Content);
                        builder.Append(eJSONShared.Md5, Md5);
                        break;
                    case eResourceType.Image:
                        if (Url != "")
                        {
                            builder.Append("url", Url);
                        }
                        else
                        {
                            builder.Append("fileName", FileName);
                            builder.Append("fileSize", FileSize);
                            builder.Append(eJSONShared.Md5, Md5);
                        }
                        break;
                }
                builder.Append("permission", (int)GetPermission(true));
                builder.Append("resharing", (int)GetResharingPermission(true));
                builder.CloseObject();
                return builder.ToString();
            }

            public eResourceType Type
            {
                get { return (eResourceType)MyDbObject[Table.Resources.Type].ValueAsInt; }
                set { MyDbObject[Table.Resources.Type].Value = (int)value; }
            }

            public string FileName
            {
                get { return MyDbObject[Table.Resources.FileName].ValueAsString; }
                set { MyDbObject[Table.Resources.FileName].Value = value; }
            }

            public int FileSize
            {
                get { return MyDbObject[Table.Resources.FileSize].ValueAsInt; }
                set { MyDbObject[Table.Resources.FileSize].Value = value; }
            }

            public string Content
            {
                get { return MyDbObject[Table.Resources.Content].ValueAsString; }
                set { MyDbObject[Table.Resources.Content].Value = value; }
            }

            public string Url
            {
                get { return MyDbObject[Table.Resources.Url].ValueAsString; }
                set { MyDbObject[Table.Resources.Url].Value = value; }
            }

            public System.IO.Stream GetStream()
            {
                string content = this.Content;
                // Content holds the file as base64; a null result from the converter is reported
                // through SetException.
                var stream = Converter.StreamFromBase64String(content);
                if (stream == null)
                {
                    SetException(new Exception("Could not convert the base64String to a valid file"), true);
                    return null;
                }
                return stream;
            }

            public bool SetStream(System.IO.Stream stream)
            {
                // Only images are limited, to MaxFileSize bytes (2 MB), so a text resource of any
                // size is accepted.
                if (Type == eResourceType.Image && stream.Length > ResourceFactory.MaxFileSize)
                {
                    SetException(new Exception("The size of the file is too large, maximum allowed is 2 MB"), true);
                    return false;
                }
                var base64 = Converter.StreamToBase64String(stream);
                // Content, FileSize and Md5 are changed only after the conversion succeeds, so a
                // failed call leaves the resource as it was.
                if (base64 == "")
                {
                    SetException(new Exception("Could not convert the file to the base64String"), true);
                    return false;
                }
                Content = base64;
                // Stream.Length is a long; it fits in an int here for images because of the check
                // above.
                FileSize = (int)stream.Length;
                Md5 = CheckSum.GetMd5(stream);
                return true;
            }

            public string Md5
            {
                get { return MyDbObject[Table.Resources.Md5].ValueAsString; }
                set { MyDbObject[Table.Resources.Md5].Value = value; }
            }

            public string Guid
            {
                // Read-only; the value is written only by Save, directly into the database field.
                get { return MyDbObject[Table.Resources.Guid].ValueAsString; }
            }


            public string GetMimeType()
            {
                switch (Type)
                {
                    case eResourceType.Text:
                        return "text/html";
                    case eResourceType.Image:
                        // Takes the extension from FileName and lowercases it without the dot:
                        // "Photo.JPG" gives "image/jpeg" and "a.png" gives "image/png".
                        System.IO.FileInfo fi = new System.IO.FileInfo(FileName);
                        string s = fi.Extension.Replace(".", "").ToLowerInvariant();
                        if (s == "jpg") s = "jpeg";
                        return "image/" + s;
                    default:
                        return "text/html";
                }
            }

            public IUserSharingCollection GetSharings()
            {
                // The three members below pass true to the base-class overloads of the same name.
                return GetSharings(true);
            }

            public bool SaveSharing(IUserSharingBaseCollection collection)
            {
                return SaveSharing(collection, true);
            }

            public bool DeleteSharing(IUserSharingBaseCollection collection)
            {
                return DeleteSharing(collection, true);
            }
        }

        /// <summary>
        /// Resource collection class
        /// </summary>
        private class ResourceCollection : BasicListBase<IResource>, IResourceCollection
        {
            private readonly IContext _context;

            public ResourceCollection(IContext context)
            {
                // The context is kept even when nothing is loaded, because each loaded Resource
                // needs it.
                _context = context;

                // With no context or no user, the collection stays empty rather than throwing.
                if (context == null || context.User == null)
                    return;

                // The base SQL from GetSharedSqlString is used unchanged; the type filter is
                // applied in memory while the rows are read.
                string sql = DbObjectCollectionBase.GetSharedSqlString(Table.Resources, context.User);
                this.InitCollection(sql);
            }

            public ResourceCollection(IContext context, eResourceType type)
            {
                _context = context;

                if (context == null || context.User == null)
                    return;

                string sql = DbObjectCollectionBase.GetSharedSqlString(Table.Resources, context.User);
                this.InitCollection(sql, (int)type);
            }

            private void InitCollection(string sql, int resourceType = -1)
            {
                Query query = QueryFactory.GetQuery();
                IDataReader reader = query.GetReader(sql);
                if (reader == null) return;
                while (reader.Read())
                {
                    // A value of -1 means no filter. Otherwise rows of other types are skipped, so
                    // the collection holds only the requested type.
                    if (resourceType != -1 && resourceType != (int)reader[Table.Resources.Type]) { continue; }
                    Add(new Resource(_context, new DbObjectComposite(_context, Table.Resources, reader)));
                }
                reader.Close();
            }

            public string ToJSON()
            {
                // This builder never calls OpenObject, so ToString wraps the items in brackets.
                // Two resources give "[{...}, {...}]" and an empty collection gives "[]".
                JSONBuilder builder = new JSONBuilder();
                foreach (IResource d in this)
                {
                    builder.Append(d.ToJSON());
                }
                return builder.ToString();
            }
        }

        #endregion
    }
}
