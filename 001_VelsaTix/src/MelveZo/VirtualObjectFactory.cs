/*
 * Stores named lists of virtual objects, each holding an id, a name and an optional survey id, in
 * a VirtualObjects.xml file inside a directory. GetCollections parses that file into a Hashtable
 * that maps each element name under the root to a VirtualObjectCollection built from that
 * element's children. GetCollection returns the list with the matching name, or a new empty one.
 * Save rereads the file from the application's temp directory, puts the given collection in under
 * its Name, and rewrites the whole file from every collection's ToXml. GetObject builds single
 * items to add to a collection.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Collections;


namespace MelveZo
{
    public sealed class VirtualObjectFactory
    {
        private const string VIRTUAL_OBJECTS_FILENAME = "VirtualObjects.xml";
        private const string XML_VIRTUAL_OBJECTS_ROOT = "Root";

        #region IVirtualObject class
        /// <summary>
        /// One item element, whose three values round-trip through its id, name and surveyId
        /// attributes.
        /// </summary>
        private class VirtualObject : IVirtualObject
        {
            private const string XML_TAG_NAME = "item";
            private const string XML_ID = "id";
            private const string XML_NAME = "name";
            private const string XML_SURVEY_ID = "surveyId";

            private int m_nId = 0;
            private int m_nSurveyId;
            private string m_strName = string.Empty;

            public VirtualObject(int Id, string Name, int SurveyId)
            {
                m_nId = Id;
                m_strName = Name;
                m_nSurveyId = SurveyId;
            }
            /// <summary>
            /// Reads each attribute through Converter.GetXmlValue, passing 0 or an empty string as
            /// the fallback argument; a surveyId that ToXml left out is read with fallback 0.
            /// </summary>
            public VirtualObject(XmlNode Node)
            {
                XmlAttributeCollection attributes = Node.Attributes;
                m_nId = Converter.GetXmlValue(0, attributes[XML_ID]);
                m_strName = Converter.GetXmlValue(string.Empty, attributes[XML_NAME]);
                m_nSurveyId = Converter.GetXmlValue(0, attributes[XML_SURVEY_ID]);
            }
            #region IVirtualObject members

            public int Id
            {
                get
                {
                    return m_nId;
                }
                set
                {
                    m_nId = value;
                }
            }
            public string Name
            {
                get
                {
                    return m_strName;
                }
                set
                {
                    m_strName = value;
                }
            }

            public int SurveyId
            {
                get { return m_nSurveyId;}
                set { m_nSurveyId = value;}
            }

            /// <summary>
            /// Builds a self-closing item element; for example, Id 5, Name "A" and SurveyId 0 give
            /// an item carrying only id and name, because a zero survey id is left out.
            /// </summary>
            public string ToXml()
            {
                StringBuilder buffer = new StringBuilder();

                buffer.Append("<" + XML_TAG_NAME);

                buffer.Append(Converter.GetXmlAttribute(XML_ID, m_nId));
                buffer.Append(Converter.GetXmlAttribute(XML_NAME, m_strName));
                if (m_nSurveyId != 0)
                    buffer.Append(Converter.GetXmlAttribute(XML_SURVEY_ID, m_nSurveyId));

                buffer.Append("/>");

                return buffer.ToString();
            }

            #endregion

            #region IExtendedListItem Members
            /// <summary>
            /// The Id as text, so two items with the same Id share an identifier.
            /// </summary>
            public string UniqueIdentifier
            {
                get
                {
                    return Id.ToString();
                }
            }
            #endregion
        }
        #endregion
        
        #region IVirtualObjectCollection class

        /// <summary>
        /// A named list of items, whose Name is both the XML element it is written under and its
        /// key in the file.
        /// </summary>
        private class VirtualObjectCollection : ExtendedListBase<IVirtualObject, IVirtualObjectCollection>, IVirtualObjectCollection
        {
            private string m_strName = string.Empty;

            #region constructo
            public VirtualObjectCollection(string Name)
            {
                m_strName = Name;
            }
            /// <summary>
            /// Turns every child node of the element into an item and takes the element's name as
            /// the collection name.
            /// </summary>
            public VirtualObjectCollection(XmlNode Node)
            {
                m_strName = Node.Name;
                for (int i = 0; i < Node.ChildNodes.Count; i++)
                    Add(new VirtualObject(Node.ChildNodes[i]));
            }

            #endregion

            #region IVirtualObjectCollection Members
            /// <summary>
            /// Wraps the items' XML in an element named after the collection, so Name must be a
            /// valid XML element name for GetCollections to parse the file again.
            /// </summary>
            public string ToXml()
            {
                StringBuilder buffer = new StringBuilder();

                buffer.Append("<" + m_strName + ">");

                System.Collections.Generic.IEnumerator<IVirtualObject> e = this.GetEnumerator();
                while (e.MoveNext())
                    buffer.Append(e.Current.ToXml());

                buffer.Append("</" + m_strName + ">");

                return buffer.ToString();
            }

            public string Name
            {
                get
                {
                    return m_strName;
                }
                set
                {
                    m_strName = value;
                }
            }
            #endregion
        }
        #endregion

        /// <summary>
        /// Reads from the application's temp directory, which is the same place Save writes to.
        /// </summary>
        [CLSCompliant(false)]
        public static IVirtualObjectCollection GetCollection(string Name)
        {
            return GetCollection(AppContext.GetTempDirectory(), Name);
        }
        /// <summary>
        /// Rereads the file on every call; when no list has this name, the empty collection
        /// returned is not stored until it is passed to Save.
        /// </summary>
        [CLSCompliant(false)]
        public static IVirtualObjectCollection GetCollection(string SessionPath, string Name)
        {
            //Load Collections stored in Xml file
            Hashtable collections = GetCollections(SessionPath);

            if (collections.ContainsKey(Name))
                return (IVirtualObjectCollection)collections[Name];
            else
                return new VirtualObjectCollection(Name);
        }

        public static IVirtualObject GetObject(int Id, string Name, int SurveyId)
        {
            return new VirtualObject(Id, Name, SurveyId);
        }

        /// <summary>
        /// SurveyId 0 means ToXml writes the item without a surveyId attribute.
        /// </summary>
        public static IVirtualObject GetObject(int Id, string Name)
        {
            return new VirtualObject(Id, Name, 0);
        }

        /// <summary>
        /// Always writes under AppContext.GetTempDirectory(), even for a collection that
        /// GetCollection read from another SessionPath.
        /// </summary>
        [CLSCompliant(false)]
        public static bool Save(IVirtualObjectCollection Collection)
        {
            //Get the old collections stored in XML file
            Hashtable collections = GetCollections(AppContext.GetTempDirectory());

            // Collections are matched by name, so saving one replaces the stored list of that name
            // as a whole rather than item by item.
            if (collections.ContainsKey(Collection.Name))
                collections[Collection.Name] = Collection;
            else
                collections.Add(Collection.Name, Collection);

            StringBuilder buffer = new StringBuilder();

            buffer.Append("<" + XML_VIRTUAL_OBJECTS_ROOT + ">");

            // Hashtable order is not defined, so the order of collections in the file can change
            // from one save to the next.
            foreach (Object cln in collections.Keys)
                buffer.Append(((IVirtualObjectCollection)collections[cln]).ToXml());

            buffer.Append("</" + XML_VIRTUAL_OBJECTS_ROOT +">");

            //Save the file on disk
            string strPath = AppContext.GetTempDirectory() + "\\" + VIRTUAL_OBJECTS_FILENAME;
            // Opened with append set to false, so the file is overwritten; I/O errors propagate,
            // and true is returned only once the write has completed.
            StreamWriter sw = new StreamWriter(strPath, false, Encoding.UTF8);
            sw.Write(buffer.ToString());
            sw.Close();

            return true;
        }

        /// <summary>
        /// Returns an empty table when the file does not exist yet, as before the first Save.
        /// </summary>
        private static Hashtable GetCollections(string SessionPath)
        {
            string strPath = SessionPath + "\\" + VIRTUAL_OBJECTS_FILENAME;
            if (!File.Exists(strPath))
                return new Hashtable();

            XmlDocument doc = new XmlDocument();
            // With no resolver set, external DTDs or entities referenced in the file are not
            // fetched.
            doc.XmlResolver = null;
            doc.Load(strPath);

            XmlNode root = doc.DocumentElement;
            Hashtable collections = new Hashtable();
            for (int i = 0; i < root.ChildNodes.Count; i++)
            {
                // Keys are element names, so two root children with the same name make
                // Hashtable.Add throw.
                string strCollectionKey = root.ChildNodes[i].Name;
                collections.Add(strCollectionKey, new VirtualObjectCollection(root.ChildNodes[i]));
            }

            return collections;
        }
    }
}
