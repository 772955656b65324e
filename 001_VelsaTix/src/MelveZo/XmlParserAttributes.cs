using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace MelveZo
{
    /// <summary>
    /// Provides an extended IBasicList that implements a sub set of functions and reference
    /// </summary>
    [ComVisible(false)]
    public class XmlParserAttributes : BasicListBase<IXmlAttribute>, IXmlAttributeCollection
    {
        /// <summary>
        /// Maps each attribute name to its list position. It must be kept in step with the list
        /// after any change that shifts positions.
        /// </summary>
        Hashtable m_IndexByName = new Hashtable();
        #region Constructors
        /// <summary>
        /// Default constructor
        /// </summary>
        public XmlParserAttributes()
            : base()
        { }
        #endregion

        #region Properties and events
        public IXmlAttribute this[string Name]
        {
            get
            {
                // An unknown name returns null rather than throwing.
                if (!m_IndexByName.ContainsKey(Name))
                {
                    return null;
                }
                int i = (int)m_IndexByName[Name];
                return this[i];
            }
            set
            {
                // Setting an unknown name is ignored; it never adds an attribute.
                if (!m_IndexByName.ContainsKey(Name))
                {
                    return;
                }
                int i = (int)m_IndexByName[Name];
                // The new item can carry another name while the index keeps the old name, until a
                // Remove, RemoveAt or Insert rebuilds it.
                this[i] = value;
            }
        }

        /// <summary>
        /// Indicates if a given item exists within the list
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        public bool Contains(string Name)
        {
            return m_IndexByName.ContainsKey(Name);
        }

        /// <summary>
        /// Transform the list of attributes into an Xml string
        /// </summary>
        /// <returns></returns>
        public string ToXmlAttributes()
        {
            StringBuilder Result = new StringBuilder();
            IEnumerator<IXmlAttribute> AttributeEnum = this.GetEnumerator();
            while (AttributeEnum.MoveNext())
            {
                // Each attribute gets a leading space, so the result can follow the tag name
                // directly: a="1" b="2" becomes " a=\"1\" b=\"2\"".
                Result.Append(" " + AttributeEnum.Current.ToXmlAttribute());
            }

            return Result.ToString();
        }
        #endregion
        #region Redefined methods
        /// <summary>
        /// Add an item at the end of this list
        /// </summary>
        /// <param name="item"></param>
        public override void Add(IXmlAttribute item)
        {
            // Duplicate names are dropped silently and the first occurrence wins.
            if (m_IndexByName.ContainsKey(item.Name))
            {
                return;
            }
            // Count is read before base.Add, so it equals the new item's index: with 2 items
            // present, the new one maps to 2.
            m_IndexByName.Add(item.Name, this.Count);
            base.Add(item);
        }

        public override void Remove(IXmlAttribute Item)
        {
            base.Remove(Item);
            // Removing an item shifts every later position down by one, so the whole index is
            // rebuilt.
            RebuildReferences();
        }

        public override void RemoveAt(int Index)
        {
            base.RemoveAt(Index);
            RebuildReferences();
        }

        /// <summary>
        /// Inserts an item at a specific location
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        public override void Insert(int index, IXmlAttribute item)
        {
            // Inserting does not check names. A name that is already present makes the rebuild's
            // Hashtable.Add throw.
            base.Insert(index, item);
            RebuildReferences();
        }

        /// <summary>
        /// Clears the collection
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            m_IndexByName.Clear();
        }
        #endregion

        #region Methods
        private void RebuildReferences()
        {
            // This runs in O(n) on every Remove, RemoveAt and Insert.
            m_IndexByName.Clear();
            for (int i = 0; i < this.Count; i++)
            {
                // Hashtable.Add throws on a name that is already present, so names must be unique
                // before the rebuild.
                m_IndexByName.Add(this[i].Name, i);
            }
        }
        #endregion

    }
}
